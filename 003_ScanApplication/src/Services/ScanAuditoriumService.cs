using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Scan.Application.Contracts.Models;
using Scan.Application.Contracts.Services;
using Scan.Ef;
using Shared.Application.Services;

namespace Scan.Application.Services;

internal class ScanAuditoriumService : ApplicationService<ScanDbContext>, IScanAuditoriumService
{
    private readonly IMapper _mapper;

    public ScanAuditoriumService(IDbContextFactory<ScanDbContext> dbContextFactory, IMapper mapper) : base(dbContextFactory)
    {
        _mapper = mapper;
    }

    public Task<ScanAuditorium> GetAsync(int scanAuditoriumExamId) => throw new NotImplementedException();

    public Task<List<ScanAuditoriumListItem>> GetListAsync(int examModuleId) => throw new NotImplementedException();

    public Task<List<ScanAuditoriumLog>> GetLogAsync(int scanAuditoriumExamId) => throw new NotImplementedException();

    public Task SaveAsync(int scanAuditoriumExamId, ScanAuditorium scanAuditorium) => throw new NotImplementedException();
}
