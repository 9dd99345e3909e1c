/*
 * Data carriers for KIM print requests, each printed KIM, test prints, printers and print options.
 * A request owns its UsedKims through PrintKimRequestId and PrintQueueService loads them together;
 * TestPrintInfo is read by TestPrintInfoService and mapped onto the 0101 report model.
 */
using Print.Application.Contracts.Enums;
using Print.Domain.Shared.Enums;

namespace Print.Application.Contracts.Models;

public class PrintKimRequest
{
    public int Id { get; set; }
    public int ExamModuleId { get; set; }
    public bool IsMain { get; set; }
    public DateTime RequestDate { get; set; }
    public DateTime? CompleteDate { get; set; }
    /// <summary>
    /// Filled by the Include in PrintQueueService, ordered by PrintDate; empty when nothing was
    /// loaded.
    /// </summary>
    public List<KimPrintInfo> UsedKims { get; set; } = new();
}

public class KimPrintInfo
{
    public int Id { get; set; }
    public int PrintKimRequestId { get; set; }
    public string KimNumber { get; set; }
    public string PrinterName { get; set; }
    public PrintKimStatus Status { get; set; }
    /// <summary>
    /// Nullable, so a KIM can be recorded without a page count.
    /// </summary>
    public int? PageCount { get; set; }
    public DateTime PrintDate { get; set; }
    public DateTime? ChangeStatusDate { get; set; }
}

public class TestPrintInfo
{
    public int Id { get; set; }
    public int ExamModuleId { get; set; }
    public DateTime PrintDate { get; set; }
    public string PrinterName { get; set; }
    public bool Success { get; set; }
}

public class PrinterDto
{
    public string? Name { get; set; }
}

public class PrintingOptionsDto
{
    public ColorType Color { get; set; }
    public QualityType Quality { get; set; }
    public SidesType Sides { get; set; }
    public int NumberOfCopies { get; set; }
    public OrientationType Orientation { get; set; }
}
