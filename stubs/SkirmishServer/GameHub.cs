using Microsoft.AspNetCore.SignalR;
using Skirmish.Client.Network.Messages;

namespace SkirmishServer;

/// <summary>
/// Stand-in for the game server: the game hub. The token in access_token names the player; a
/// connection without a known token is dropped.
/// </summary>
public sealed class GameHub(GameStore store) : Hub
{
    public override async Task OnConnectedAsync()
    {
        var token = Context.GetHttpContext()?.Request.Query["access_token"].ToString() ?? "";
        if (!store.TryGetPlayer(token, out var session, out var player))
        {
            Context.Abort();
            return;
        }
        Context.Items[nameof(GameSession)] = session;
        await session.ConnectAsync(Context.ConnectionId, player, Clients);
    }

    public override Task OnDisconnectedAsync(Exception? exception) =>
        Session?.DisconnectAsync(Context.ConnectionId, Clients) ?? Task.CompletedTask;

    public Task SendInput(InputMessage input) =>
        Session?.InputAsync(Context.ConnectionId, input, Clients) ?? Task.CompletedTask;

    public Task ExecuteCheat(string cheatId) =>
        Session?.CheatAsync(Context.ConnectionId, cheatId, Clients) ?? Task.CompletedTask;

    public Task SetSpectateTarget(string playerId) =>
        Session?.SetSpectateTargetAsync(Context.ConnectionId, playerId, Clients) ?? Task.CompletedTask;

    private GameSession? Session => Context.Items.TryGetValue(nameof(GameSession), out var s) ? s as GameSession : null;
}
