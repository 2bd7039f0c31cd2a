/*
 * Runs one client game from the main menu to the end screen, then resets the client for the next
 * game. RunSessionAsync picks a solo, create-party or join-party flow, and each flow ends in
 * ConnectAndPlayAsync. That method subscribes the network handlers, connects to the hub at
 * serverBaseUrl plus "/hubs/game", and awaits _sessionEndedTcs. Snapshots and deltas flow from
 * those handlers into the dungeon, player, entity and combat-effect controllers. The
 * session-ended, permadeath and all-party-dead paths build an EndScreenModel, switch to EndScreen
 * and complete the task so the flow returns. ResetForNewSessionAsync must run before the next game
 * because it removes the handlers that ConnectAndPlayAsync adds and clears the shared controllers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Skirmish.Client.Cheats;
using Skirmish.Client.CombatEffects;
using Skirmish.Client.MainMenu;
using Skirmish.Client.Network;
using Skirmish.Client.Network.Messages;
using Skirmish.Client.PartyLobby;
using Skirmish.Client.Shared;
using Skirmish.Client.Shared.Logging;
using Skirmish.Client.Shared.Telemetry;
using Skirmish.Client.SessionBrowser;
using Skirmish.Client.Spectate;
using Skirmish.Shared.Events;

namespace Skirmish.Client.Session
{
    /// <summary>
    /// Coordinates the other controllers and keeps per-game state (own party id, class label, join
    /// and spectate times, end model) that the flows write and the network handlers read.
    /// </summary>
    public class SessionController
    {
        /// <summary>
        /// Receives full floor snapshots and tile deltas; its explored cache is cleared on reset
        /// and again when the player starts spectating a teammate.
        /// </summary>
        private readonly Dungeon.DungeonController _dungeonController;
        private readonly Player.PlayerController _playerController;
        /// <summary>
        /// Cleared on every full snapshot and on reset; its OwnEntityId is what HandleDeathEvent
        /// compares against to mark the player's own death.
        /// </summary>
        private readonly Entities.EntityController _entityController;
        private readonly MainMenuController _mainMenuController;
        private readonly PartyLobbyController _partyLobbyController;
        private readonly ClassSelection.ClassSelectionController _classSelectionController;
        private readonly SessionBrowserController _sessionBrowserController;
        /// <summary>
        /// Handlers read CurrentState to drop tick deltas and repeated end-screen transitions once
        /// EndScreen has been reached.
        /// </summary>
        private readonly GameStateMachine _stateMachine;
        private readonly IGameLogger _logger;
        private readonly CheatController _cheatController;
        /// <summary>
        /// Its HandleMessages is attached to OnGameMessages in ConnectAndPlayAsync and detached by
        /// SuppressGameMessages when the end screen appears.
        /// </summary>
        private readonly Messages.GameMessageController _messageController;
        private readonly IEndScreenView _endScreenView;
        private readonly PlayerProfile _playerProfile;
        private readonly INetworkClient _networkClient;
        private readonly ISessionApiClient _sessionApiClient;
        /// <summary>
        /// Optional; when null, permadeath always goes straight to the end screen and
        /// spectate-target events are ignored.
        /// </summary>
        private readonly SpectateController? _spectateController;
        /// <summary>
        /// Never null after construction, because a missing service is replaced by
        /// NullTelemetryService.
        /// </summary>
        private readonly ITelemetryService _telemetry;
        /// <summary>
        /// Optional; every use goes through the null-conditional operator.
        /// </summary>
        private readonly CombatEffectController? _combatEffectController;

        /// <summary>
        /// Assigned from the join response only in the solo flow; the party flows set it to null,
        /// so HandleSessionEndedEvent falls back to looking the party up in the stats.
        /// </summary>
        private string? _ownPartyId;
        /// <summary>
        /// Used only as a telemetry label. It is set by the solo class prompt or inferred from the
        /// first full snapshot, and reset clears it; an empty string is sent while it is unknown.
        /// </summary>
        private string? _selectedClass;
        /// <summary>
        /// Incremented once per flow after joining and before connecting; ResetForNewSessionAsync
        /// leaves it untouched, so it counts every game of the run.
        /// </summary>
        private int _dungeonSessionsPlayed;
        /// <summary>
        /// Stays at default until the first join; reset reports a zero duration in that case.
        /// </summary>
        private DateTime _sessionJoinedAt;
        /// <summary>
        /// Non-null only while spectating; TrackSpectateEndedIfActive uses it to report the
        /// spectate duration once.
        /// </summary>
        private DateTime? _spectateStartedAt;
        /// <summary>
        /// Completing this task ends the await in ConnectAndPlayAsync.
        /// RunContinuationsAsynchronously keeps the resumed flow from running inline inside the
        /// network handler or CancelSession that calls TrySetResult. TrySetResult lets several end
        /// paths fire without throwing after the first one.
        /// </summary>
        private TaskCompletionSource<bool> _sessionEndedTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Null while a game runs; set by the end handlers just before rendering, and nulled again
        /// by reset.
        /// </summary>
        public EndScreenModel? EndScreenModel { get; private set; }

        /// <summary>Set to <see langword="true"/> when the player explicitly chose Quit from the main menu.</summary>
        public bool QuitRequested { get; private set; }

        /// <summary>Number of dungeon sessions played in this run.</summary>
        public int DungeonSessionsPlayed => _dungeonSessionsPlayed;

        /// <summary>
        /// Only the spectate controller, telemetry service and combat-effect controller are
        /// optional; every other dependency is stored as given.
        /// </summary>
        public SessionController(
            INetworkClient networkClient,
            ISessionApiClient sessionApiClient,
            Dungeon.DungeonController dungeonController,
            Player.PlayerController playerController,
            Entities.EntityController entityController,
            MainMenuController mainMenuController,
            PartyLobbyController partyLobbyController,
            ClassSelection.ClassSelectionController classSelectionController,
            SessionBrowserController sessionBrowserController,
            GameStateMachine stateMachine,
            IGameLogger logger,
            CheatController cheatController,
            Messages.GameMessageController messageController,
            IEndScreenView endScreenView,
            PlayerProfile playerProfile,
            SpectateController? spectateController = null,
            ITelemetryService? telemetryService = null,
            CombatEffectController? combatEffectController = null)
        {
            _networkClient = networkClient;
            _sessionApiClient = sessionApiClient;
            _dungeonController = dungeonController;
            _playerController = playerController;
            _entityController = entityController;
            _mainMenuController = mainMenuController;
            _partyLobbyController = partyLobbyController;
            _classSelectionController = classSelectionController;
            _sessionBrowserController = sessionBrowserController;
            _stateMachine = stateMachine;
            _logger = logger;
            _cheatController = cheatController;
            _messageController = messageController;
            _endScreenView = endScreenView;
            _playerProfile = playerProfile;
            _spectateController = spectateController;
            // Substituting a no-op service lets every later Track and SetSessionContext call skip
            // null checks.
            _telemetry = telemetryService ?? new NullTelemetryService();
            _combatEffectController = combatEffectController;

            // Subscribed once here rather than in ConnectAndPlayAsync, so ResetForNewSessionAsync
            // does not remove it and it stays attached across games.
            if (_spectateController != null)
                _spectateController.OnAllPartyDead += HandleAllPartyDead;
        }

        /// <summary>
        /// Lets tests set the own party id, which only the solo flow normally assigns, so the
        /// victory check in HandleSessionEndedEvent can run without a join.
        /// </summary>
        internal void SetOwnPartyIdForTest(string partyId) => _ownPartyId = partyId;

        /// <summary>Infers class from the bar type returned in the full snapshot.</summary>
        private static string? ClassFromBarType(string barType) => barType switch
        {
            Constants.ClassBarTypes.Stamina => "warrior",
            Constants.ClassBarTypes.Energy => "rogue",
            Constants.ClassBarTypes.Mana => "wizard",
            _ => null,
        };

        /// <summary>
        /// Signals the current session as ended and cancels whichever pre-game prompt is currently pending.
        /// </summary>
        public void CancelSession()
        {
            // Completing the end task lets a running ConnectAndPlayAsync return, and the Cancel
            // calls cover whichever prompt is awaited instead. RunSessionAsync replaces the task
            // at its start, so calling this between runs does not end the next game.
            _sessionEndedTcs.TrySetResult(true);
            _mainMenuController.Cancel();
            _classSelectionController.Cancel();
            _sessionBrowserController.Cancel();
            _partyLobbyController.Cancel();
        }

        /// <summary>
        /// Runs the client session: menu → mode selection → optional lobby → game.
        /// Returns once the game has ended; changing the name loops back to the menu.
        /// Throws <see cref="OperationCanceledException"/> if the player quits from the main menu,
        /// cancels from class selection, cancels from the session browser, or cancels from the party lobby.
        /// </summary>
        public async Task RunSessionAsync(string serverBaseUrl)
        {
            // A fresh task is needed because the previous game completed the old one, and awaiting
            // it again would return at once.
            _sessionEndedTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Cleared so a Quit from an earlier run does not carry into this one.
            QuitRequested = false;
            while (true)
            {
                // Re-entered on every pass so that ChangeName returns to the menu state.
                _stateMachine.TransitionTo(GameState.MainMenu);
                var menuOption = await _mainMenuController.PromptAsync();
                _logger.Basic($"Main menu option selected: {menuOption}.", nameof(RunSessionAsync));
                _telemetry.Track("client_menu_option", new Dictionary<string, object> { ["option"] = menuOption.ToString() });

                // Any option not listed falls out of the switch and the loop shows the menu again.
                switch (menuOption)
                {
                    case MenuOption.Quit:
                        // Set before throwing so a caller catching OperationCanceledException can
                        // tell a menu quit from a cancelled later prompt, which leaves it false.
                        QuitRequested = true;
                        throw new OperationCanceledException("Player chose Quit from main menu.");

                    case MenuOption.SoloPlay:
                        // Each flow returns only after its game ends, or throws if a prompt is
                        // cancelled; returning here ends the run without showing the menu again.
                        await RunSoloPlayFlowAsync(serverBaseUrl);
                        return;

                    case MenuOption.CreateParty:
                        await RunCreatePartyFlowAsync(serverBaseUrl);
                        return;

                    case MenuOption.JoinParty:
                        await RunJoinPartyFlowAsync(serverBaseUrl);
                        return;

                    case MenuOption.ChangeName:
                        // Synchronous; the continue re-shows the menu, now with the new name.
                        _mainMenuController.PromptChangeName();
                        continue;
                }
            }
        }

        /// <summary>
        /// Resets all client-side state for a new game.
        /// Disconnects from SignalR, clears all entities/messages/effects, then
        /// returns the state machine to the main menu.
        /// </summary>
        public async Task ResetForNewSessionAsync()
        {
            // Telemetry: session left — track BEFORE ClearAll resets state
            double sessionDurationSec = _sessionJoinedAt != default
                ? (DateTime.UtcNow - _sessionJoinedAt).TotalSeconds
                : 0;
            // Example: a join 185.27 seconds ago is sent as 185.3 after Math.Round. This event is
            // sent before SetSessionContext(null) and before the depth is cleared, so it still has
            // both.
            _telemetry.Track("client_session_left", new Dictionary<string, object>
            {
                ["session_duration_seconds"] = Math.Round(sessionDurationSec, 1),
                ["max_depth_reached"] = _playerController.CurrentDepth,
            });
            _telemetry.SetSessionContext(null);
            _selectedClass = null;
            _spectateStartedAt = null;

            // Removes exactly the handlers that ConnectAndPlayAsync adds, before disconnecting, so
            // no later broadcast reaches the controllers cleared below.
            _networkClient.OnFullSnapshot        -= HandleFullSnapshot;
            _networkClient.OnTickDelta           -= HandleTickDelta;
            _networkClient.OnDeathEvent          -= HandleDeathEvent;
            _networkClient.OnLevelUpEvent        -= HandleLevelUpEvent;
            _networkClient.OnPermadeathEvent     -= HandlePermadeathEvent;
            _networkClient.OnSessionEndedEvent   -= HandleSessionEndedEvent;
            _networkClient.OnSessionClosingEvent -= HandleSessionClosingEvent;
            _networkClient.OnArtifactDroppedEvent-= HandleArtifactDroppedEvent;
            _networkClient.OnSpectateTargetDiedEvent -= HandleSpectateTargetDiedEvent;
            _networkClient.OnCheatList           -= HandleCheatList;
            _networkClient.OnCheatResult         -= HandleCheatResult;
            _networkClient.OnGameMessages        -= _messageController.HandleMessages;

            // Awaited before any state is cleared.
            await _networkClient.DisconnectAsync();

            // Cleared so the next flow starts without the previous game's party id or end screen.
            _ownPartyId = null;
            EndScreenModel = null;

            // Every presentation controller is emptied; the optional ones are skipped when absent.
            _entityController.ClearAll();
            _messageController.Clear();
            _combatEffectController?.Clear();
            _dungeonController.ClearExploredCache();
            _endScreenView.Clear();
            _spectateController?.ClearView();
            // A panel left open by the last game would keep the next game's map from drawing.
            if (_cheatController.IsPanelOpen) _cheatController.TogglePanel();
            // Clears the party code shown by the player controller; the solo flow also sets it to
            // null on its own.
            _playerController.SetPartyCode(null);
            // Final step, leaving the client on the main menu even before RunSessionAsync
            // transitions there again.
            _stateMachine.TransitionTo(GameState.MainMenu);
        }

        // ─── Flow implementations ──────────────────────────────────────────────

        private async Task RunSoloPlayFlowAsync(string serverBaseUrl)
        {
            // Solo order is class prompt, then session browser, then the API join; cancelling
            // either prompt throws OperationCanceledException.
            _stateMachine.TransitionTo(GameState.ClassSelection);
            var chosenClass = await _classSelectionController.PromptAsync(_playerProfile.DisplayName);
            _logger.Basic($"Class selected: {chosenClass}.", nameof(RunSoloPlayFlowAsync));
            _telemetry.Track("client_class_selected", new Dictionary<string, object> { ["class"] = chosenClass });
            _selectedClass = chosenClass;

            _stateMachine.TransitionTo(GameState.SessionBrowser);
            var sessionId = await _sessionBrowserController.PromptAsync(_playerProfile.DisplayName);
            _logger.Basic($"Session selected: {sessionId}.", nameof(RunSoloPlayFlowAsync));

            var playerId = _playerProfile.PlayerId;
            // A single selection for the own player, sent with mode "Solo".
            var classSelections = new[] { new Network.Messages.ClassSelection(playerId, chosenClass, _playerProfile.DisplayName) };
            var joinResponse = await _sessionApiClient.JoinSessionAsync(sessionId, "Solo", classSelections);
            _logger.Basic($"Joined session {sessionId} as player {playerId}.", nameof(RunSoloPlayFlowAsync));
            // The session context is set before the joined event, so that event already carries
            // the session id.
            _telemetry.SetSessionContext(sessionId);
            _telemetry.Track("client_session_joined", new Dictionary<string, object>
            {
                ["mode"] = "solo",
                ["class"] = _selectedClass ?? "",
            });
            // Join time and counter are updated only after JoinSessionAsync returns; if it throws,
            // neither changes.
            _sessionJoinedAt = DateTime.UtcNow;
            _dungeonSessionsPlayed++;
            // The only flow that stores the own party id, which HandleSessionEndedEvent then uses
            // directly.
            _ownPartyId = joinResponse.PartyId;

            _entityController.SetOwnPartyId(joinResponse.PartyId);
            _playerController.SetPartyCode(null);
            // Takes the first token; an empty token list yields an empty string, which is still
            // passed to ConnectAsync.
            var token = joinResponse.PlayerTokens.Count > 0 ? joinResponse.PlayerTokens[0].Token : string.Empty;

            await ConnectAndPlayAsync(serverBaseUrl, token);
        }

        /// <summary>
        /// Leader flow: creates the lobby, waits in the lobby prompt until it yields a session id
        /// and token, then connects. No class prompt runs here, so the class label stays empty
        /// until HandleFullSnapshot infers it.
        /// </summary>
        private async Task RunCreatePartyFlowAsync(string serverBaseUrl)
        {
            var playerId = _playerProfile.PlayerId;
            var displayName = _playerProfile.DisplayName;
            await _partyLobbyController.CreateLobbyAsync(playerId, displayName);
            // The code is read after creation completes; the null-forgiving operator only silences
            // the compiler.
            var partyCode = _partyLobbyController.GetCurrentCode()!;
            _logger.Basic($"Created party lobby {partyCode}. Leader: {playerId}.", nameof(RunCreatePartyFlowAsync));
            _telemetry.Track("client_lobby_created", new Dictionary<string, object> { ["party_code"] = partyCode ?? "" });

            _stateMachine.TransitionTo(GameState.PartyLobby);
            // Returns once the lobby starts a game; the result carries the SessionId and Token
            // used below.
            var leaderResult = await _partyLobbyController.PromptAsync(_playerProfile.DisplayName);

            // Shows the lobby code through the player controller during the game.
            _playerController.SetPartyCode(partyCode);
            // Party flows leave _ownPartyId null and pass an empty party id to the entity
            // controller; the end screen reads the own party id from the session's stats.
            _ownPartyId = null; // leader's own party ID is not stored by the lobby controller
            _entityController.SetOwnPartyId(string.Empty);

            _telemetry.SetSessionContext(leaderResult.SessionId);
            _telemetry.Track("client_session_joined", new Dictionary<string, object>
            {
                ["mode"] = "party_leader",
                ["class"] = _selectedClass ?? "",
            });
            _sessionJoinedAt = DateTime.UtcNow;
            _dungeonSessionsPlayed++;

            await ConnectAndPlayAsync(serverBaseUrl, leaderResult.Token);
        }

        /// <summary>
        /// Member flow: the player picks a join method; random joining is handed to its own method,
        /// while joining by code loops here.
        /// </summary>
        private async Task RunJoinPartyFlowAsync(string serverBaseUrl)
        {
            var playerId = _playerProfile.PlayerId;
            var displayName = _playerProfile.DisplayName;

            _stateMachine.TransitionTo(GameState.JoinMethodSelection);
            var method = await _partyLobbyController.PromptForJoinMethodAsync(_playerProfile.DisplayName);

            if (method == JoinMethod.RandomParty)
            {
                await RunJoinRandomPartyFlowAsync(serverBaseUrl, playerId, displayName);
                return;
            }

            // Join by code: re-prompt if the lobby was not found
            _stateMachine.TransitionTo(GameState.PartyLobby);
            // Holds the code that finally succeeded, for the log, telemetry and party code below.
            var joinedCode = string.Empty;
            var success = false;
            while (!success)
            {
                // A null code means the player backed out and ends the run by throwing; a false
                // join result re-prompts, with no limit on attempts.
                var code = await _partyLobbyController.PromptForCodeAsync();
                if (code == null)
                    throw new OperationCanceledException("Player cancelled join-party code entry.");

                success = await _partyLobbyController.JoinLobbyByCodeAsync(code, playerId, displayName);
                if (success)
                {
                    joinedCode = code;
                }
                else
                {
                    _logger.Basic($"Lobby '{code}' not found — prompting again.", nameof(RunJoinPartyFlowAsync));
                }
            }

            _logger.Basic($"Joined party lobby {joinedCode} as {playerId}.", nameof(RunJoinPartyFlowAsync));
            _telemetry.Track("client_lobby_joined", new Dictionary<string, object> { ["party_code"] = joinedCode });
            // Waits in the lobby until the game starts; the result supplies the session id and
            // token.
            var memberResult = await _partyLobbyController.PromptAsync(_playerProfile.DisplayName);

            _playerController.SetPartyCode(joinedCode);
            _ownPartyId = null; // joining member's party ID is not stored by the lobby controller
            _entityController.SetOwnPartyId(string.Empty);

            _telemetry.SetSessionContext(memberResult.SessionId);
            _telemetry.Track("client_session_joined", new Dictionary<string, object>
            {
                ["mode"] = "party_member",
                ["class"] = _selectedClass ?? "",
            });
            _sessionJoinedAt = DateTime.UtcNow;
            _dungeonSessionsPlayed++;

            await ConnectAndPlayAsync(serverBaseUrl, memberResult.Token);
        }

        /// <summary>
        /// Calls JoinRandomLobbyAsync until it succeeds. After each failure the method prompt is
        /// shown again: JoinByCode hands off to the code flow, and any other choice retries the
        /// random join. The loop has no attempt limit.
        /// </summary>
        private async Task RunJoinRandomPartyFlowAsync(string serverBaseUrl, string playerId, string displayName)
        {
            bool joined;
            do
            {
                joined = await _partyLobbyController.JoinRandomLobbyAsync(playerId, displayName);
                if (!joined)
                {
                    _logger.Basic("No open lobbies available — prompting again.", nameof(RunJoinRandomPartyFlowAsync));
                    // Returns to JoinMethodSelection before re-prompting so the state matches the
                    // prompt shown.
                    _stateMachine.TransitionTo(GameState.JoinMethodSelection);
                    var retryMethod = await _partyLobbyController.PromptForJoinMethodAsync(_playerProfile.DisplayName);
                    if (retryMethod == JoinMethod.JoinByCode)
                    {
                        // Fall through to code entry
                        await RunJoinPartyByCodeFlowAsync(serverBaseUrl, playerId, displayName);
                        // Return at once so this method's lobby and connect steps don't run after
                        // the code flow's game has ended.
                        return;
                    }
                }
            }
            while (!joined);

            _logger.Basic($"Joined random lobby as {playerId}.", nameof(RunJoinRandomPartyFlowAsync));
            // A random join returns no code, so it is read from the lobby controller; if none is
            // set, an empty string is sent.
            _telemetry.Track("client_lobby_joined", new Dictionary<string, object> { ["party_code"] = _partyLobbyController.GetCurrentCode() ?? "" });
            _stateMachine.TransitionTo(GameState.PartyLobby);
            var randomResult = await _partyLobbyController.PromptAsync(_playerProfile.DisplayName);

            // Also read from the lobby controller, so this may be null when no code is set.
            _playerController.SetPartyCode(_partyLobbyController.GetCurrentCode());
            _ownPartyId = null;
            _entityController.SetOwnPartyId(string.Empty);

            _telemetry.SetSessionContext(randomResult.SessionId);
            _telemetry.Track("client_session_joined", new Dictionary<string, object>
            {
                ["mode"] = "random_party",
                ["class"] = _selectedClass ?? "",
            });
            _sessionJoinedAt = DateTime.UtcNow;
            _dungeonSessionsPlayed++;

            await ConnectAndPlayAsync(serverBaseUrl, randomResult.Token);
        }

        /// <summary>
        /// Reached only as the fallback from a failed random join; repeats the code-entry loop of
        /// RunJoinPartyFlowAsync and reports mode "party_member".
        /// </summary>
        private async Task RunJoinPartyByCodeFlowAsync(string serverBaseUrl, string playerId, string displayName)
        {
            _stateMachine.TransitionTo(GameState.PartyLobby);
            var joinedCode = string.Empty;
            var success = false;
            while (!success)
            {
                var code = await _partyLobbyController.PromptForCodeAsync();
                if (code == null)
                    throw new OperationCanceledException("Player cancelled join-party code entry.");

                success = await _partyLobbyController.JoinLobbyByCodeAsync(code, playerId, displayName);
                if (success)
                {
                    joinedCode = code;
                }
                else
                {
                    _logger.Basic($"Lobby '{code}' not found — prompting again.", nameof(RunJoinPartyByCodeFlowAsync));
                }
            }

            _logger.Basic($"Joined party lobby {joinedCode} as {playerId}.", nameof(RunJoinPartyByCodeFlowAsync));
            _telemetry.Track("client_lobby_joined", new Dictionary<string, object> { ["party_code"] = joinedCode });
            var fallbackResult = await _partyLobbyController.PromptAsync(_playerProfile.DisplayName);

            _playerController.SetPartyCode(joinedCode);
            _ownPartyId = null;
            _entityController.SetOwnPartyId(string.Empty);

            _telemetry.SetSessionContext(fallbackResult.SessionId);
            _telemetry.Track("client_session_joined", new Dictionary<string, object>
            {
                ["mode"] = "party_member",
                ["class"] = _selectedClass ?? "",
            });
            _sessionJoinedAt = DateTime.UtcNow;
            _dungeonSessionsPlayed++;

            await ConnectAndPlayAsync(serverBaseUrl, fallbackResult.Token);
        }

        /// <summary>
        /// Wires network events, connects to SignalR, transitions to Playing state,
        /// and awaits until <see cref="HandleSessionEndedEvent"/> or
        /// <see cref="HandlePermadeathEvent"/> signals the session is over.
        /// </summary>
        private async Task ConnectAndPlayAsync(string serverBaseUrl, string token)
        {
            // Each subscription here has a matching removal in ResetForNewSessionAsync; running
            // this twice without a reset in between would attach each handler twice.
            _networkClient.OnFullSnapshot += HandleFullSnapshot;
            _networkClient.OnTickDelta    += HandleTickDelta;
            _networkClient.OnDeathEvent   += HandleDeathEvent;
            _networkClient.OnLevelUpEvent += HandleLevelUpEvent;
            _networkClient.OnPermadeathEvent += HandlePermadeathEvent;
            _networkClient.OnSessionEndedEvent += HandleSessionEndedEvent;
            _networkClient.OnSessionClosingEvent += HandleSessionClosingEvent;
            _networkClient.OnArtifactDroppedEvent += HandleArtifactDroppedEvent;
            _networkClient.OnSpectateTargetDiedEvent += HandleSpectateTargetDiedEvent;
            _networkClient.OnCheatList            += HandleCheatList;
            _networkClient.OnCheatResult          += HandleCheatResult;
            _networkClient.OnGameMessages         += _messageController.HandleMessages;

            _logger.Basic("Connecting to SignalR hub.", nameof(ConnectAndPlayAsync));
            // Handlers are attached before ConnectAsync, so any event raised as the connection
            // starts already has a subscriber.
            await _networkClient.ConnectAsync(serverBaseUrl + "/hubs/game", token);
            _logger.Basic("SignalR connected.", nameof(ConnectAndPlayAsync));

            // Playing is entered only after the connection succeeds; if ConnectAsync throws, the
            // exception leaves the flow before this line.
            _stateMachine.TransitionTo(GameState.Playing);
            // Returns when any end path completes the task: session end, permadeath with no living
            // teammates, the whole party dead while spectating, or CancelSession.
            await _sessionEndedTcs.Task;
        }

        // ─── Event handlers ───────────────────────────────────────────────────

        private void HandleFullSnapshot(FullSnapshot snapshot)
        {
            // A full snapshot indicates a new floor was generated (initial join or stairs descent)
            _entityController.ClearAll();
            // Everything from the previous floor is cleared before the new one is applied, so no
            // entity, message or effect carries over.
            _messageController.Clear();
            _combatEffectController?.Clear();

            // Applies the map first, then the own player's state, then records the own entity id
            // for later death checks.
            _dungeonController.ApplyFullSnapshot(snapshot.Width, snapshot.Height, snapshot.Tiles, snapshot.Depth);
            _playerController.ApplyFullSnapshot(snapshot.PlayerState);
            _entityController.SetOwnPlayerId(snapshot.PlayerState.EntityId);

            // Infer class from bar type if not already set (covers party paths where
            // no class was selected in this client).
            if (_selectedClass == null)
                _selectedClass = ClassFromBarType(snapshot.PlayerState.ClassBarType);

            // Logs the floor size, such as 40x30, and sends depth, size, class label and level to
            // telemetry.
            _logger.Basic($"Full snapshot received: {snapshot.Width}x{snapshot.Height} floor.", nameof(HandleFullSnapshot));
            _telemetry.Track("client_floor_entered", new Dictionary<string, object>
            {
                ["depth"] = snapshot.Depth,
                ["width"] = snapshot.Width,
                ["height"] = snapshot.Height,
                ["class"] = _selectedClass ?? "",
                ["level"] = snapshot.PlayerState.Level,
            });
        }

        /// <summary>
        /// Applies one server tick to every view controller.
        /// </summary>
        private void HandleTickDelta(TickDelta delta)
        {
            // Read once so that both state checks in this method see the same value.
            var state = _stateMachine.CurrentState;
            // Deltas arriving after the end screen is shown are dropped so the end screen stays in
            // place.
            if (state == GameState.EndScreen)
                return;

            // Order is tiles, then own player, then other entities, then combat events, which are
            // applied and drawn last.
            _dungeonController.ApplyTileDeltas(delta.TileDeltas);
            _playerController.ApplyOwnPlayerDelta(delta.OwnPlayerDelta, delta.TickNumber);
            _entityController.ApplyEntityDeltas(delta.EntityDeltas);
            _combatEffectController?.ApplyCombatEvents(delta.CombatEvents);
            _combatEffectController?.Render();

            // The spectate banner is refreshed each tick only while spectating.
            if (state == GameState.Spectating)
                _spectateController?.RefreshBanner();
        }

        /// <summary>
        /// Only logs and sends telemetry; it changes no game state.
        /// </summary>
        internal void HandleDeathEvent(DeathEventPayload p)
        {
            _logger.Basic($"Entity died: {p.EntityId}", nameof(HandleDeathEvent));
            // An empty OwnEntityId, as before the first snapshot, makes isOwnDeath false, so an
            // empty entity id in the payload is never counted as the player's own.
            var isOwnDeath = !string.IsNullOrEmpty(_entityController.OwnEntityId) && p.EntityId == _entityController.OwnEntityId;
            _telemetry.Track("client_death_observed", new Dictionary<string, object>
            {
                ["entity_id"] = p.EntityId,
                ["is_own_death"] = isOwnDeath,
                ["floor_depth"] = _playerController.CurrentDepth,
            });
        }

        internal void HandleLevelUpEvent(LevelUpEventPayload p)
        {
            // Only logs the event.
            _logger.Basic($"Level up! Entity: {p.EntityId}, new level: {p.NewLevel}", nameof(HandleLevelUpEvent));
        }

        internal void HandleSessionClosingEvent(SessionClosingEventPayload p)
        {
            // Only adds a system message to the message log.
            _messageController.AddSystemMessage("The dungeon entrance is sealing! No new parties can join.");
        }

        internal void HandleArtifactDroppedEvent(ArtifactDroppedEventPayload p)
        {
            // Only adds a system message to the message log.
            _messageController.AddSystemMessage("The Artifact of Ascension has been dropped!");
        }

        /// <summary>
        /// Builds and shows the end screen when the server ends the game.
        /// </summary>
        internal void HandleSessionEndedEvent(SessionEndedEventPayload p)
        {
            // Converts every player's stats; the list is later narrowed to the own party.
            var partyStats = ConvertStats(p.PlayerStats);
            // Party flows leave _ownPartyId null, so the own party id is read from the own player's
            // stats. Victory needs a non-null winner id equal to it.
            var ownPartyId = _ownPartyId ?? partyStats.Find(s => s.PlayerId == _playerProfile.PlayerId)?.PartyId;
            // Example: in a party flow with profile P1 listed in party B, a winner id of B gives
            // Victory. If P1 is missing from the stats, ownPartyId stays null, victory is
            // impossible, and the end screen lists every player.
            var isVictory = p.WinnerPartyId != null && p.WinnerPartyId == ownPartyId;
            var ownPartyStats = ownPartyId != null
                ? partyStats.FindAll(s => s.PartyId == ownPartyId)
                : partyStats;

            // Checked in order: victory first, then a reason of "all_eliminated", and any other
            // case is a Defeat, including a null winner with some other reason.
            EndScreenScenario scenario;
            string message;
            if (isVictory)
            {
                scenario = EndScreenScenario.Victory;
                message  = "Your party escaped with the Artifact of Ascension!";
                _telemetry.Track("client_game_won", new Dictionary<string, object>
                {
                    ["scenario"] = "victory",
                    ["class"] = _selectedClass ?? "",
                    ["session_duration_ticks"] = p.SessionDurationTicks,
                });
            }
            else if (p.Reason == "all_eliminated")
            {
                scenario = EndScreenScenario.AllEliminated;
                message  = "All parties have been eliminated.";
                _telemetry.Track("client_game_lost", new Dictionary<string, object>
                {
                    ["scenario"] = "all_eliminated",
                    ["reason"] = p.Reason,
                    ["class"] = _selectedClass ?? "",
                    ["max_depth_reached"] = _playerController.CurrentDepth,
                });
            }
            else
            {
                scenario = EndScreenScenario.Defeat;
                message  = "Another party escaped with the Artifact.";
                _telemetry.Track("client_game_lost", new Dictionary<string, object>
                {
                    ["scenario"] = "defeat",
                    ["reason"] = p.Reason ?? "",
                    ["class"] = _selectedClass ?? "",
                    ["max_depth_reached"] = _playerController.CurrentDepth,
                });
            }

            // Must run before the state becomes EndScreen, per TrackSpectateEndedIfActive's
            // contract.
            TrackSpectateEndedIfActive();
            EndScreenModel = new EndScreenModel
            {
                Scenario          = scenario,
                Message           = message,
                SessionDurationTicks = p.SessionDurationTicks,
                PartyStats        = ownPartyStats,
            };

            // Suppress all further message deliveries so the session-end SignalR broadcast
            // does not call RemoveTopMostMessage() while the overlay is replacing the HUD.
            SuppressGameMessages();
            // Render, then state change, then task completion; completing last means the awaiting
            // flow resumes only after the end screen is in place.
            _endScreenView.RenderEndScreen(EndScreenModel);
            _stateMachine.TransitionTo(GameState.EndScreen);
            _sessionEndedTcs.TrySetResult(true);
        }

        /// <summary>
        /// Handles the own player's permanent death, either starting spectate mode or showing the
        /// end screen.
        /// </summary>
        internal void HandlePermadeathEvent(PermadeathEventPayload p)
        {
            _logger.Basic("You have died. Game Over.", nameof(HandlePermadeathEvent));
            _telemetry.Track("client_permadeath", new Dictionary<string, object>
            {
                ["reason"] = p.Reason ?? "",
                ["floor_depth"] = _playerController.CurrentDepth,
                ["class"] = _selectedClass ?? "",
                ["level"] = _playerController.CurrentLevel,
            });

            // Every optional part of the payload is null-checked; a missing one becomes null stats
            // or an empty list.
            var deathStats = p.Stats != null ? ConvertStat(p.Stats) : null;
            var alivePartyMembers = new List<AlivePartyMember>();
            if (p.AlivePartyMembers != null)
            {
                foreach (var dto in p.AlivePartyMembers)
                    alivePartyMembers.Add(new AlivePartyMember { PlayerId = dto.PlayerId, DisplayName = dto.DisplayName });
            }
            var partyStats = p.PartyStats != null
                ? ConvertStats(p.PartyStats)
                : new List<PlayerStatsEntry>();

            var deathModel = new DeathModel
            {
                Stats        = deathStats,
                Reason       = p.Reason ?? string.Empty,
                PartyStats   = partyStats,
            };

            // Spectating needs both a spectate controller and at least one living teammate;
            // otherwise the end screen is shown at once.
            if (_spectateController != null && alivePartyMembers.Count > 0)
            {
                // The explored cache is cleared before the view switches to a teammate.
                _dungeonController.ClearExploredCache();
                // An open cheat panel would keep the teammate's map from drawing.
                if (_cheatController.IsPanelOpen) _cheatController.TogglePanel();
                // The session task is not completed here, so ConnectAndPlayAsync keeps waiting
                // while the player spectates.
                _stateMachine.TransitionTo(GameState.Spectating);
                _spectateController.BeginSpectate(deathModel, alivePartyMembers);
                // The start time is stamped after BeginSpectate and read by
                // TrackSpectateEndedIfActive.
                _spectateStartedAt = DateTime.UtcNow;
                _telemetry.Track("client_spectate_started", new Dictionary<string, object>
                {
                    ["alive_count"] = alivePartyMembers.Count,
                    ["class"] = _selectedClass ?? "",
                    ["floor_depth"] = _playerController.CurrentDepth,
                });
                // the end screen is triggered later when the entire party dies.
                return;
            }

            // No alive companions — enter the end screen immediately
            SuppressGameMessages();
            // With nobody left to watch, this builds the PartyWiped screen from the death data
            // alone.
            EndScreenModel = BuildEndScreenFromDeath(deathModel);
            _endScreenView.RenderEndScreen(EndScreenModel);
            _stateMachine.TransitionTo(GameState.EndScreen);
            _sessionEndedTcs.TrySetResult(true);
        }

        /// <summary>
        /// Forwards a teammate's death to the spectate view.
        /// </summary>
        internal void HandleSpectateTargetDiedEvent(SpectateTargetDiedEventPayload p)
        {
            // Ignored without a spectate controller or after the end screen is shown.
            if (_spectateController == null) return;
            if (_stateMachine.CurrentState == GameState.EndScreen) return;

            var stats = p.DiedPlayerStats != null ? ConvertStat(p.DiedPlayerStats) : null;
            if (stats != null)
                _spectateController.AddDiedPlayerStats(stats);
            // A null next target is passed as an empty string; RemainingCount is passed unchanged.
            _spectateController.OnTargetDied(p.NextTargetPlayerId ?? string.Empty, p.RemainingCount);
        }

        /// <summary>
        /// Raised by the spectate controller when the last teammate dies.
        /// </summary>
        private void HandleAllPartyDead()
        {
            // Stops a second end screen if HandleSessionEndedEvent has already shown one.
            if (_stateMachine.CurrentState == GameState.EndScreen) return;

            TrackSpectateEndedIfActive();
            SuppressGameMessages();
            // The fallback covers GetDeathStats returning null.
            var deathModel = _spectateController?.GetDeathStats() ?? new DeathModel();
            EndScreenModel = BuildEndScreenFromDeath(deathModel);
            _endScreenView.RenderEndScreen(EndScreenModel);
            _stateMachine.TransitionTo(GameState.EndScreen);
            _sessionEndedTcs.TrySetResult(true);
        }

        /// <summary>
        /// Constructs <see cref="EndScreenModel"/> from <see cref="DeathModel"/> data.
        /// Used for the end screen transitions that follow a death.
        /// </summary>
        private static EndScreenModel BuildEndScreenFromDeath(DeathModel deathModel)
        {
            // Show the full party roster; fall back to the own-player death stats
            // when no party stats are available.
            var mergedStats = new List<PlayerStatsEntry>(deathModel.PartyStats);
            // Example: three party entries are shown as they are; zero party entries plus own
            // stats gives a single entry; if both are missing, the list stays empty.
            if (deathModel.Stats != null && mergedStats.Count == 0)
                mergedStats.Add(deathModel.Stats);

            // A death-based end screen has no session duration, so the field is left null.
            return new EndScreenModel
            {
                Scenario             = EndScreenScenario.PartyWiped,
                Message              = "Your party has been eliminated.",
                SessionDurationTicks = null,
                PartyStats           = mergedStats,
            };
        }

        /// <summary>
        /// Fires the <c>client_spectate_ended</c> event if spectating was active.
        /// Must be called before <c>_stateMachine.TransitionTo(EndScreen)</c>.
        /// </summary>
        private void TrackSpectateEndedIfActive()
        {
            // Does nothing when not spectating; clearing the timestamp afterward makes the event
            // fire at most once per spectate.
            if (_spectateStartedAt == null) return;
            var duration = (DateTime.UtcNow - _spectateStartedAt.Value).TotalSeconds;
            _telemetry.Track("client_spectate_ended", new Dictionary<string, object>
            {
                ["spectate_duration_seconds"] = Math.Round(duration, 1),
            });
            _spectateStartedAt = null;
        }

        /// <summary>
        /// Unsubscribes <see cref="Messages.GameMessageController.HandleMessages"/> from
        /// <see cref="INetworkClient.OnGameMessages"/> so that incoming server broadcasts cannot
        /// call <see cref="Messages.IMessagesView.RemoveTopMostMessage"/> while the end-screen
        /// overlay is replacing the HUD.
        /// </summary>
        private void SuppressGameMessages()
        {
            // ResetForNewSessionAsync removes the same handler again during cleanup.
            _networkClient.OnGameMessages -= _messageController.HandleMessages;
        }

        private void HandleCheatList(List<CheatDefinition> cheats)
        {
            // Passes the server's cheat list to the cheat controller.
            _cheatController.SetAvailableCheats(cheats);
        }

        private void HandleCheatResult(CheatResult result)
        {
            // Passes each cheat result to the cheat controller.
            _cheatController.ApplyResult(result);
        }

        /// <summary>
        /// Copies a network stats record field by field into the end-screen entry type.
        /// </summary>
        private static PlayerStatsEntry ConvertStat(PlayerStatsDto dto) => new PlayerStatsEntry
        {
            PlayerId = dto.PlayerId,
            PartyId = dto.PartyId,
            DisplayName = dto.DisplayName,
            PlayerClass = dto.PlayerClass,
            MonstersKilled = dto.MonstersKilled,
            PlayersKilled = dto.PlayersKilled,
            TotalDamageDealt = dto.TotalDamageDealt,
            TotalDamageTaken = dto.TotalDamageTaken,
            MaxDepthReached = dto.MaxDepthReached,
            FinalLevel = dto.FinalLevel,
            HeldArtifact = dto.HeldArtifact,
            StepsTaken = dto.StepsTaken,
            ItemsLooted = dto.ItemsLooted,
            PotionsUsed = dto.PotionsUsed,
            TilesExplored = dto.TilesExplored,
            IsAlive = dto.IsAlive,
            SurvivalTicks = dto.SurvivalTicks,
        };

        /// <summary>
        /// Keeps the input order and presizes the list to the array length.
        /// </summary>
        private static List<PlayerStatsEntry> ConvertStats(PlayerStatsDto[] dtos)
        {
            var result = new List<PlayerStatsEntry>(dtos.Length);
            foreach (var dto in dtos)
                result.Add(ConvertStat(dto));
            return result;
        }
    }
}
