using ExamManagement.Application.Contracts.Enums;
using ExamManagement.Application.Contracts.Models;
using ExamManagement.Application.Contracts.Services;
using ExamManagement.Ef;
using Microsoft.EntityFrameworkCore;
using Shared.Application.Services;

namespace ExamManagement.Application.Services;

public class EquipmentService : ApplicationService<ExamManagementDbContext>, IEquipmentService
{
    public EquipmentService(IDbContextFactory<ExamManagementDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public Task<Equipment?> GetEquipmentAsync(EquipmentType equipmentType)
    {
        return ExecuteAsync(ctx => ctx.Equipments.AsNoTracking().FirstOrDefaultAsync(e => e.Type == equipmentType));
    }

    public Task<List<Equipment>> GetEquipmentAsync(List<EquipmentType> equipmentTypes)
    {
        return ExecuteAsync(ctx => ctx.Equipments.AsNoTracking().Where(e => equipmentTypes.Contains(e.Type)).ToListAsync());
    }

    public Task SaveEquipmentAsync(Equipment equipment)
    {
        return ExecuteAsync(async ctx =>
        {
            var stored = await ctx.Equipments.FirstOrDefaultAsync(e => e.Type == equipment.Type);
            if (stored == null)
            {
                ctx.Equipments.Add(equipment);
            }
            else
            {
                stored.Name = equipment.Name;
                stored.Vendor = equipment.Vendor;
                stored.Model = equipment.Model;
            }

            await ctx.SaveChangesAsync();
        });
    }
}
