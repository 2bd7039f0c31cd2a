/*
 * Stands in for the live network client. It reads every frame of a replay file up front, then runs
 * a background loop that waits out the recorded gaps between timestamps, scaled by speed, and
 * raises the same events a server connection would. Pause and speed are plain fields that the loop
 * reads on each pass. A seek cancels the loop, replays frames from the last full snapshot up to
 * the target tick, and starts a new loop from there. Input, cheat and spectate calls are accepted
 * and ignored, and the reconnect, disconnect and cheat-list events are never raised.
 */
using Skirmish.Client.Network;

namespace Skirmish.Client.Replay;

/// <summary>
///     INetworkClient implementation that replays from .skrm files.
///     No server connection required — plays back pre-recorded frames at configurable speed.
/// </summary>
public sealed class ReplayNetworkClient : INetworkClient
{
    /// <summary>
    /// _frames and _currentFrameIndex are shared by the playback task and LoadFramesAndSeek. A seek
    /// waits for the old task to finish before it replaces them.
    /// </summary>
    private List<ReplayFrame> _frames = [];
    private bool _paused;
    private float _speed = 1.0f;
    private CancellationTokenSource? _cts;
    private Task? _playbackTask;
    private int _currentFrameIndex;

    /// <summary>
    /// The last frame's tick is taken as the total, which assumes frames are stored in tick order.
    /// It is zero when nothing is loaded.
    /// </summary>
    public int TotalTicks => _frames.Count > 0 ? _frames[^1].TickNumber : 0;
    /// <summary>
    /// Once the index passes the last frame, CurrentTick reports the total.
    /// </summary>
    public int CurrentTick => _currentFrameIndex < _frames.Count
        ? _frames[_currentFrameIndex].TickNumber
        : TotalTicks;
    public bool IsPaused => _paused;
    public float Speed => _speed;

    public event Action<Network.Messages.TickDelta>? OnTickDelta;
    public event Action<Network.Messages.FullSnapshot>? OnFullSnapshot;
    public event Action<Skirmish.Shared.Events.DeathEventPayload>? OnDeathEvent;
    public event Action<Skirmish.Shared.Events.PermadeathEventPayload>? OnPermadeathEvent;
    public event Action<Skirmish.Shared.Events.LevelUpEventPayload>? OnLevelUpEvent;
    public event Action<Skirmish.Shared.Events.SessionEndedEventPayload>? OnSessionEndedEvent;
    public event Action<Skirmish.Shared.Events.SessionClosingEventPayload>? OnSessionClosingEvent;
    public event Action<Skirmish.Shared.Events.ArtifactDroppedEventPayload>? OnArtifactDroppedEvent;

    public event Action<Skirmish.Shared.Events.SpectateTargetDiedEventPayload>? OnSpectateTargetDiedEvent;
    public event Action<Skirmish.Shared.Events.DisconnectGraceEventPayload>? OnDisconnectGraceEvent;
    public event Action<List<Cheats.CheatDefinition>>? OnCheatList;
    public event Action<Cheats.CheatResult>? OnCheatResult;
    public event Action<List<Network.Messages.GameMessage>>? OnGameMessages;

    public event Action? OnReconnecting;
    public event Action? OnReconnected;
    public event Action? OnDisconnected;

    public event Action<int, int>? OnPlaybackProgress;
    public event Action? OnPlaybackComplete;

    /// <summary>
    /// hubUrl is used as the replay file path and token is ignored. The whole file is read and
    /// closed before playback starts, so a bad file throws from this call.
    /// </summary>
    public Task ConnectAsync(string hubUrl, string token)
    {
        // Load frames from file first, then start playback
        using (var reader = new ReplayFileReader(hubUrl))
        {
            _frames = reader.ReadAllFrames();
        }

        _cts = new CancellationTokenSource();
        // The returned task completes at once, while playback goes on as a thread-pool task.
        _playbackTask = Task.Run(() => PlaybackLoop(_cts.Token));
        return Task.CompletedTask;
    }

