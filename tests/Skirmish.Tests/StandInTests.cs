using Skirmish.Client.Cheats;
using Skirmish.Client.Network.Messages;
using Skirmish.Client.Terminal.Network;

namespace Skirmish.Tests;

public class StandInTests
{
    [Fact]
    public async Task ClientsListJoinConnectAndReceiveTheFirstSnapshot()
    {
        var url = await StandInServer.StartAsync();
        var api = new HttpSessionApiClient(new HttpClient { BaseAddress = new Uri(url) });

        var sessions = await api.ListSessionsAsync();
        Assert.Equal(["open", "open", "closing"], sessions.Select(s => s.Status));
        // Joins the first session with one class selection, so exactly one player token should
        // come back, for "ada-id".
        var joined = await api.JoinSessionAsync(sessions[0].SessionId, "Solo", [new ClassSelection("ada-id", "Rogue", "Ada")]);
        Assert.Equal("ada-id", Assert.Single(joined.PlayerTokens).PlayerId);
        Assert.Equal(1, (await api.ListSessionsAsync())[0].PartyCount);

        var network = new SignalRNetworkClient();
        // Each source captures only the first event of its kind, because TrySetResult ignores
        // later calls instead of throwing when ticks keep arriving.
        var snapshot = new TaskCompletionSource<FullSnapshot>();
        var cheats = new TaskCompletionSource<List<CheatDefinition>>();
        var delta = new TaskCompletionSource<TickDelta>();
        network.OnFullSnapshot += s => snapshot.TrySetResult(s);
        network.OnCheatList += c => cheats.TrySetResult(c);
        network.OnTickDelta += d => delta.TrySetResult(d);
        await network.ConnectAsync(url + "/hubs/game", joined.PlayerTokens[0].Token);

        // Every wait is capped at ten seconds so a silent hub fails the test rather than hanging
        // it.
        var first = await snapshot.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // The tile array is flat and holds one entry per cell.
        Assert.Equal(first.Width * first.Height, first.Tiles.Length);
        Assert.Equal("energy", first.PlayerState!.ClassBarType);
        Assert.Equal(9, (await cheats.Task.WaitAsync(TimeSpan.FromSeconds(10))).Count);
        var tick = await delta.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Contains(tick.EntityDeltas, e => e.EntityId == "ada-id" && e.PartyId == joined.PartyId);
        // The tile the player stands on must come back as visible in the first delta.
        Assert.Contains(tick.TileDeltas, t => t.X == first.PlayerState.Position.X && t.Y == first.PlayerState.Position.Y && t.Visible);
        await network.DisconnectAsync();
    }
}
