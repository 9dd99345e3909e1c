/*
 * Reads the protocol0101 mustache template from PrintData under the app base directory at
 * construction; a missing file throws.
 */
using Print.Domain.Shared.Reports;

namespace Print.Domain.Reports;

public class Protocol0101Source : IProtocol0101Source
{
    public string Template { get; } = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PrintData", "protocol0101.mustache"));
}
