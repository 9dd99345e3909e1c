using Kege.Application.Contracts.Models;

namespace Kege.Application.Contracts.Services;

public interface IExportService
{
    Task<List<KegeExamExportItem>> GetListAsync(int examModuleId);
    Task SaveToEncryptFile(int examModuleId, string drivePath);
    Task<bool> IsUsedAsync(int examModuleId);
}
