/*
 * Per-file replay header read with MessagePack. The integer keys fix each field's position in the
 * serialized array, so they must match the keys the writer used.
 */
using MessagePack;

namespace Skirmish.Client.Replay;

[MessagePackObject]
public class ReplayHeader
{
    [Key(0)] public string SessionId { get; set; } = "";
    [Key(1)] public string PlayerId { get; set; } = "";
    [Key(2)] public string PlayerClass { get; set; } = "";
    [Key(3)] public string DisplayName { get; set; } = "";
    [Key(4)] public string StartedAtUtc { get; set; } = "";
    [Key(5)] public int ServerTickRate { get; set; }
    [Key(6)] public int FormatVersion { get; set; }
}
