/*
 * Reads the protocol2301 mustache template from PrintData under the app base directory at
 * construction; a missing file throws.
 */
using Print.Domain.Shared.Reports;

namespace Print.Domain.Reports;

public class Protocol2301Source : IProtocol2301Source
{
    public string Template { get; } = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PrintData", "protocol2301.mustache"));
}
