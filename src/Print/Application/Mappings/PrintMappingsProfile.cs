/*
 * AutoMapper profile that builds each model by layering several sources onto one destination:
 * every map copies only a few members, and builders apply ExamModule, Station, Auditorium, test
 * print, equipment, internet package and other objects one after another through Map(source,
 * destination). Report models receive preformatted strings with zero-padded codes and dd.MM.yyyy
 * dates, while the XML protocol documents keep raw numbers and DateTime values. MapDocument
 * registers the shared header maps for each ProtocolDocument type.
 */
using Audio.Application.Contracts.Models;
using AutoMapper;
using ExamManagement.Application.Contracts.Models;
using Kim.ProtocolEntities.Acts;
using Kim.ProtocolEntities.Items;
using Kim.ProtocolEntities.Protocols;
using Print.Application.Contracts.Models;
using Print.Domain.Shared.ReportModels;
using Shared.Application.Contracts.Models;
using SymmetricKeys.Application.Contracts.Models;
using KimEndExamReason = Kim.Common.Infrastructure.Enums.EndExamReason;
using SharedEndExamReason = Shared.Application.Contracts.Enums.EndExamReason;

namespace Print.Application.Mappings;

public class PrintMappingsProfile : Profile
{
    public PrintMappingsProfile()
    {
        CreateMap<Equipment, PrinterDto>();
        CreateMap<TokenCertificate, CertificateInfo>();
        // Converts by name: the Shared value's ToString() is parsed as a Kim EndExamReason, so a
        // name with no Kim counterpart makes Enum.Parse throw ArgumentException.
        CreateMap<SharedEndExamReason, KimEndExamReason>().ConvertUsing(s => Enum.Parse<KimEndExamReason>(s.ToString()));

        // A DateTime fills only CreateDate, formatted as two-digit day, month, hour, minute and
        // second with a four-digit year; ReportModel applies its creation time this way.
        CreateMap<DateTime, Protocol0101ReportModel>()
            .ForMember(d => d.CreateDate, o => o.MapFrom(s => $"{s:dd.MM.yyyy HH:mm:ss}"));
        // AuditoriumCode is ignored so this map never writes it, leaving it to the Auditorium map
        // whatever the order of Set calls; SubjectCode is padded to two digits, e.g. 7 becomes
        // "07" while 123 stays "123", and ExamDate keeps only the date.
        CreateMap<ExamModule, Protocol0101ReportModel>()
            .ForMember(d => d.AuditoriumCode, o => o.Ignore())
            .ForMember(d => d.SubjectCode, o => o.MapFrom(s => $"{s.SubjectCode:00}"))
            .ForMember(d => d.ExamDate, o => o.MapFrom(s => $"{s.ExamDate:dd.MM.yyyy}"));
        // Codes are padded to 2, 3, 4 and 3 digits, e.g. StationCode 12 becomes "0012";
        // PositionNumber comes from ComputerNumber.
        CreateMap<Station, Protocol0101ReportModel>()
            .ForMember(d => d.RegionCode, o => o.MapFrom(s => $"{s.RegionCode:00}"))
            .ForMember(d => d.MsuCode, o => o.MapFrom(s => $"{s.MsuCode:000}"))
            .ForMember(d => d.StationCode, o => o.MapFrom(s => $"{s.StationCode:0000}"))
            .ForMember(d => d.PositionNumber, o => o.MapFrom(s => $"{s.ComputerNumber:000}"));
        // Code padded to four digits, e.g. 5 becomes "0005"; IsReserve is ignored, so applying an
        // Auditorium never changes it.
        CreateMap<Auditorium, Protocol0101ReportModel>()
            .ForMember(d => d.AuditoriumCode, o => o.MapFrom(s => $"{s.Code:0000}"))
            .ForMember(d => d.IsReserve, o => o.Ignore());
        // Copied into Test-prefixed members, with the print date written without seconds.
        CreateMap<TestPrintInfo, Protocol0101ReportModel>()
            .ForMember(d => d.TestPrintDate, o => o.MapFrom(s => $"{s.PrintDate:dd.MM.yyyy HH:mm}"))
            .ForMember(d => d.TestPrinterName, o => o.MapFrom(s => s.PrinterName))
            .ForMember(d => d.TestPrintSuccess, o => o.MapFrom(s => s.Success));
        // Parts are joined with spaces and trimmed, so a name with empty vendor and model ends up
        // as just the name, while an empty middle part leaves two spaces.
        CreateMap<Equipment, Protocol0101ReportModel>()
            .ForMember(d => d.LoudspeakerName, o => o.MapFrom(s => $"{s.Name} {s.Vendor} {s.Model}".Trim()));
        // Load date is written without seconds.
        CreateMap<InternetPackage, Protocol0101ReportModel>()
            .ForMember(d => d.InternetPackageName, o => o.MapFrom(s => s.Name))
            .ForMember(d => d.InternetPackageLoadDate, o => o.MapFrom(s => $"{s.LoadDate:dd.MM.yyyy HH:mm}"));

        // Each call registers the ExamModule, Station, Auditorium and CertificateInfo header maps
        // for one document type.
        MapDocument<ActPrintReport>();
        MapDocument<PrintProtocol>();
        // Unlike the report model map, the act keeps LoadDate as a DateTime for XML.
        CreateMap<InternetPackage, ActPrintReport>()
            .ForMember(d => d.InternetPackageName, o => o.MapFrom(s => s.Name))
            .ForMember(d => d.InternetPackageLoadDate, o => o.MapFrom(s => s.LoadDate));
        CreateMap<KimEndExamReason, PrintProtocol>()
            .ForMember(d => d.EndExamReason, o => o.MapFrom(s => s));
        CreateMap<PlaybackInfo, PrintProtocol>()
            .ForMember(d => d.PlaybackStartTime, o => o.MapFrom(s => s.StartTime))
            .ForMember(d => d.PlaybackEndTime, o => o.MapFrom(s => s.EndTime));
        // An array of printed KIM records is mapped as a whole into PrintedKims.
        CreateMap<StationPrintEndPrintedKims[], PrintProtocol>()
            .ForMember(d => d.PrintedKims, o => o.MapFrom(s => s));
        CreateMap<SymmetricKey, PrintProtocol>()
            .ForMember(d => d.KeyLoadDate, o => o.MapFrom(s => s.LoadDate));
        CreateMap<Equipment, EquipmentInfo>();
        // Elements convert through the Equipment to EquipmentInfo map above.
        CreateMap<List<Equipment>, PrintProtocol>()
            .ForMember(d => d.Equipment, o => o.MapFrom(s => s));
    }

    /// <summary>
    /// Members whose names match between the source and T are copied by convention; only the
    /// Auditorium code and the certificate need explicit rules.
    /// </summary>
    private void MapDocument<T>() where T : ProtocolDocument
    {
        CreateMap<ExamModule, T>();
        CreateMap<Station, T>();
        CreateMap<Auditorium, T>()
            .ForMember(d => d.AuditoriumCode, o => o.MapFrom(s => s.Code))
            .ForMember(d => d.IsReserve, o => o.Ignore());
        // A CertificateInfo source becomes the nested Certificate instead of being flattened into
        // T.
        CreateMap<CertificateInfo, T>()
            .ForMember(d => d.Certificate, o => o.MapFrom(s => s));
    }
}
