/*
 * Kinds of scan count that a StatItem reports through its StatType.
 */
namespace Scan.Application.Contracts.Enums;

public enum ScanStats
{
    RegistrationCount,
    BlanksOneCount,
    A2Sh1Count,
    A2Sh2Count,
    A2AttachCount,
    AlienBlanksCount,
    AlienA3CombinedCount
}
