/*
 * Returns the blank statistics of one auditorium exam. It loads the exam with its auditorium and
 * stat items, maps it to a list item and keeps only BlankStats.
 */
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

    /// <summary>
    /// FirstAsync throws for an unknown id. The rest of the mapped list item is discarded.
    /// </summary>
    public Task<List<StatItem>> GetStatItemsAsync(int scanAuditoriumExamId) => ExecuteAsync(async ctx =>
        _mapper.Map<ScanAuditoriumListItem>(await ctx.ScanAuditoriumExams.Include(e => e.Auditorium).Include(e => e.StatItems)
            .FirstAsync(e => e.Id == scanAuditoriumExamId)).BlankStats);
}
