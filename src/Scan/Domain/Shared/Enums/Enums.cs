/*
 * Enums for barcode status and kind, and for scan statistics. Ok and BarcodeBririro are the zero
 * values, so a new BarcodeInfo starts as a valid EAN-13 until its fields are set.
 */
namespace Scan.Domain.Shared.Enums;

public enum BarcodeStatus
{
    Ok,
    Invalid
}

public enum BarcodeType
{
    BarcodeBririro,
    QrBririro
}

/// <summary>
/// Numbers follow declaration order and are stored in ScanStatItem.StatType. Inserting or
/// reordering members changes the meaning of saved rows.
/// </summary>
public enum ScanStats
{
    AuditoriumWorkCount,
    ScansCount,
    NotFullWorkCount,
    BlankAlienDismissStatusCount,
    StatusDismissCount,
    OverCount,
    OverCountB2Line1OneAttach,
    OverCountB2Line2OneAttach,
    CountWithRequestDouble,
    Count2DBlank,
    CountRepeateScans,
    CountRepeateScansOther,
    CountRepeateScansOtherIme,
    CountRepeateScansIme,
    CountWrongBarCodeDopRegistered,
    BorderCount,
    A2BlankMissingCount,
    RegistrationCount,
    BlanksOneCount,
    A2Sh1Count,
    A2Sh2Count,
    A2AttachCount,
    AlienBlanksCount,
    AlienInvalidBlanksCount,
    A3CombinedCount
}
