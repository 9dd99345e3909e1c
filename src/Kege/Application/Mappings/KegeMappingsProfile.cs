using AutoMapper;
using ExamManagement.Application.Contracts.Models;
using Kege.Domain.Shared.Models.Export;

namespace Kege.Application.Mappings;

public class KegeMappingsProfile : Profile
{
    public KegeMappingsProfile()
    {
        CreateMap<Station, ExamInfo>();
        CreateMap<ExamModule, ExamInfo>()
            .ForMember(d => d.AuditoriumCode, o => o.Condition(s => s.AuditoriumCode != null));
        CreateMap<Auditorium, ExamInfo>()
            .ForMember(d => d.AuditoriumCode, o =>
            {
                o.Condition(s => s.Code != null);
                o.MapFrom(s => s.Code);
            });
    }
}
