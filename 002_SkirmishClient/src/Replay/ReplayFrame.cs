/*
 * Immutable record of one frame read from a replay file: its type, tick number, recorded
 * millisecond timestamp and still-serialized payload bytes.
 */
namespace Skirmish.Client.Replay;

public sealed class ReplayFrame
{
    public ReplayFrameType FrameType { get; }
    public int TickNumber { get; }
    public long TimestampMs { get; }
    public byte[] Payload { get; }

    public ReplayFrame(ReplayFrameType frameType, int tickNumber, long timestampMs, byte[] payload)
    {
        FrameType = frameType;
        TickNumber = tickNumber;
        TimestampMs = timestampMs;
        Payload = payload;
    }
}
