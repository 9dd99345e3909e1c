namespace ExamManagement.Application.Contracts.Enums;

public enum EquipmentType
{
    Printer,
    ScannerExam,
    Loudspeaker
}

public enum ModuleType
{
    Print,
    ScanMode
}

public enum SubjectType
{
    Usual,
    Foreign
}
