/*
 * Contracts for shared services: API base URLs, a machine hash, configuration values, hashed file
 * saving, the software version, the subject list and token certificates.
 */
using Shared.Application.Contracts.Enums;
using Shared.Application.Contracts.Models;

namespace Shared.Application.Contracts.Services;

public interface IApiRegistrationService
{
    string GetBaseUrl(string name);
}

public interface IComputerInfoService
{
    Task<string> GetComputerUniqueHashAsync();
}

public interface IConfigurationService
{
    ExamType ExamType { get; }
    string ReportPrefix { get; }
}

public interface IFileSaver
{
    Task<string> SaveAsync(string path, byte[] data);
}

public interface ISoftwareVersionService
{
    SoftwareVersionInfo Get();
}

public interface ISubjectSource
{
    Task<List<Subject>> GetSubjectsAsync();
}

public interface ITokenCertificateService
{
    Task<TokenCertificate?> GetTokenCertificateAsync(int examModuleId);
}