    public Task DisconnectAsync()
    {
        // The playback task is returned so a caller can await the loop's exit. The loop catches
        // its own cancellation, so that task completes normally.
        _cts?.Cancel();
        return _playbackTask ?? Task.CompletedTask;
    }

    public Task SendInputAsync(Network.Messages.InputMessage input) => Task.CompletedTask;
    public Task SendCheatAsync(string cheatId) => Task.CompletedTask;
    public Task SetSpectateTargetAsync(string? targetId) => Task.CompletedTask;

    public void SetSpeed(float speed)
    {
        // SetSpeed(8) plays at 4x and SetSpeed(0) at 0.25x, which also keeps the delay divisor
        // above zero.
        _speed = Math.Max(0.25f, Math.Min(speed, 4.0f));
    }

    public void Pause() => _paused = true;
    public void Resume() => _paused = false;
    public void TogglePause() => _paused = !_paused;

    public void LoadFramesAndSeek(List<ReplayFrame> frames, int targetTick)
    {
        // Stop current playback
        _cts?.Cancel();
        // Waiting for the old loop to exit before replacing _frames keeps it from indexing into
        // the new list.
        _playbackTask?.Wait();

        _frames = frames;
        _currentFrameIndex = 0;
        // A seek always resumes playback, even if it was paused before.
        _paused = false;

        // Find nearest FullSnapshot at or before targetTick and dispatch it
        int snapshotIdx = -1;
        // Example: with snapshots at ticks 0 and 100 and a target of 150, the tick-100 snapshot is
        // chosen. The scan stops at the first frame past 150.
        for (int i = 0; i < _frames.Count; i++)
        {
            if (_frames[i].TickNumber > targetTick)
                break;
            if (_frames[i].FrameType == ReplayFrameType.FullSnapshot)
                snapshotIdx = i;
        }

        // Dispatch all frames from snapshot to target tick to rebuild state
        var startIdx = snapshotIdx >= 0 ? snapshotIdx : 0;
        // These frames are dispatched at once on the caller's thread, with no delays. If no
        // snapshot lies at or before the target, the rebuild starts at frame 0.
        for (var i = startIdx; i < _frames.Count && _frames[i].TickNumber <= targetTick; i++)
        {
            DispatchFrame(_frames[i]);
            // After the rebuild, the index points at the first frame past the target, which is
            // where the new loop starts.
            _currentFrameIndex = i + 1;
        }

        // Resume playback task
        _cts = new CancellationTokenSource();
        _playbackTask = Task.Run(() => PlaybackLoop(_cts.Token));
    }

    private async Task PlaybackLoop(CancellationToken ct)
    {
        try
        {
            while (_currentFrameIndex < _frames.Count && !ct.IsCancellationRequested)
            {
                // While paused, the loop checks every 50 ms, so a resume can take up to that long
                // to take effect.
                if (_paused)
                {
                    await Task.Delay(50, ct);
                    continue;
                }

                var frame = _frames[_currentFrameIndex];

                // Compute delay based on tick differences and speed
                if (_currentFrameIndex > 0)
                {
                    var prevFrame = _frames[_currentFrameIndex - 1];
                    // Example: frames 100 ms apart at speed 2 wait 50 ms. Each wait is capped at 5
                    // seconds, and the frame at index 0 plays without waiting.
                    var tickDiffMs = (long)((frame.TimestampMs - prevFrame.TimestampMs) / _speed);
                    if (tickDiffMs > 0)
                        await Task.Delay((int)Math.Min(tickDiffMs, 5000), ct);
                }

                DispatchFrame(frame);

                // Progress is reported after dispatch and carries the tick just played.
                OnPlaybackProgress?.Invoke(frame.TickNumber, TotalTicks);
                _currentFrameIndex++;
            }

            // Raised only when the frames run out; a cancelled loop ends in the catch and never
            // raises it, also when the cancel came while a frame was dispatched.
            ct.ThrowIfCancellationRequested();
            OnPlaybackComplete?.Invoke();
        }
        catch (OperationCanceledException)
        {
            // Playback was cancelled (seek or disconnect)
        }
    }

