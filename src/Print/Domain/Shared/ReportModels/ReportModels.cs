/*
 * View models that the mustache templates render for protocols 0101, 23 and 2301. Nearly every
 * value is a string, so codes and dates must be formatted before they arrive; for 0101 the maps in
 * PrintMappingsProfile do this with zero-padded codes and dd.MM.yyyy dates. Protocol23ReportModel
 * carries its KIM rows as a list of PrintedKimItemReport, and Reason stays the Kim EndExamReason
 * enum rather than a string.
 */
using Kim.Common.Infrastructure.Enums;

namespace Print.Domain.Shared.ReportModels;

/// <summary>
/// One KIM row of protocol 23; IsBad and TimePrint are strings, so whoever fills a row decides
/// their text.
/// </summary>
public class PrintedKimItemReport
{
    public string KimName { get; set; }
    public string IsBad { get; set; }
    public string TimePrint { get; set; }
    public bool StartTr { get; set; }
    public bool EndTr { get; set; }
}

public class Protocol0101ReportModel
{
    public string ModuleName { get; set; }
    public string RegionCode { get; set; }
    public string MsuCode { get; set; }
    public string StationCode { get; set; }
    public string PositionNumber { get; set; }
    /// <summary>
    /// Never written by the ExamModule map; only the Auditorium map fills it, padded to four
    /// digits.
    /// </summary>
    public string AuditoriumCode { get; set; }
    public bool IsReserve { get; set; }
    public string SubjectCode { get; set; }
    public string SubjectName { get; set; }
    public string ExamDate { get; set; }
    /// <summary>
    /// Filled from TestPrintInfo without seconds; TestPrinterName and TestPrintSuccess come from
    /// the same record.
    /// </summary>
    public string TestPrintDate { get; set; }
    public string TestPrinterName { get; set; }
    public bool TestPrintSuccess { get; set; }
    /// <summary>
    /// Equipment name, vendor and model joined by spaces and trimmed.
    /// </summary>
    public string LoudspeakerName { get; set; }
    public string InternetPackageName { get; set; }
    public string InternetPackageLoadDate { get; set; }
    /// <summary>
    /// Set from ReportModel's creation time through the DateTime map, including seconds.
    /// </summary>
    public string CreateDate { get; set; }
}

/// <summary>
/// Stubble looks properties up by name, so renaming any property here means changing the template
/// too.
/// </summary>
public class Protocol23ReportModel
{
    public string ModuleType { get; set; }
    public string ModuleName { get; set; }
    public string RegionCode { get; set; }
    public string MsuCode { get; set; }
    public string StationCode { get; set; }
    public string PositionNumber { get; set; }
    public string AuditoriumCode { get; set; }
    public bool IsReserve { get; set; }
    public string SubjectCode { get; set; }
    public string SubjectName { get; set; }
    public string ExamDate { get; set; }
    public EndExamReason Reason { get; set; }
    public string ParticipantCount { get; set; }
    public string KeyUploadTime { get; set; }
    public bool IsScanAllowed { get; set; }
    public string PrintersNames { get; set; }
    public string StartPrintTime { get; set; }
    public string EndPrintTime { get; set; }
    public string StartAdditionalPrintTime { get; set; }
    public string EndAdditionalPrintTime { get; set; }
    public bool ShowReservePacks { get; set; }
    public string ProcessedKimsCount { get; set; }
    public string UsedCount { get; set; }
    public string KimsDefectedCount { get; set; }
    public string KimsDamagedCount { get; set; }
    public string KimsOtherCount { get; set; }
    public string NotPrintedKimsCount { get; set; }
    public string HightParticipantCount { get; set; }
    public List<PrintedKimItemReport> AllKims { get; set; }
    public bool IsEge { get; set; }
    public string CreateDate { get; set; }
}

public class Protocol2301ReportModel
{
    public string ModuleType { get; set; }
    public string ModuleName { get; set; }
    public string RegionCode { get; set; }
    public string MsuCode { get; set; }
    public string StationCode { get; set; }
    public string PositionNumber { get; set; }
    public string AuditoriumCode { get; set; }
    public bool IsReserve { get; set; }
    public string SubjectCode { get; set; }
    public string SubjectName { get; set; }
    public string ExamDate { get; set; }
    public bool IsEge { get; set; }
    public EndExamReason Reason { get; set; }
    public string CreateDate { get; set; }
}
