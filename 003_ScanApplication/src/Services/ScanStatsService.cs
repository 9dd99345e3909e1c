using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Scan.Application.Contracts.Models;
using Scan.Application.Contracts.Services;
using Scan.Ef;
using Shared.Application.Services;

namespace Scan.Application.Services;

internal class ScanStatsService : ApplicationService<ScanDbContext>, IScanStatsService
{
    private readonly IMapper _mapper;

    public ScanStatsService(IDbContextFactory<ScanDbContext> dbContextFactory, IMapper mapper) : base(dbContextFactory)
    {
        _mapper = mapper;
    }

    public Task<List<StatItem>> GetStatItemsAsync(int scanAuditoriumExamId) => throw new NotImplementedException();
}
