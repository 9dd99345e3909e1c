/*
 * EF entity types for auditoriums, their scan exams with statistic counts and logs, and scanner
 * sessions. Each is keyed by Id under EF convention and links through int foreign keys with
 * navigations loaded only on Include.
 */
using Kim.Common.Infrastructure.Enums;
using Scan.Domain.Shared.Enums;

namespace Scan.Domain.Shared.Entities;

public class Auditorium
{
    public int Id { get; set; }
    public int Code { get; set; }
    public int ExamModuleId { get; set; }
}

public class ScanAuditoriumExam
{
    public int Id { get; set; }
    public int AuditoriumId { get; set; }
    public Auditorium Auditorium { get; set; }
    public int PrintedSetCount { get; set; }
    public DateTime? ExportTime { get; set; }
    public List<ScanStatItem> StatItems { get; set; }
    public BlankBarcodeType AllowedBlankTypes { get; set; }
    public int Reg { get; set; }
    public int A1 { get; set; }
    public int A2Sh1 { get; set; }
    public int A2Sh2 { get; set; }
    public int Additional { get; set; }
}

public class ScanAuditoriumExamLog
{
    public int Id { get; set; }
    public int ScanAuditoriumExamId { get; set; }
    public ScanAuditoriumExam ScanAuditoriumExam { get; set; }
}

public class ScanSession
{
    public int Id { get; set; }
    /// <summary>
    /// Holds a ScanAuditoriumExam Id. ScanService joins on it to find an exam's scans and its exam
    /// module.
    /// </summary>
    public int AuditoriumExamId { get; set; }
    public string ScannerName { get; set; }
    public string ScannerVendor { get; set; }
    public string ScannerModel { get; set; }
    public DateTime Start { get; set; }
    public DateTime? End { get; set; }
}

public class ScanStatItem
{
    public int Id { get; set; }
    public int ScanAuditoriumExamId { get; set; }
    /// <summary>
    /// EF stores the enum as its number by default, so ScanStats member order is part of the saved
    /// data.
    /// </summary>
    public ScanStats StatType { get; set; }
    public int ActualCount { get; set; }
}
