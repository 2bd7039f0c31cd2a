/*
 * Tests replays in three ways. A real game against the StandInServer writes .skrm recordings into
 * replays/<sessionId>. These are read back through ReplayNetworkClient, with controllers wired as
 * the bootstrapper wires them, to check playback, pause, speed and switching perspective. A second
 * test cancels playback while a frame is being dispatched. A third corrupts a recorder's file to
 * check how the reader handles a bad magic, an unsupported version and a truncated frame. Closed
 * spots a finished recording by its trailing "END!".
 */
using Skirmish.Client.Dungeon;
using Skirmish.Client.Input;
using Skirmish.Client.Messages;
using Skirmish.Client.Network.Messages;
using Skirmish.Client.Player;
using Skirmish.Client.Replay;
using SkirmishServer;

namespace Skirmish.Tests;

/// <summary>Replays recorded by the stand-in, and the reader's refusals.</summary>
public class ReplayTests
{
    [Fact]
    public async Task RecordedGamePlaysBackPausesChangesSpeedAndSwitchesPerspective()
    {
        var url = await StandInServer.StartAsync();
        string sessionId;
        // Both clients are disposed before reading, and the files are still polled until each one
        // ends in its marker.
        await using (var ada = new ClientHarness(url, "Ada"))
        await using (var cid = new ClientHarness(url, "Cid"))
        {
            await ada.PlaySoloAsync();
            // Cid's solo game supplies the second perspective that the Tab steps later switch to.
            await cid.PlaySoloAsync(classKey: 3);
            ada.Press(InputEventType.Move, Direction.East);
            await ada.CheatAsync(2, () => ada.Logged("Level up!"), "a cheat");
            // The session id of the join names the replay directory.
            sessionId = ada.Telemetry.Last("client_session_joined").SessionId!;
        }
        var directory = Path.Combine(Directory.GetCurrentDirectory(), "replays", sessionId);
        await ClientHarness.Until(() => Directory.GetFiles(directory, "*.skrm").All(Closed), "both recordings closed");

        // Joined as the bootstrapper joins them for a directory.
        var views = new FakeViews();
        var network = new ReplayNetworkClient();
        var sessions = new ReplaySessionManager(directory, network);
        // The speed is set on the network and the model together, so they agree from the start.
        network.SetSpeed(4);
        var model = new ReplayControlModel { CurrentSpeed = 4, CurrentPlayerName = sessions.Perspectives[0].DisplayName };
        var controller = new ReplayController(network, sessions, model, views);
        var dungeon = new DungeonController(new DungeonModel(), views, views, () => false);
        var player = new PlayerController(new PlayerModel(), views, dungeon);
        var messages = new GameMessageController(new GameMessageModel(), views);
        // Snapshots and deltas are routed to the dungeon and player controllers, and messages to
        // the message controller, as in a live game.
        network.OnFullSnapshot += s =>
        {
            dungeon.ApplyFullSnapshot(s.Width, s.Height, s.Tiles, s.Depth);
            player.ApplyFullSnapshot(s.PlayerState!);
        };
        network.OnTickDelta += d => player.ApplyOwnPlayerDelta(d.OwnPlayerDelta, d.TickNumber);
        network.OnGameMessages += messages.HandleMessages;
        // RunContinuationsAsynchronously keeps the awaiting test from running inline on the thread
        // that raises OnPlaybackComplete.
        var complete = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        network.OnPlaybackComplete += () => complete.TrySetResult();

        // ConnectAsync takes a recording's file path where a live client takes a hub URL.
        await network.ConnectAsync(Directory.GetFiles(directory, "*.skrm")[0], "replay");
        await complete.Task.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.True(model.PlaybackComplete);
        // At the end of playback, CurrentTick equals TotalTicks.
        Assert.Equal(model.TotalTicks, model.CurrentTick);
        Assert.True(views.Saw($"Welcome to the dungeon, {sessions.Perspectives[0].DisplayName}!"));

        // "P" toggles pause each time it is pressed.
        controller.HandleInput("P");
        Assert.True(model.IsPaused);
        controller.HandleInput("P");
        Assert.False(model.IsPaused);
        // "2" is expected to set both the model's and the network's speed to 1.
        controller.HandleInput("2");
        Assert.Equal((1f, 1f), (model.CurrentSpeed, network.Speed));

        // Playback began on the first perspective, so the first Tab reaches the second.
        controller.HandleInput("Tab");
        Assert.Equal(sessions.Perspectives[1].PlayerId, sessions.CurrentPlayer);
        Assert.Equal(sessions.Perspectives[1].DisplayName, model.CurrentPlayerName);
        // With two perspectives, a Tab from the second wraps back to the first.
        controller.HandleInput("Tab");
        Assert.Equal(sessions.Perspectives[0].DisplayName, model.CurrentPlayerName);
        await network.DisconnectAsync();
    }

