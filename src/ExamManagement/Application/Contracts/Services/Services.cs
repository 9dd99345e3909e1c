using ExamManagement.Application.Contracts.Enums;
using ExamManagement.Application.Contracts.Models;

namespace ExamManagement.Application.Contracts.Services;

public interface IAuditoriumService
{
    Task<Auditorium?> GetSingleAuditoriumAsync(int examModuleId, bool throwIfNotFound = true);
}

public interface IEquipmentService
{
    Task<Equipment?> GetEquipmentAsync(EquipmentType equipmentType);
    Task<List<Equipment>> GetEquipmentAsync(List<EquipmentType> equipmentTypes);
    Task SaveEquipmentAsync(Equipment equipment);
}

public interface IExamModulesService
{
    Task<ExamModule?> GetExamModuleAsync(int examModuleId);
}

public interface IFinishExamService
{
    Task<FinishExamInfo> GetExamProtocolAsync(int examModuleId, ModuleType moduleType);
}

public interface IInternetPackageService
{
    Task<InternetPackage?> GetByExamModuleAsync(int examModuleId);
}

public interface ISettingsService
{
    Task<Station> GetStationAsync();
}
