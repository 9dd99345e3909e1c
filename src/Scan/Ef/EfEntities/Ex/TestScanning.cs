/*
 * An EF entity for a scanner test run tied to one auditorium exam, with the scanner's identity and
 * a completion flag.
 */
using Scan.Domain.Shared.Entities;

namespace Scan.Ef.EfEntities.Ex;

public class TestScanning
{
    public int Id { get; set; }
    public int ScanAuditoriumExamId { get; set; }
    public ScanAuditoriumExam ScanAuditoriumExam { get; set; }
    public string ScannerName { get; set; }
    public string ScannerVendor { get; set; }
    public string ScannerModel { get; set; }
    public bool Completed { get; set; }
}
