/*
 * Classes that are serialized into protocol XML files: an abstract header with region, station,
 * subject, exam date, auditorium and certificate data, plus certificate, equipment and printed-KIM
 * records. They hold only properties; PrintMappingsProfile fills them and PrintProtocolFactory
 * writes them with XmlSerializer, which needs public parameterless constructors.
 */
using Kim.Common.Infrastructure.Enums;

namespace Kim.ProtocolEntities.Items;

/// <summary>
/// Abstract base of ActPrintReport and PrintProtocol; PrintProtocolFactory builds the file name
/// from RegionCode, StationCode, ExamDate and SubjectCode, so unset values give 00, 0000 and
/// 00010101 in that name.
/// </summary>
public abstract class ProtocolDocument
{
    public int RegionCode { get; set; }
    public int MsuCode { get; set; }
    public int StationCode { get; set; }
    public int ComputerNumber { get; set; }
    public string ModuleName { get; set; }
    public int SubjectCode { get; set; }
    public string SubjectName { get; set; }
    public DateTime ExamDate { get; set; }
    public bool IsReserve { get; set; }
    /// <summary>
    /// Null until the Auditorium map in PrintMappingsProfile copies Auditorium.Code into it.
    /// </summary>
    public int? AuditoriumCode { get; set; }
    public CertificateInfo? Certificate { get; set; }
}

public class CertificateInfo
{
    public string? SerialNumber { get; set; }
    public string? RegNumber { get; set; }
    public string? ContainerName { get; set; }
}

public class EquipmentInfo
{
    public string Type { get; set; }
    public string? Name { get; set; }
    public string? Vendor { get; set; }
    public string? Model { get; set; }
}

/// <summary>
/// One printed KIM entry in PrintProtocol.PrintedKims, with its printer, print window and status.
/// </summary>
public class StationPrintEndPrintedKims
{
    public string Name { get; set; }
    public int PagesCount { get; set; }
    public bool IsAdditionalPrint { get; set; }
    public string PrinterName { get; set; }
    public DateTime StartPrint { get; set; }
    public DateTime EndPrint { get; set; }
    public PrintDocumentStatus PrintStatus { get; set; }
    public string? ContainerSerialNumber { get; set; }
    public string? CertificateSubject { get; set; }
    public string? ContainerName { get; set; }
    public DateTime PrintStatusDate { get; set; }
    public string StatusMessage { get; set; }
}
