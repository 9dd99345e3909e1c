/*
 * Single-value option enums that PrintingOptionsDto uses for color, orientation, quality and
 * sides.
 */
namespace Print.Application.Contracts.Enums;

public enum ColorType
{
    Color
}

public enum OrientationType
{
    Portrait
}

public enum QualityType
{
    High
}

public enum SidesType
{
    OneSided
}
