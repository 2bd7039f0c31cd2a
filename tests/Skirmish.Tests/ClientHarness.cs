/*
 * Builds one whole client in-process for end-to-end tests. The constructor wires the real
 * controllers to a shared FakeViews and TestInputSource, starts the input dispatcher and launches
 * RunAsync, which keeps calling RunSessionAsync until the harness quits. Tests drive it through
 * Press, ChooseAsync, PlaySoloAsync and CheatAsync, and each step uses Until to wait for the state
 * or view it expects. The _quit source is shared by the dispatcher's quit handler, the loop and
 * DisposeAsync, so any of them can end the loop. Refusal and Failure record how a session attempt
 * ended.
 */
using Skirmish.Client.Cheats;
using Skirmish.Client.ClassSelection;
using Skirmish.Client.CombatEffects;
using Skirmish.Client.Dungeon;
using Skirmish.Client.Entities;
using Skirmish.Client.Input;
using Skirmish.Client.MainMenu;
using Skirmish.Client.Messages;
using Skirmish.Client.Network;
using Skirmish.Client.PartyLobby;
using Skirmish.Client.Player;
using Skirmish.Client.Session;
using Skirmish.Client.SessionBrowser;
using Skirmish.Client.Shared;
using Skirmish.Client.Shared.Logging;
using Skirmish.Client.Spectate;
using Skirmish.Client.Terminal.Network;

namespace Skirmish.Tests;

/// <summary>
/// One client joined as GameBootstrapper joins it — the real controllers, HTTP clients and SignalR
/// client — with recording views and a test input source, running the bootstrapper's play-again
/// loop in the background.
/// </summary>
internal sealed class ClientHarness : IAsyncDisposable
{
    /// <summary>
    /// Continuations run asynchronously, so completing this from the dispatcher's quit handler does
    /// not run the waiting loop inline on that handler's thread.
    /// </summary>
    private readonly TaskCompletionSource _quit = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public ClientHarness(string serverUrl, string name, RecordingTelemetry? telemetry = null, INetworkClient? network = null)
    {
        Url = serverUrl;
        Telemetry = telemetry ?? new RecordingTelemetry();
        Profile = new PlayerProfile(name);
        var logger = new GameLogger(new LoggingConfig());
        // Logged takes the same lock, so a test reading the list never overlaps an append.
        logger.OnEntry += entry => { lock (Logs) Logs.Add(entry.Message); };
        var http = new HttpClient { BaseAddress = new Uri(serverUrl) };
        var sessionApi = new HttpSessionApiClient(http);
        // A test may pass its own network client; otherwise the real SignalR client is used.
        network ??= new SignalRNetworkClient();

        var mainMenu = new MainMenuController(new MainMenuModel(Profile.DisplayName), Views, Profile, BaseDirectory);
        var partyLobby = new PartyLobbyController(new PartyLobbyModel(), Views, new HttpPartyLobbyApiClient(http));
        var classSelection = new ClassSelectionController(new ClassSelectionModel(), Views);
        var sessionBrowser = new SessionBrowserController(new SessionBrowserModel(), Views, sessionApi);
        var cheats = new CheatController(new CheatModel(), Views, network, logger);
        var spectate = new SpectateController(new SpectateModel(), Views, network);
        // The dungeon controller reads Views.IsVisible, which RenderCheatPanel sets and
        // HideCheatPanel clears.
        var dungeon = new DungeonController(new DungeonModel(), Views, Views, () => Views.IsVisible);
        Player = new PlayerController(new PlayerModel(), Views, dungeon);
        Dispatcher = new InputDispatcher(Input, network, State, mainMenu, partyLobby, classSelection, sessionBrowser, cheats, spectate);
        Player.OnTickUpdated += Dispatcher.UpdateLastTick;
        Session = new SessionController(network, sessionApi, dungeon, Player, new EntityController(new EntityModel(), Views),
            mainMenu, partyLobby, classSelection, sessionBrowser, State, logger, cheats,
            new GameMessageController(new GameMessageModel(), Views), Views, Profile, spectate, Telemetry,
            new CombatEffectController(new CombatEffectModel(), Views));
        // _quit is completed before the session is cancelled, so when the cancelled session
        // throws, RunAsync already sees Quit as true and breaks instead of resetting.
        Dispatcher.OnQuit += () =>
        {
            _quit.TrySetResult();
            Session.CancelSession();
        };
        Dispatcher.Start();
        Running = Task.Run(RunAsync);
    }

    public string Url { get; }
    public FakeViews Views { get; } = new();
    public TestInputSource Input { get; } = new();
    public GameStateMachine State { get; } = new();
    public PlayerProfile Profile { get; }
    /// <summary>
    /// Each harness gets its own temp directory, which is handed to the main menu controller.
    /// </summary>
    public string BaseDirectory { get; } = Directory.CreateTempSubdirectory("skirmish-").FullName;
    /// <summary>The messages logged, the newest of which the log row shows.</summary>
    public List<string> Logs { get; } = new();
    public RecordingTelemetry Telemetry { get; }
    public InputDispatcher Dispatcher { get; }
    public SessionController Session { get; }
    public PlayerController Player { get; }
    public Task Running { get; }
    public bool Quit => _quit.Task.IsCompleted;
    /// <summary>The server's refusal text, as the bootstrapper prints it.</summary>
    public string? Refusal { get; private set; }
    /// <summary>What the bootstrapper reports as "Failed to connect".</summary>
    public Exception? Failure { get; private set; }

