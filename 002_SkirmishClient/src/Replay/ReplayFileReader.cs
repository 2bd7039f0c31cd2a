/*
 * Reads a replay file. The constructor checks a four-byte signature and a 16-bit version that must
 * be 1, then reads a length-prefixed MessagePack header. After that, frames are read one after
 * another from the same stream. Each frame has a type byte, a 32-bit tick, a 64-bit millisecond
 * timestamp and a 32-bit payload length, 17 fixed bytes before the payload. Dispose closes both
 * the reader and the stream, and repeat calls do nothing.
 */
using System.IO;
using MessagePack;

namespace Skirmish.Client.Replay;

public sealed class ReplayFileReader : IDisposable
{
    private static readonly byte[] MagicBytes = [0x53, 0x4B, 0x52, 0x4D]; // "SKRM"
    private static readonly byte[] EndMarker = [0x45, 0x4E, 0x44, 0x21]; // "END!"

    private readonly BinaryReader _reader;
    private readonly Stream _stream;
    private bool _disposed;

    public ReplayHeader Header { get; }

    public ReplayFileReader(string filePath)
    {
        _stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        _reader = new BinaryReader(_stream);

        try
        {
            var magic = _reader.ReadBytes(MagicBytes.Length);
            if (magic.Length < MagicBytes.Length || magic[0] != MagicBytes[0] || magic[1] != MagicBytes[1] || magic[2] != MagicBytes[2] || magic[3] != MagicBytes[3])
                throw new InvalidDataException("Not a valid .skrm replay file (bad magic number).");

            // BinaryReader reads little-endian, so the version and both length fields must be
            // stored that way.
            var version = _reader.ReadUInt16();
            if (version != 1)
                throw new InvalidDataException($"Unsupported replay format version: {version}");

            var headerLen = _reader.ReadInt32();
            var headerBytes = _reader.ReadBytes(headerLen);
            Header = MessagePackSerializer.Deserialize<ReplayHeader>(headerBytes);
        }
        catch
        {
            // A bad file throws before the caller holds a reader to dispose, so it is closed here.
            Dispose();
            throw;
        }
    }

    public ReplayFrame? ReadNextFrame()
    {
        // Check if we're at or near end of file
        if (_stream.Position >= _stream.Length - 20) // 20 = frame header(17) + possible footer bytes
            return null;

        try
        {
            var typeByte = _reader.ReadByte();
            var tick = _reader.ReadInt32();
            var timestampMs = _reader.ReadInt64();
            var payloadLen = _reader.ReadInt32();
            var payload = _reader.ReadBytes(payloadLen);

            // A short read means the file ends mid-frame; that partial frame is dropped and
            // reading ends.
            if (payload.Length < payloadLen)
                return null;

            // The type byte is cast without a range check, so an unknown value produces a frame
            // that matches no named frame type.
            return new ReplayFrame((ReplayFrameType)typeByte, tick, timestampMs, payload);
        }
        catch (EndOfStreamException)
        {
            return null;
        }
    }

    public List<ReplayFrame> ReadAllFrames()
    {
        var frames = new List<ReplayFrame>();
        ReplayFrame? frame;
        // Reading stops at the first null, so a truncated file yields the frames before the cut
        // and raises no error.
        while ((frame = ReadNextFrame()) is not null)
        {
            frames.Add(frame);
        }

        return frames;
    }

    public void Dispose()
    {
        // The flag makes repeat calls do nothing, including the call from the constructor's catch.
        if (_disposed) return;
        _disposed = true;
        _reader.Dispose();
        _stream.Dispose();
    }
}
