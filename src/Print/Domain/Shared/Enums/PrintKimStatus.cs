/*
 * Status of one printed KIM; each value carries a Russian display text that
 * EnumExtensions.GetDescription returns.
 */
using System.ComponentModel;

namespace Print.Domain.Shared.Enums;

public enum PrintKimStatus
{
    [Description("Напечатан")]
    Printed,
    [Description("Ошибка печати")]
    PrintError,
    [Description("Брак печати")]
    Damaged,
    [Description("Не соответствует участнику")]
    NotMatch,
    [Description("Прочее")]
    Other,
    [Description("Отказ от печати")]
    Rejected
}
