using ExamManagement.Application.Contracts.Models;
using ExamManagement.Application.Contracts.Services;
using Microsoft.Extensions.Configuration;

namespace ExamManagement.Application.Services;

public class SettingsService : ISettingsService
{
    private readonly IConfiguration _configuration;

    public SettingsService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public Task<Station> GetStationAsync()
    {
        return Task.FromResult(_configuration.GetSection("Station").Get<Station>() ?? new Station());
    }
}
