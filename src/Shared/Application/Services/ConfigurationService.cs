/*
 * Exposes ExamType and ReportPrefix from IConfiguration, read again on each access.
 */
using Microsoft.Extensions.Configuration;
using Shared.Application.Contracts.Enums;
using Shared.Application.Contracts.Services;

namespace Shared.Application.Services;

public class ConfigurationService : IConfigurationService
{
    private readonly IConfiguration _configuration;

    public ConfigurationService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// A missing key gives the default, Ege. Text that is neither an ExamType name nor a number
    /// makes GetValue throw.
    /// </summary>
    public ExamType ExamType => _configuration.GetValue<ExamType>("ExamType");

    public string ReportPrefix => _configuration["ReportPrefix"] ?? "";
}
