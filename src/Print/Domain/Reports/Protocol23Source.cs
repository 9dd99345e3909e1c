/*
 * Reads the protocol23 mustache template from PrintData under the app base directory at
 * construction; a missing file throws.
 */
using Print.Domain.Shared.Reports;

namespace Print.Domain.Reports;

public class Protocol23Source : IProtocol23Source
{
    public string Template { get; } = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PrintData", "protocol23.mustache"));
}
