/*
 * EF entities for voice answers: each VoiceKim owns its records, each VoiceRecord owns its files,
 * and abstract VoiceFile has the subtypes OggFile and WebmFile, which carry only Data.
 */
using Voice.Domain.Shared.Enums;

namespace Voice.Domain.Shared.Entities;

public class VoiceKim
{
    public Guid Id { get; set; }
    public int ExamModuleId { get; set; }
    public string KimNumber { get; set; }
    public string BrNumber { get; set; }
    public string VariantNumber { get; set; }
    public DateTime? EndExamDateTime { get; set; }
    public DateTime? SaveDateTime { get; set; }
    /// <summary>
    /// Starts empty, so records can be added without a null check.
    /// </summary>
    public List<VoiceRecord> VoiceRecords { get; set; } = new();
}

public class VoiceRecord
{
    public Guid Id { get; set; }
    public Guid VoiceKimId { get; set; }
    /// <summary>
    /// null! only quiets nullable warnings; the navigation stays null until it is assigned or
    /// loaded.
    /// </summary>
    public VoiceKim VoiceKim { get; set; } = null!;
    public int TaskNumber { get; set; }
    public RecordType RecordType { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public int PhotoNumber { get; set; }
    public List<VoiceFile> Files { get; set; } = new();
}

public abstract class VoiceFile
{
    public Guid Id { get; set; }
    public Guid VoiceRecordId { get; set; }
    public byte[] Data { get; set; }
}

public class OggFile : VoiceFile
{
}

public class WebmFile : VoiceFile
{
}
