namespace ExamManagement.Domain.Shared.Enums
{
    public enum ModuleType
    {
        Print,
        ScanMode
    }
}

namespace ExamManagement.Domain.Shared.Models { }
