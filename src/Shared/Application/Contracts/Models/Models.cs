/*
 * Small shared models for a software version, a subject with its blank set type, and a token
 * certificate whose identifiers may be null.
 */
using Kim.Common.Infrastructure.Enums;

namespace Shared.Application.Contracts.Models;

public class SoftwareVersionInfo
{
    public string Version { get; set; } = "";
}

public class Subject
{
    public int SubjectCode { get; set; }
    public string SubjectName { get; set; } = "";
    public BlankSetType BlankSetType { get; set; }
}

public class TokenCertificate
{
    public int Id { get; set; }
    public int ExamModuleId { get; set; }
    public string? SerialNumber { get; set; }
    public string? RegNumber { get; set; }
    public string? ContainerName { get; set; }
}
