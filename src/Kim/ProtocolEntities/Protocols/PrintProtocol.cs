/*
 * Print protocol document: the shared header plus exam end reason, audio playback window,
 * participant count, key load date, printed KIMs and equipment, each set by a separate map in
 * PrintMappingsProfile.
 */
using Kim.Common.Infrastructure.Enums;
using Kim.ProtocolEntities.Items;

namespace Kim.ProtocolEntities.Protocols;

public class PrintProtocol : ProtocolDocument
{
    public EndExamReason EndExamReason { get; set; }
    public DateTime? PlaybackStartTime { get; set; }
    public DateTime? PlaybackEndTime { get; set; }
    public int ParticipantCount { get; set; }
    public DateTime KeyLoadDate { get; set; }
    /// <summary>
    /// Start as empty lists, so they are never null before a map fills them.
    /// </summary>
    public List<StationPrintEndPrintedKims> PrintedKims { get; set; } = new();
    public List<EquipmentInfo> Equipment { get; set; } = new();
}
