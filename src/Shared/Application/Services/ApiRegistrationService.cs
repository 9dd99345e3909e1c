/*
 * Looks up service base URLs in configuration.
 */
using Microsoft.Extensions.Configuration;
using Shared.Application.Contracts.Services;

namespace Shared.Application.Services;

public class ApiRegistrationService : IApiRegistrationService
{
    private readonly IConfiguration _configuration;

    public ApiRegistrationService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public string GetBaseUrl(string name)
    {
        // The key is Api:<name>, so Recognition reads Api:Recognition. A missing value throws
        // InvalidOperationException.
        return _configuration[$"Api:{name}"] ?? throw new InvalidOperationException($"Адрес сервиса {name} не задан");
    }
}
