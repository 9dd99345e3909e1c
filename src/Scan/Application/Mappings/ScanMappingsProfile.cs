/*
 * Declares the AutoMapper maps that turn recognition responses, test-scan entities, station and
 * exam-module data, auditoriums and statistic items into the scan module's contract and export
 * models. AutoMapper reads these maps when the profile is loaded. The services that receive an
 * IMapper depend on them for Map and ProjectTo calls.
 */
using ExamManagement.Application.Contracts.Enums;
using ExamManagement.Application.Contracts.Models;
using Scan.Application.Contracts.Models;
using Scan.Application.Contracts.Proxies;
using Scan.Domain.Shared.Models.Recognition;
using Scan.Ef.EfEntities;
using Scan.Ef.EfEntities.Ex;
using Export = Scan.Domain.Shared.Models.Export;

namespace Scan.Application.Mappings;

internal class ScanMappingsProfile : AutoMapper.Profile
{
    public ScanMappingsProfile()
    {
        CreateMap<RecognitionApi.RecognitionResponse, RecognitionResult>();
        CreateMap<TestScan, TestScanResult>();
        CreateMap<TestScan, ScanFile>();
        CreateMap<TestScanning, TestScanningInfo>();
        CreateMap<Station, Export.ExamInfo>();
        CreateMap<ExamModule, Export.ExamInfo>();
        CreateMap<ScanAuditorium, Export.Auditorium>();
        CreateMap<StatItem, Export.AuditoriumStat>();
        // A whole list of StatItem becomes one export Auditorium. Stats is filled from the list
        // itself, and each element goes through the StatItem to AuditoriumStat map above.
        CreateMap<List<StatItem>, Export.Auditorium>().ForMember(d => d.Stats, o => o.MapFrom(s => s));
        // ReverseMap returns the Scanner to Equipment map, so the ForMember applies only in that
        // direction. Every Equipment built from a Scanner gets Type ScannerExam, whatever the
        // source holds.
        CreateMap<Equipment, Scanner>().ReverseMap().ForMember(d => d.Type, o => o.MapFrom(_ => EquipmentType.ScannerExam));
    }
}