    public void Press(InputEventType type, Direction? direction = null) => Input.Press(type, direction);

    /// <summary>Waits for the condition, then a moment for the prompt behind it to open.</summary>
    public static async Task Until(Func<bool> condition, string what, int timeoutMs = 10000)
    {
        // Polls every 20 ms. With the default 10000 ms, the condition is checked about 500 times
        // before the TimeoutException names what was awaited.
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException($"Timed out waiting for {what}.");
            await Task.Delay(20);
        }
        // The extra 50 ms is spent even when the condition already holds at the first check.
        await Task.Delay(50);
    }

    public bool Logged(string text) { lock (Logs) return Logs.Exists(l => l.Contains(text)); }

    public async Task ChooseAsync(MenuOption option)
    {
        // MenuRenders > 0 is required because MenuIndex stays -1 until the first render. The loop
        // below compares it to the option's numeric value, so the enum order must match the menu
        // rows.
        await Until(() => State.CurrentState == GameState.MainMenu && Views.MenuRenders > 0, "the main menu");
        while (Views.MenuIndex != (int)option) Press(InputEventType.Move, Direction.South);
        Press(InputEventType.Confirm);
    }

    /// <summary>Solo play: the class by its number key, then the session at that index.</summary>
    public async Task PlaySoloAsync(int classKey = 1, int sessionIndex = 0)
    {
        await ChooseAsync(MenuOption.SoloPlay);
        await Until(() => State.CurrentState == GameState.ClassSelection, "class selection");
        // Class keys map onto consecutive CheatSelect values: classKey 3 presses CheatSelect1 + 2.
        Press(InputEventType.CheatSelect1 + classKey - 1);
        await Until(() => State.CurrentState == GameState.SessionBrowser && Views.Sessions is not null, "the session browser");
        // With sessionIndex 2, this presses South twice and then Confirm on the third listed
        // session.
        for (var i = 0; i < sessionIndex; i++) Press(InputEventType.Move, Direction.South);
        Press(InputEventType.Confirm);
        await Until(() => State.CurrentState == GameState.Playing && Views.Hud is not null, "the dungeon");
    }

    /// <summary>Opens the cheat panel, runs the numbered cheat and closes the panel again.</summary>
    public async Task CheatAsync(int number, Func<bool> done, string what)
    {
        Press(InputEventType.ToggleCheatPanel);
        Press(InputEventType.CheatSelect1 + number - 1);
        await Until(done, what);
        // The panel is toggled only if it still shows, so this press cannot reopen a panel that is
        // already hidden.
        if (Views.IsVisible) Press(InputEventType.ToggleCheatPanel);
    }

    /// <summary>The bootstrapper's play-again loop, without the console.</summary>
    private async Task RunAsync()
    {
        while (!Quit)
        {
            // Each round gets a fresh source, so a return from an earlier session cannot complete
            // this round's wait.
            var returnTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // Returning to the lobby both completes the wait below and cancels the running
            // session. If that cancellation surfaces as OperationCanceledException, the first
            // catch resets and starts the next round.
            Action onReturnToLobby = () =>
            {
                returnTcs.TrySetResult();
                Session.CancelSession();
            };
            Dispatcher.OnReturnToLobby += onReturnToLobby;
            try
            {
                await Session.RunSessionAsync(Url);
            }
            catch (OperationCanceledException)
            {
                // Each path unsubscribes before the next round, so handlers do not pile up on the
                // dispatcher.
                Dispatcher.OnReturnToLobby -= onReturnToLobby;
                // A cancel counts as quitting only when the harness or the session asked to quit;
                // any other cancel came from a return to the lobby.
                if (Quit || Session.QuitRequested) break;
                await Session.ResetForNewSessionAsync();
                continue;
            }
            catch (SessionApiException ex)
            {
                Dispatcher.OnReturnToLobby -= onReturnToLobby;
                // The server's refusal is kept for the test and the loop starts over, so a test
                // can read Refusal and try again.
                Refusal = ex.ServerError;
                await Session.ResetForNewSessionAsync();
                continue;
            }
            catch (Exception ex)
            {
                // Any other exception ends the loop, which completes Running.
                Failure = ex;
                break;
            }

            // After a session returns normally, the loop waits for whichever comes first, a return
            // to the lobby or a quit.
            if (!returnTcs.Task.IsCompleted) await Task.WhenAny(returnTcs.Task, _quit.Task);
            Dispatcher.OnReturnToLobby -= onReturnToLobby;
            if (Quit) break;
            await Session.ResetForNewSessionAsync();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Running may already have ended through a quit or a failure, and then there is nothing to
        // stop.
        if (!Running.IsCompleted)
        {
            _quit.TrySetResult();
            Session.CancelSession();
            // WaitAsync throws TimeoutException if the loop has not ended within 10 seconds, and
            // the cleanup below is then skipped.
            await Running.WaitAsync(TimeSpan.FromSeconds(10));
        }
        await Session.ResetForNewSessionAsync();
        Dispatcher.Stop();
    }
}
