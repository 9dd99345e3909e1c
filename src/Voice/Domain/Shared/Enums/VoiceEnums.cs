/*
 * Enums used by voice records and by the exported header log.
 */
namespace Voice.Domain.Shared.Enums;

public enum RecordType
{
    AnswerRecord
}

public enum VoiceKimState
{
    NONE,
    ANSWER
}

public enum LogLevel
{
    Information
}
