/*
 * Reads and updates scan auditorium exam records, converting between EF entities and contract
 * models with AutoMapper. Each public method opens its own short-lived context through the base
 * class, so nothing stays tracked between calls. SaveAsync therefore reloads the entity before
 * applying the incoming model onto it.
 */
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

    /// <summary>
    /// FirstAsync throws InvalidOperationException when no row has this id; it does not return
    /// null.
    /// </summary>
    public Task<ScanAuditorium> GetAsync(int scanAuditoriumExamId) => ExecuteAsync(async ctx =>
        _mapper.Map<ScanAuditorium>(await ctx.ScanAuditoriumExams.Include(e => e.Auditorium).FirstAsync(e => e.Id == scanAuditoriumExamId)));

    /// <summary>
    /// Auditorium and StatItems are loaded eagerly, so the mapped items can use them after the
    /// context is disposed. Rows are sorted by auditorium code.
    /// </summary>
    public Task<List<ScanAuditoriumListItem>> GetListAsync(int examModuleId) => ExecuteAsync(async ctx =>
        _mapper.Map<List<ScanAuditoriumListItem>>(await ctx.ScanAuditoriumExams.Include(e => e.Auditorium).Include(e => e.StatItems)
            .Where(e => e.Auditorium.ExamModuleId == examModuleId).OrderBy(e => e.Auditorium.Code).ToListAsync()));

    /// <summary>
    /// ProjectTo turns the map into the SELECT itself. ToListAsync runs inside the delegate so the
    /// query finishes before the context is disposed.
    /// </summary>
    public Task<List<ScanAuditoriumLog>> GetLogAsync(int scanAuditoriumExamId) => ExecuteAsync(ctx =>
        _mapper.ProjectTo<ScanAuditoriumLog>(ctx.ScanAuditoriumExamLogs.Where(l => l.ScanAuditoriumExamId == scanAuditoriumExamId).OrderBy(l => l.Id)).ToListAsync());

    public Task SaveAsync(int scanAuditoriumExamId, ScanAuditorium scanAuditorium) => ExecuteAsync(async ctx =>
    {
        // The entity is loaded tracked, so mapping onto it marks the changed properties and
        // SaveChangesAsync writes only those. An unknown id throws before anything is saved.
        _mapper.Map(scanAuditorium, await ctx.ScanAuditoriumExams.FirstAsync(e => e.Id == scanAuditoriumExamId));
        await ctx.SaveChangesAsync();
    });
}
