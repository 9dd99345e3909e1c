/*
 * Enumerations for image format checks, blank barcodes, blank sets, exam end reasons and print
 * statuses; BadFormatType values carry Russian display texts read through DescriptionAttribute.
 */
using System.ComponentModel;

namespace Kim.Common.Infrastructure.Enums;

public enum BadFormatType
{
    [Description("Формат изображения допустим")]
    None,
    [Description("Файл не является изображением поддерживаемого формата")]
    UnknownFormat,
    [Description("Разрешение изображения ниже допустимого")]
    LowResolution
}

/// <summary>
/// Values are distinct powers of two, so types combine with bitwise OR, e.g. BlankOne | A2Sh1 = 6,
/// and Unknown = 0 means no flag.
/// </summary>
[Flags]
public enum BlankBarcodeType
{
    Unknown = 0,
    Registration = 1,
    BlankOne = 2,
    A2Sh1 = 4,
    A2Sh2 = 8,
    A2Attach = 16,
    B2CommonScan = 32,
    Qr = 64,
    QrCentered = 128,
    Attendance = 256,
    Misc = 512
}

public enum BlankSetType
{
    Usual,
    Foreign,
    ForeignOral
}

public enum BlankSubType
{
    None
}

public enum EndExamReason
{
    Usual,
    Illness,
    TechnicalFailure
}

public enum PrintDocumentStatus
{
    Print,
    PrintError,
    Other
}
