using global::Shared.Application.Contracts.Enums;

namespace Scan.Domain.Shared.Models.Export;

public class Auditorium
{
}

public class ExamInfo
{
    public ExamType ExamType { get; set; }
}
