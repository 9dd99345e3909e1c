/*
 * Builds a machine hash from the host name, the Linux machine-id and the processor count.
 */
using System.Text;
using Shared.Application.Contracts.Services;
using Shared.Domain.Extensions;

namespace Shared.Application.Services;

public class ComputerInfoService : IComputerInfoService
{
    public Task<string> GetComputerUniqueHashAsync()
    {
        // Without /etc/machine-id this part is empty, so the hash rests on the name and CPU count
        // alone.
        var machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
        var identity = $"{Environment.MachineName}|{machineId}|{Environment.ProcessorCount}";
        return Task.FromResult(Encoding.UTF8.GetBytes(identity).GetSHA256Hash()!);
    }
}
