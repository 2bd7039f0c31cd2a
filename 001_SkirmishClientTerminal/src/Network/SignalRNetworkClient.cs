/*
 * Connects the terminal client to a SignalR game hub with MessagePack serialization and turns each
 * incoming hub method into a C# event for the rest of the client. ConnectAsync builds the
 * connection, registers every handler, wires the connection's lifecycle events and only then
 * starts it. Each incoming message passes through On, which runs its handler under the console
 * draw lock. The send methods push input, cheat requests and the spectate target back to the hub.
 * The shared connection is null until ConnectAsync runs and again after DisconnectAsync.
 */
using Skirmish.Client.Cheats;
using Skirmish.Client.Network;
using Skirmish.Client.Network.Messages;
using Skirmish.Shared.Events;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using MessagePack;
using MessagePack.Resolvers;

namespace Skirmish.Client.Terminal.Network;

public class SignalRNetworkClient : INetworkClient
{
    /// <summary>
    /// Null before ConnectAsync and after DisconnectAsync; the send methods check it rather than
    /// throw.
    /// </summary>
    private HubConnection? _connection;

    public event Action<TickDelta>? OnTickDelta;
    public event Action<FullSnapshot>? OnFullSnapshot;
    public event Action<DeathEventPayload>? OnDeathEvent;
    public event Action<PermadeathEventPayload>? OnPermadeathEvent;
    public event Action<LevelUpEventPayload>? OnLevelUpEvent;
    public event Action<SessionEndedEventPayload>? OnSessionEndedEvent;
    public event Action<SessionClosingEventPayload>? OnSessionClosingEvent;
    public event Action<ArtifactDroppedEventPayload>? OnArtifactDroppedEvent;
    public event Action<SpectateTargetDiedEventPayload>? OnSpectateTargetDiedEvent;
    public event Action<DisconnectGraceEventPayload>? OnDisconnectGraceEvent;
    public event Action<List<CheatDefinition>>? OnCheatList;
    public event Action<CheatResult>? OnCheatResult;
    public event Action<List<GameMessage>>? OnGameMessages;
    public event Action? OnReconnecting;
    public event Action? OnReconnected;
    public event Action? OnDisconnected;

    public async Task ConnectAsync(string hubUrl, string token)
    {
        // The token goes in the query string as access_token, not in a header.
        _connection = new HubConnectionBuilder()
            .WithUrl($"{hubUrl}?access_token={token}")
            .AddMessagePackProtocol(options =>
            {
                // The generated resolver is tried first and the standard resolver covers any type
                // it lacks. UntrustedData applies MessagePack's stricter deserialization limits to
                // server payloads.
                options.SerializerOptions = MessagePackSerializerOptions.Standard
                    .WithResolver(CompositeResolver.Create(
                        GeneratedMessagePackResolver.Instance,
                        StandardResolver.Instance))
                    .WithSecurity(MessagePackSecurity.UntrustedData);
            })
            .WithAutomaticReconnect()
            .Build();

        // Handlers are registered before StartAsync so that messages the hub sends as soon as the
        // connection opens already have a handler.
        On<TickDelta>("ReceiveTickDelta", delta => OnTickDelta?.Invoke(delta));
        On<FullSnapshot>("ReceiveFullSnapshot", snapshot => OnFullSnapshot?.Invoke(snapshot));
        On<DeathEventPayload>("ReceiveDeathEvent", p => OnDeathEvent?.Invoke(p));
        On<PermadeathEventPayload>("ReceivePermadeathEvent", p => OnPermadeathEvent?.Invoke(p));
        On<LevelUpEventPayload>("ReceiveLevelUpEvent", p => OnLevelUpEvent?.Invoke(p));
        On<SessionEndedEventPayload>("ReceiveSessionEndedEvent", p => OnSessionEndedEvent?.Invoke(p));
        On<SessionClosingEventPayload>("ReceiveSessionClosingEvent", p => OnSessionClosingEvent?.Invoke(p));
        On<ArtifactDroppedEventPayload>("ReceiveArtifactDroppedEvent", p => OnArtifactDroppedEvent?.Invoke(p));
        On<SpectateTargetDiedEventPayload>("ReceiveSpectateTargetDiedEvent", p => OnSpectateTargetDiedEvent?.Invoke(p));
        On<DisconnectGraceEventPayload>("ReceiveDisconnectGraceEvent", p => OnDisconnectGraceEvent?.Invoke(p));
        On<List<CheatDefinition>>("ReceiveCheatList", list => OnCheatList?.Invoke(list));
        On<CheatResult>("ReceiveCheatResult", result => OnCheatResult?.Invoke(result));
        On<List<GameMessage>>("ReceiveGameMessages", msgs => OnGameMessages?.Invoke(msgs));

        // Reconnecting and Reconnected come from WithAutomaticReconnect. Closed fires when
        // reconnecting gives up and also when DisconnectAsync calls StopAsync, so OnDisconnected
        // is raised on a deliberate disconnect too.
        _connection.Reconnecting += _ => { OnReconnecting?.Invoke(); return Task.CompletedTask; };
        _connection.Reconnected += _ => { OnReconnected?.Invoke(); return Task.CompletedTask; };
        _connection.Closed += _ => { OnDisconnected?.Invoke(); return Task.CompletedTask; };

        await _connection.StartAsync();
    }

    /// <summary>
    /// Hub messages are handled with the console's draw lock held, so their drawing does not
    /// interleave with the input thread's or the session flow's.
    /// </summary>
    private void On<T>(string methodName, Action<T> handler) =>
        _connection!.On<T>(methodName, value =>
        {
            lock (AsciiScreenLayout.DrawLock) handler(value);
        });

    public async Task SendInputAsync(InputMessage input)
    {
        // When not connected the input is dropped silently. SendAsync does not wait for any reply
        // from the hub.
        if (_connection == null) return;
        await _connection.SendAsync("SendInput", input);
    }

    public async Task SendCheatAsync(string cheatId)
    {
        if (_connection == null) return;
        await _connection.SendAsync("ExecuteCheat", cheatId);
    }

    public async Task SetSpectateTargetAsync(string targetPlayerId)
    {
        if (_connection == null) return;
        await _connection.SendAsync("SetSpectateTarget", targetPlayerId);
    }

    public async Task DisconnectAsync()
    {
        // A second call, or a call before ConnectAsync, does nothing.
        if (_connection != null)
        {
            // The connection is stopped before it is disposed, and the field is cleared last so
            // the send methods then see null.
            await _connection.StopAsync();
            await _connection.DisposeAsync();
            _connection = null;
        }
    }
}