    private void DispatchFrame(ReplayFrame frame)
    {
        // Frame types with no case here, including unknown values, are skipped. An exception from
        // deserializing or from a handler leaves the loop uncaught and ends playback.
        switch (frame.FrameType)
        {
            case ReplayFrameType.TickDelta:
                var delta = MessagePack.MessagePackSerializer.Deserialize<Network.Messages.TickDelta>(frame.Payload);
                OnTickDelta?.Invoke(delta);
                break;
            case ReplayFrameType.FullSnapshot:
                var snapshot = MessagePack.MessagePackSerializer.Deserialize<Network.Messages.FullSnapshot>(frame.Payload);
                OnFullSnapshot?.Invoke(snapshot);
                break;
            case ReplayFrameType.DeathEvent:
                var death = MessagePack.MessagePackSerializer.Deserialize<Skirmish.Shared.Events.DeathEventPayload>(frame.Payload);
                OnDeathEvent?.Invoke(death);
                break;
            case ReplayFrameType.PermadeathEvent:
                var perma = MessagePack.MessagePackSerializer.Deserialize<Skirmish.Shared.Events.PermadeathEventPayload>(frame.Payload);
                OnPermadeathEvent?.Invoke(perma);
                break;
            case ReplayFrameType.LevelUpEvent:
                var levelUp = MessagePack.MessagePackSerializer.Deserialize<Skirmish.Shared.Events.LevelUpEventPayload>(frame.Payload);
                OnLevelUpEvent?.Invoke(levelUp);
                break;
            case ReplayFrameType.SessionEndedEvent:
                var sessionEnded = MessagePack.MessagePackSerializer.Deserialize<Skirmish.Shared.Events.SessionEndedEventPayload>(frame.Payload);
                OnSessionEndedEvent?.Invoke(sessionEnded);
                break;
            case ReplayFrameType.SessionClosingEvent:
                var sessionClosing = MessagePack.MessagePackSerializer.Deserialize<Skirmish.Shared.Events.SessionClosingEventPayload>(frame.Payload);
                OnSessionClosingEvent?.Invoke(sessionClosing);
                break;
            case ReplayFrameType.ArtifactDroppedEvent:
                var artifactDropped = MessagePack.MessagePackSerializer.Deserialize<Skirmish.Shared.Events.ArtifactDroppedEventPayload>(frame.Payload);
                OnArtifactDroppedEvent?.Invoke(artifactDropped);
                break;
            case ReplayFrameType.SpectateTargetDied:
                var targetDied = MessagePack.MessagePackSerializer.Deserialize<Skirmish.Shared.Events.SpectateTargetDiedEventPayload>(frame.Payload);
                OnSpectateTargetDiedEvent?.Invoke(targetDied);
                break;
            case ReplayFrameType.DisconnectGraceEvent:
                var grace = MessagePack.MessagePackSerializer.Deserialize<Skirmish.Shared.Events.DisconnectGraceEventPayload>(frame.Payload);
                OnDisconnectGraceEvent?.Invoke(grace);
                break;
            case ReplayFrameType.CheatResult:
                var cheatResult = MessagePack.MessagePackSerializer.Deserialize<Cheats.CheatResult>(frame.Payload);
                OnCheatResult?.Invoke(cheatResult);
                break;
            case ReplayFrameType.GameMessages:
                var messages = MessagePack.MessagePackSerializer.Deserialize<List<Network.Messages.GameMessage>>(frame.Payload);
                OnGameMessages?.Invoke(messages);
                break;
        }
    }
}
