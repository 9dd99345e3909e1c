/*
 * Model of the voice export header, which HeaderCryptoService writes as encrypted XML. An Exam
 * holds station, subject and log data, plus per-person lists of records, each naming one file with
 * its audio details.
 */
using Voice.Domain.Shared.Enums;

namespace Voice.Domain.Shared.Models.Export;

public class Exam
{
    public string Region { get; set; }
    public string ComputerNumber { get; set; }
    public string StationCode { get; set; }
    public string AuditoirumCode { get; set; }
    public DateTime ExamDate { get; set; }
    public string SubjectName { get; set; }
    public string SubjectCode { get; set; }
    public bool Restored { get; set; }
    public string Tag { get; set; }
    /// <summary>
    /// Unlike Persons, Log has no initializer, so it is null until assigned.
    /// </summary>
    public List<LogItem> Log { get; set; }
    public List<Person> Persons { get; set; } = new();
}

public class Person
{
    public string KimNumber { get; set; }
    public bool Special { get; set; }
    public string VariantNumber { get; set; }
    /// <summary>
    /// Records is also null until assigned.
    /// </summary>
    public List<Record> Records { get; set; }
}

public class Record
{
    public int Id { get; set; }
    public string FileName { get; set; }
    /// <summary>
    /// Hash and HashList are nullable and may be left unset, while the numeric audio fields default
    /// to 0.
    /// </summary>
    public string? Hash { get; set; }
    public DateTime StartTime { get; set; }
    public int PhotoNumber { get; set; }
    public int VolumeAvg { get; set; }
    public int VolumeMax { get; set; }
    public int Bps { get; set; }
    public int Channels { get; set; }
    public int Rate { get; set; }
    public int Samples { get; set; }
    public string Tag { get; set; }
    public List<string>? HashList { get; set; }
}

public class LogItem
{
    public DateTime Time { get; set; }
    public LogLevel LogLevel { get; set; }
    public VoiceKimState State { get; set; }
    public string Message { get; set; }
}
