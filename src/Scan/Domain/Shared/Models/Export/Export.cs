/*
 * Models that ExportTestPackageBuilder writes into exam.xml and auditorium.xml.
 */
using global::Shared.Application.Contracts.Enums;

namespace Scan.Domain.Shared.Models.Export;

public class Auditorium
{
    public int Code { get; set; }
    public int Printed { get; set; }
    public bool RegRequired { get; set; }
    public bool A1Required { get; set; }
    public bool A2Required { get; set; }
    public bool DopRequired { get; set; }
    /// <summary>
    /// Filled by the List&lt;StatItem&gt; map in ScanMappingsProfile, one entry per stat item.
    /// </summary>
    public List<AuditoriumStat> Stats { get; set; }
}

public class AuditoriumStat
{
    public string Name { get; set; }
    public int Total { get; set; }
    public int Count { get; set; }
}

public class ExamInfo
{
    public int RegionCode { get; set; }
    public int StationCode { get; set; }
    public int SubjectCode { get; set; }
    public DateTime ExamDate { get; set; }
    /// <summary>
    /// ExamType and the codes also make up the package file name.
    /// </summary>
    public ExamType ExamType { get; set; }
}
