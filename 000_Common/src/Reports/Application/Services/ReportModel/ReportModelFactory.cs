using AutoMapper;

namespace Reports.Application.Services.ReportModel;

public class ReportModelFactory : IReportModelFactory
{
    private readonly IMapper _mapper;

    public ReportModelFactory(IMapper mapper)
    {
        _mapper = mapper;
    }

    public IReportModel<T> CreateModel<T>() where T : new() => throw new NotImplementedException();
}
