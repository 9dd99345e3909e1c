using ExamManagement.Application.Contracts.Enums;

namespace ExamManagement.Application.Contracts.Models;

public class Auditorium
{
    public int Id { get; set; }
    public int ExamModuleId { get; set; }
    public int? Code { get; set; }
    public bool IsReserve { get; set; }
}

public class Equipment
{
    public int Id { get; set; }
    public EquipmentType Type { get; set; }
    public string? Name { get; set; }
    public string? Vendor { get; set; }
    public string? Model { get; set; }
}

public class ExamModule
{
    public int Id { get; set; }
    public ModuleType ModuleType { get; set; }
    public string ModuleName { get; set; } = "";
    public bool IsReserve { get; set; }
    public int SubjectCode { get; set; }
    public string SubjectName { get; set; } = "";
    public SubjectType SubjectType { get; set; }
    public DateTime ExamDate { get; set; }
    public int? AuditoriumCode { get; set; }
    public bool IsOvz { get; set; }
}

public class FinishExamInfo
{
    public int Id { get; set; }
    public int ExamModuleId { get; set; }
    public ModuleType ModuleType { get; set; }
    public Shared.Application.Contracts.Enums.EndExamReason EndExamReason { get; set; }
}

public class InternetPackage
{
    public int Id { get; set; }
    public int ExamModuleId { get; set; }
    public string? Name { get; set; }
    public DateTime? LoadDate { get; set; }
}

public class Station
{
    public int RegionCode { get; set; }
    public int MsuCode { get; set; }
    public int StationCode { get; set; }
    public int ComputerNumber { get; set; }
}