    [Fact]
    public async Task APlaybackCancelledWhileAFrameIsDispatchedIsNotReportedComplete()
    {
        // A seek (Tab) or a disconnect that lands during a frame's dispatch.
        var network = new ReplayNetworkClient();
        // The payload is the MessagePack form of the message list, as a recorded GameMessages
        // frame carries it.
        var frame = new ReplayFrame(ReplayFrameType.GameMessages, 1, 0,
            MessagePack.MessagePackSerializer.Serialize(new List<GameMessage> { new("first", 6) }));
        var dispatched = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var completed = false;
        // The handler starts a disconnect without awaiting it, then signals that the frame was
        // dispatched.
        network.OnGameMessages += messages => { _ = network.DisconnectAsync(); dispatched.SetResult(); };
        network.OnPlaybackComplete += () => completed = true;

        // A second copy follows, so reporting completion would require playback to go on past the
        // cancelled frame.
        network.LoadFramesAndSeek([frame, frame], targetTick: 0);
        await dispatched.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Awaiting a disconnect here makes sure playback has stopped before completion is checked.
        await network.DisconnectAsync();
        Assert.False(completed);
    }

    /// <summary>A recording is closed once it ends in "END!"; until then it is open for writing.</summary>
    private static bool Closed(string path)
    {
        // Compares the last four bytes with "END!". An IOException while the file is still being
        // written counts as not closed.
        try { return File.ReadAllBytes(path)[^4..].SequenceEqual("END!"u8.ToArray()); }
        catch (IOException) { return false; }
    }

    [Fact]
    public void ReaderRefusesABadMagicAndVersionAndStopsAtATruncatedFrame()
    {
        var directory = Directory.CreateTempSubdirectory("skirmish-").FullName;
        var path = Path.Combine(directory, "game.skrm");
        // The using block closes the recorder before its bytes are read.
        using (var recorder = new ReplayRecorder(path, new ReplayHeader { PlayerId = "ada", DisplayName = "Ada" }))
        {
            recorder.Record(ReplayFrameType.GameMessages, 1, new List<GameMessage> { new("first", 6) });
            // The second frame carries 100 characters, so trimming 60 bytes from the end is
            // expected to cut into it and leave the first frame whole.
            recorder.Record(ReplayFrameType.GameMessages, 2, new List<GameMessage> { new(new string('x', 100), 6) });
        }
        var bytes = File.ReadAllBytes(path);

        // Only the first four bytes, the magic, are replaced.
        File.WriteAllBytes(path, [.. "SKRX"u8, .. bytes[4..]]);
        Assert.Contains("bad magic", Assert.Throws<InvalidDataException>(() => new ReplayFileReader(path)).Message);

        // Bytes 4 and 5 hold the version. Writing 2 then 0 makes the reader see version 2, read as
        // a little-endian value.
        File.WriteAllBytes(path, [.. bytes[..4], 2, 0, .. bytes[6..]]);
        Assert.Equal("Unsupported replay format version: 2", Assert.Throws<InvalidDataException>(() => new ReplayFileReader(path)).Message);

        // A truncated file still opens; reading stops at the cut frame and returns only tick 1.
        File.WriteAllBytes(path, bytes[..^60]);
        using var reader = new ReplayFileReader(path);
        Assert.Equal("Ada", reader.Header.DisplayName);
        Assert.Equal(1, Assert.Single(reader.ReadAllFrames()).TickNumber);
    }
}
