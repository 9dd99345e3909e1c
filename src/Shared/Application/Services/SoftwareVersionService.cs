/*
 * Reports the version of this class's assembly, or an empty string when it has none.
 */
using Shared.Application.Contracts.Models;
using Shared.Application.Contracts.Services;

namespace Shared.Application.Services;

public class SoftwareVersionService : ISoftwareVersionService
{
    public SoftwareVersionInfo Get()
    {
        return new SoftwareVersionInfo { Version = typeof(SoftwareVersionService).Assembly.GetName().Version?.ToString() ?? "" };
    }
}
