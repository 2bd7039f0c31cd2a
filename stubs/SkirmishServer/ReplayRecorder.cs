using System.Diagnostics;
using MessagePack;
using Skirmish.Client.Replay;

namespace SkirmishServer;

/// <summary>
/// Stand-in for the game server: writes what one connection is sent as a .skrm file — "SKRM",
/// version 1, the MessagePack header, one frame per message and "END!" when the connection closes.
/// </summary>
public sealed class ReplayRecorder : IDisposable
{
    private readonly BinaryWriter _writer;
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private readonly object _lock = new();
    private bool _closed;

    public ReplayRecorder(string path, ReplayHeader header)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        _writer = new BinaryWriter(File.Create(path));
        var headerBytes = MessagePackSerializer.Serialize(header);
        _writer.Write("SKRM"u8);
        _writer.Write((ushort)1);
        _writer.Write(headerBytes.Length);
        _writer.Write(headerBytes);
    }

    public void Record(ReplayFrameType frameType, int tick, object payload)
    {
        var bytes = MessagePackSerializer.Serialize(payload.GetType(), payload);
        lock (_lock)
        {
            if (_closed) return;
            _writer.Write((byte)frameType);
            _writer.Write(tick);
            _writer.Write(_clock.ElapsedMilliseconds);
            _writer.Write(bytes.Length);
            _writer.Write(bytes);
            _writer.Flush();
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            if (_closed) return;
            _closed = true;
            _writer.Write("END!"u8);
            _writer.Dispose();
        }
    }
}
