/*
 * Shared enums for exam end reasons and exam type. Ege is ExamType's zero value.
 */
namespace Shared.Application.Contracts.Enums;

public enum EndExamReason
{
    Usual,
    Illness,
    TechnicalFailure
}

public enum ExamType
{
    Ege,
    Gve
}
