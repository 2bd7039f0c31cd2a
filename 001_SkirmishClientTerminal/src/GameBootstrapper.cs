/*
 * Starts the terminal game client in one of two modes. With a replay argument it plays back
 * recorded `.skrm` data. Otherwise it builds the live-play object graph of models, ASCII views and
 * controllers, connects them to one input dispatcher and one session controller, and runs sessions
 * in a loop until the player quits. A single ViewportState instance is shared by the dungeon,
 * entity and effect views, so all three map world cells to the same screen positions. Telemetry
 * events are sent at startup, on unhandled or connection errors, and at exit. Replay mode builds a
 * smaller graph fed by a replay network client and drives it from its own key-polling loop.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Skirmish.Client.CombatEffects;
using Skirmish.Client.Dungeon;
using Skirmish.Client.Entities;
using Skirmish.Client.Input;
using Skirmish.Client.MainMenu;
using Skirmish.Client.Messages;
using Skirmish.Client.Network;
using Skirmish.Client.Network.Messages;
using Skirmish.Client.PartyLobby;
using Skirmish.Client.Player;
using Skirmish.Client.Replay;
using Skirmish.Client.Session;
using Skirmish.Client.Shared;
using Skirmish.Client.Shared.Logging;
using Skirmish.Client.Shared.Telemetry;
using Skirmish.Client.Terminal.Network;
using Skirmish.Client.Terminal.Telemetry;
using Skirmish.Client.ClassSelection;
using Skirmish.Client.SessionBrowser;
using Skirmish.Client.Spectate;
using Skirmish.Client.Cheats;

namespace Skirmish.Client.Terminal;

// ViewportState — shared instance for the dungeon, entity and effect renderers.
public sealed class ViewportState
{
    /// <summary>
    /// World coordinates of the top-left visible cell; ToScreen subtracts them and Contains uses
    /// them as inclusive lower bounds.
    /// </summary>
    public int CameraX { get; set; }
    public int CameraY { get; set; }
    /// <summary>
    /// Visible size in cells, used by Contains as an exclusive upper bound.
    /// </summary>
    public int Width { get; set; }
    public int Height { get; set; }
    /// <summary>
    /// Rows added to every screen Y, which shifts the whole map down by this many rows.
    /// </summary>
    public int TopOffset { get; set; }

    /// <summary>
    /// Half-open test on both axes: with CameraX=10 and Width=40, worldX 10 through 49 is visible
    /// and 50 is not.
    /// </summary>
    public bool Contains(int worldX, int worldY) =>
        worldX >= CameraX && worldX < CameraX + Width &&
        worldY >= CameraY && worldY < CameraY + Height;

    /// <summary>
    /// Pure translation with no bounds check, so callers that need on-screen results test Contains
    /// first. Example: CameraX=10, CameraY=5, TopOffset=2 maps world (12,7) to screen (2,4), while
    /// world (3,7) gives a negative X.
    /// </summary>
    public (int screenX, int screenY) ToScreen(int worldX, int worldY) =>
        (worldX - CameraX, worldY - CameraY + TopOffset);
}

public static class GameBootstrapper
{
    /// <summary>
    /// Replay mode is checked first and returns without touching the server, logging view or
    /// telemetry that the live path sets up.
    /// </summary>
    public static async Task Main(string[] args)
    {
        var replayArg = ParseReplayArg(args);
        if (replayArg is not null)
        {
            // Speed is optional; ParseFloatArg yields null when `--speed` is absent or its value
            // is not a number, and replay mode then keeps the replay client's default speed.
            await RunReplayMode(replayArg, ParseFloatArg(args, "--speed"));
            return;
        }

        // The first argument is taken as the server base URL whenever any argument is present,
        // otherwise the local default is used.
        var serverUrl = args.Length > 0 ? args[0] : "http://localhost:5000";

        Console.CursorVisible = false;
        Console.Clear();
        Console.Title = "Skirmish";

        // Falls back to a default LoggingConfig when logging.json is missing or unreadable, so
        // startup never fails on logging setup.
        var loggingConfig = LoadLoggingConfig();
        var logger = new GameLogger(loggingConfig);
        var logView = new AsciiLogView(logger);
        logger.Basic("Client started.");

        // ── Telemetry ─────────────────────────────────────────────────────────
        var telemetryService = TelemetryServiceFactory.Create(AppContext.BaseDirectory);
        // Reports the unhandled exception's type and message to telemetry and flushes at once,
        // because the process terminates after an unhandled exception and queued events would
        // otherwise be lost.
        AppDomain.CurrentDomain.UnhandledException += (_, eventArgs) =>
        {
            if (eventArgs.ExceptionObject is Exception ex)
            {
                // The message is cut to its first 200 characters, so a 350-character message is
                // sent as characters 0 through 199 and a short one is sent unchanged.
                telemetryService.Track("client_error_occurred", new()
                {
                    ["error_type"]    = ex.GetType().Name,
                    ["error_message"] = ex.Message.Length > 200
                                            ? ex.Message[..200]
                                            : ex.Message,
                });
                telemetryService.Flush();
            }
        };

        // ── Transport clients ─────────────────────────────────────────────────
        var httpClient        = new HttpClient { BaseAddress = new Uri(serverUrl) };
        // Both REST clients share one HttpClient, so every request resolves against the same
        // BaseAddress built from serverUrl.
        var sessionApiClient  = new HttpSessionApiClient(httpClient);
        var partyApiClient    = new HttpPartyLobbyApiClient(httpClient);
        // This one hub client is handed to the cheat, spectate, input and session controllers, so
        // they all act on the same connection.
        var networkClient     = new SignalRNetworkClient();

        // ── Models ────────────────────────────────────────────────────────────
        var dungeonModel        = new DungeonModel();
        var entityModel         = new EntityModel();
        var playerModel         = new PlayerModel();
        var partyLobbyModel     = new PartyLobbyModel();
        var messageModel        = new GameMessageModel();
        var cheatModel          = new CheatModel();
        var classSelectionModel = new ClassSelectionModel();
        var sessionBrowserModel = new SessionBrowserModel();
        // The state machine is shared by the input dispatcher and the session controller.
        var gameStateMachine    = new GameStateMachine();

        // ── Console views ─────────────────────────────────────────────────────
        var messageView      = new AsciiMessageView();

        // ── Viewport state ────────────────────────────────────────────────────
        // ViewportState is the single shared viewport, handed to the dungeon, entity
        // and effect views.
        var viewportState = new ViewportState();

        // The dungeon view receives the message view's ReservedRows count together with the shared
        // viewport.
        var dungeonView     = new AsciiDungeonView(viewportState, messageView.ReservedRows);
        // The entity and effect views both read dungeonModel and the same viewportState instance.
        var entityView      = new AsciiEntityView(dungeonModel, viewportState);
        var playerView      = new AsciiPlayerView();

        var messageController = new GameMessageController(messageModel, messageView);
        var cheatView        = new AsciiCheatView();
        var mainMenuView     = new AsciiMainMenuView();
        // The profile loaded here supplies the main menu's display name, the telemetry identity,
        // and the profile that is passed to the session controller.
        var profile          = PlayerProfile.Load(AppContext.BaseDirectory);
        var mainMenuModel    = new MainMenuModel(profile.DisplayName);
        var mainMenuController = new MainMenuController(mainMenuModel, mainMenuView, profile, AppContext.BaseDirectory);
        var partyLobbyView      = new AsciiPartyLobbyView();
        var partyLobbyController = new PartyLobbyController(partyLobbyModel, partyLobbyView, partyApiClient);
        var classSelectionView       = new AsciiClassSelectionView();
        var classSelectionController = new ClassSelectionController(classSelectionModel, classSelectionView);
        var sessionBrowserView       = new AsciiSessionBrowserView();
        var sessionBrowserController = new SessionBrowserController(sessionBrowserModel, sessionBrowserView, sessionApiClient);
        // effectView — reads the same ViewportState so effects are drawn in the same screen space.
        var effectModel      = new CombatEffectModel();
        var effectView       = new AsciiEffectView(dungeonModel, viewportState);

        // ── Controllers ───────────────────────────────────────────────────────
        var effectController = new CombatEffectController(effectModel, effectView);
        var cheatController  = new CheatController(cheatModel, cheatView, networkClient, logger);

        // ── Spectate systems ──────────────────────────────────────────────────
        var spectateModel       = new SpectateModel();
        var spectateView        = new AsciiSpectateView();
        var spectateController  = new SpectateController(spectateModel, spectateView, networkClient);

        // Passing a lambda instead of a bool lets the dungeon controller read cheatView.IsVisible
        // at the moment it needs it, so later toggles of the cheat view are seen.
        var dungeonController = new DungeonController(dungeonModel, dungeonView, entityView, () => cheatView.IsVisible);
        // The player controller is given the dungeon controller, so it must be constructed after
        // it.
        var playerController  = new PlayerController(playerModel, playerView, dungeonController);
        var entityController  = new EntityController(entityModel, entityView);

        // ── Input ─────────────────────────────────────────────────────────────
        var inputSource = new ConsoleInputSource();
        // The dispatcher gets every screen controller plus the state machine and routes console
        // input to them.
        var inputDispatcher = new InputDispatcher(
            inputSource, networkClient, gameStateMachine, mainMenuController,
            partyLobbyController, classSelectionController, sessionBrowserController,
            cheatController, spectateController);
        // Each tick number the player controller reports is forwarded to the dispatcher through
        // UpdateLastTick.
        playerController.OnTickUpdated += inputDispatcher.UpdateLastTick;

        // ── End screen view ───────────────────────────────────────────────────
        var endScreenView = new AsciiEndScreenView();

        // ── Telemetry identity ────────────────────────────────────────────────
        telemetryService.Identify(profile.PlayerId, profile.DisplayName);

        // ── Super properties ──────────────────────────────────────────────────
        var appVersion = typeof(GameBootstrapper).Assembly
            .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion ?? "unknown";

        // These properties are attached to later events. app_run_id is a new GUID for each process
        // run, and platform is the runtime identifier string.
        telemetryService.SetSuperProperties(new()
        {
            ["app_run_id"]     = Guid.NewGuid().ToString(),
            ["app_version"]    = appVersion,
            ["platform"]       = RuntimeInformation.RuntimeIdentifier,
            ["renderer_type"]  = "ascii",
        });

        telemetryService.Track("client_app_started");
        // Start time is taken right after the started event and is used for the duration reported
        // at exit.
        var appStartTime = DateTime.UtcNow;

        // ── Session controller ────────────────────────────────────────────────
        var sessionController = new SessionController(
            networkClient, sessionApiClient, dungeonController, playerController,
            entityController, mainMenuController, partyLobbyController,
            classSelectionController, sessionBrowserController, gameStateMachine, logger,
            cheatController, messageController, endScreenView, profile,
            spectateController, telemetryService, effectController);

        // ── Quit signal ───────────────────────────────────────────────────────
        var quitTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        // Completing quitTcs before cancelling the session means that, when the cancellation
        // reaches the catch block in the loop, quitTcs already reads completed and the loop breaks
        // instead of resetting for a new session.
        inputDispatcher.OnQuit += () =>
        {
            quitTcs.TrySetResult();
            sessionController.CancelSession();
        };

        // Started before the first session so that quit and return keys work while a session is
        // running.
        inputDispatcher.Start();

        // ── Play-again loop ───────────────────────────────────────────────────
        while (!quitTcs.Task.IsCompleted)
        {
            // A fresh TaskCompletionSource is needed on each pass because one can complete only
            // once.
            var returnTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // The return signal is set before cancelling for the same reason as in OnQuit: code
            // that observes the cancellation can already see that a return was requested.
            Action onReturnToLobby = () =>
            {
                returnTcs.TrySetResult();
                sessionController.CancelSession();
            };
            // Subscribed once per pass and removed on every exit path below, so handlers from
            // earlier passes never stack up.
            inputDispatcher.OnReturnToLobby += onReturnToLobby;

            try
            {
                await sessionController.RunSessionAsync(serverUrl);
            }
            catch (OperationCanceledException)
            {
                inputDispatcher.OnReturnToLobby -= onReturnToLobby;
                // Cancellation caused by quit ends the app. Any other cancellation, such as a
                // return to the lobby, resets state and starts the next pass.
                if (quitTcs.Task.IsCompleted || sessionController.QuitRequested)
                    break;
                await sessionController.ResetForNewSessionAsync();
                continue;
            }
            catch (SessionApiException ex)
            {
                // A server-reported API error is shown in yellow. After any key press the client
                // resets and goes back to the main menu instead of exiting.
                inputDispatcher.OnReturnToLobby -= onReturnToLobby;
                Console.Clear();
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine(ex.ServerError);
                Console.ResetColor();
                Console.WriteLine("Press any key to return to main menu.");
                Console.ReadKey(true);
                await sessionController.ResetForNewSessionAsync();
                continue;
            }
            catch (Exception ex)
            {
                inputDispatcher.OnReturnToLobby -= onReturnToLobby;
                // Any other failure is treated as a failed connection. It is tracked and flushed
                // before the blocking prompt, and the loop then exits.
                telemetryService.Track("client_connection_failed", new()
                {
                    ["error_type"]    = ex.GetType().Name,
                    ["error_message"] = ex.Message.Length > 200
                                            ? ex.Message[..200]
                                            : ex.Message,
                });
                telemetryService.Flush();
                Console.Clear();
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine($"Failed to connect: {ex.Message}");
                Console.ResetColor();
                Console.WriteLine("Press any key to exit.");
                Console.ReadKey();
                break;
            }

            // RunSessionAsync finished without throwing. If a quit arrived meanwhile, the loop
            // stops here.
            if (quitTcs.Task.IsCompleted)
            {
                inputDispatcher.OnReturnToLobby -= onReturnToLobby;
                break;
            }

            // Skips the wait when a return request already arrived during the session. Otherwise
            // the loop blocks until either a return or a quit arrives.
            if (!returnTcs.Task.IsCompleted)
            {
                await Task.WhenAny(returnTcs.Task, quitTcs.Task);
            }

            inputDispatcher.OnReturnToLobby -= onReturnToLobby;

            if (quitTcs.Task.IsCompleted)
            {
                break;
            }

            // Reset happens only after a return request, and it runs before the next
            // RunSessionAsync.
            await sessionController.ResetForNewSessionAsync();
        }

        // ── Session end ───────────────────────────────────────────────────────
        telemetryService.Track("client_app_exited", new()
        {
            ["app_session_duration_seconds"] = Math.Round((DateTime.UtcNow - appStartTime).TotalSeconds, 1),
            ["dungeon_sessions_played"]      = sessionController.DungeonSessionsPlayed,
        });
        // Disposed only after client_app_exited is tracked. Its duration is rounded to one
        // decimal, so 125.46 seconds is sent as 125.5.
        telemetryService.Dispose();

        // The dispatcher is stopped last, after telemetry shutdown.
        inputDispatcher.Stop();
    }

    /// <summary>
    /// Reads logging.json from the executable's directory with case-insensitive property names. A
    /// missing file, a JSON `null` body, or any read or parse exception all return a default
    /// LoggingConfig.
    /// </summary>
    private static LoggingConfig LoadLoggingConfig()
    {
        var configPath = Path.Combine(AppContext.BaseDirectory, "logging.json");
        if (!File.Exists(configPath))
        {
            return new LoggingConfig();
        }

        try
        {
            var json = File.ReadAllText(configPath);
            return System.Text.Json.JsonSerializer.Deserialize<LoggingConfig>(
                json,
                new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                   ?? new LoggingConfig();
        }
        catch
        {
            return new LoggingConfig();
        }
    }

    private static string? ParseReplayArg(string[] args)
    {
        // The bound Length-1 ensures there is a value after the flag, so a trailing `--replay` is
        // ignored and the client starts in live mode. For args `--replay runs/`, the result is
        // `runs/`.
        for (var i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--replay")
                return args[i + 1];
        }
        return null;
    }

    /// <summary>
    /// Returns the value after the first occurrence of the flag that parses as a float in invariant
    /// culture, so `2.5` works under any locale. An unparsable value is skipped and the search
    /// continues.
    /// </summary>
    private static float? ParseFloatArg(string[] args, string flag)
    {
        for (var i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == flag && float.TryParse(args[i + 1],
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out var v))
                return v;
        }
        return null;
    }

    /// <summary>
    /// Builds a stripped-down copy of the live graph with no server, menus, cheats or telemetry. It
    /// wires replay events into the models under the draw lock and polls keys until Q or Escape is
    /// pressed.
    /// </summary>
    private static async Task RunReplayMode(string replayPath, float? initialSpeed = null)
    {
        Console.CursorVisible = false;
        Console.Clear();
        Console.Title = "Skirmish [REPLAY]";

        var loggingConfig = LoadLoggingConfig();
        var logger        = new GameLogger(loggingConfig);

        // ── Core models & views ───────────────────────────────────────────────
        var dungeonModel  = new Dungeon.DungeonModel();
        var entityModel   = new Entities.EntityModel();
        var playerModel   = new Player.PlayerModel();
        var messageModel  = new Messages.GameMessageModel();
        var messageView   = new AsciiMessageView();
        var messageCtrl   = new Messages.GameMessageController(messageModel, messageView);

        var viewportState  = new ViewportState();
        var dungeonView    = new AsciiDungeonView(viewportState, messageView.ReservedRows);
        var entityView     = new AsciiEntityView(dungeonModel, viewportState);
        var playerView     = new AsciiPlayerView();
        var combatModel    = new CombatEffects.CombatEffectModel();
        var combatView     = new AsciiEffectView(dungeonModel, viewportState);
        var combatCtrl     = new CombatEffects.CombatEffectController(combatModel, combatView);

        // The cheat-visibility callback is fixed to false because replay has no cheat view.
        var dungeonCtrl    = new Dungeon.DungeonController(dungeonModel, dungeonView, entityView, () => false);
        var playerCtrl     = new Player.PlayerController(playerModel, playerView, dungeonCtrl);
        var entityCtrl     = new Entities.EntityController(entityModel, entityView);

        // ── Replay network client ─────────────────────────────────────────────
        var networkClient  = new ReplayNetworkClient();
        // The same speed goes to both the playback client and the control model, so the displayed
        // speed matches actual playback from the start.
        if (initialSpeed is not null)
            networkClient.SetSpeed(initialSpeed.Value);

        // ── Replay control model & view ───────────────────────────────────────
        var controlModel   = new ReplayControlModel();
        if (initialSpeed is not null)
            controlModel.CurrentSpeed = initialSpeed.Value;
        var controlView    = new Terminal.Replay.AsciiReplayControlView();

        // ── Session manager (multi-player) ────────────────────────────────────
        ReplaySessionManager? sessionManager = null;
        string actualPath;

        // A directory means multiple player perspectives managed by ReplaySessionManager, a file
        // means a single perspective, and anything else aborts.
        if (Directory.Exists(replayPath))
        {
            sessionManager = new ReplaySessionManager(replayPath, networkClient);
            var firstId = sessionManager.GetFirstPlayerId();
            // A null first player ID is treated as an empty directory.
            if (firstId is null)
            {
                Console.WriteLine("No .skrm files found in directory.");
                return;
            }
            // ConnectAsync loads the first file returned by Directory.GetFiles, while the shown
            // name and class come from Perspectives[0].
            actualPath = Directory.GetFiles(replayPath, "*.skrm")[0];
            var firstPerspective = sessionManager.Perspectives[0];
            controlModel.CurrentPlayerName  = firstPerspective.DisplayName;
            controlModel.CurrentPlayerClass = firstPerspective.PlayerClass;
        }
        else if (File.Exists(replayPath))
        {
            actualPath = replayPath;
            // Opened only to read the header. `using var` disposes the reader when this branch's
            // block ends, before ConnectAsync opens the same path.
            using var tempReader = new ReplayFileReader(actualPath);
            controlModel.CurrentPlayerName  = tempReader.Header.DisplayName;
            controlModel.CurrentPlayerClass = tempReader.Header.PlayerClass;
        }
        else
        {
            Console.WriteLine($"Replay path not found: {replayPath}");
            return;
        }

        // ── Replay controller ─────────────────────────────────────────────────
        var replayCtrl = new ReplayController(networkClient, sessionManager, controlModel, controlView);

        // ── Wire network events to models ────────────────────────────────────
        networkClient.OnFullSnapshot += snapshot =>
        {
            // Every replay callback takes AsciiScreenLayout.DrawLock, so model updates and their
            // drawing do not interleave with other console writes that hold the same lock.
            lock (AsciiScreenLayout.DrawLock)
            {
                // Entities and effects are cleared before the new snapshot is applied, so nothing
                // from the earlier state survives a jump. The own player ID is set from the
                // snapshot's player state.
                entityCtrl.ClearAll();
                combatCtrl.Clear();
                dungeonCtrl.ApplyFullSnapshot(snapshot.Width, snapshot.Height, snapshot.Tiles, snapshot.Depth);
                playerCtrl.ApplyFullSnapshot(snapshot.PlayerState);
                entityCtrl.SetOwnPlayerId(snapshot.PlayerState.EntityId);
            }
        };

        networkClient.OnTickDelta += delta =>
        {
            lock (AsciiScreenLayout.DrawLock)
            {
                // Tiles, own player, entities and combat events are applied in that order, and
                // effects are rendered last within the same locked section.
                dungeonCtrl.ApplyTileDeltas(delta.TileDeltas);
                playerCtrl.ApplyOwnPlayerDelta(delta.OwnPlayerDelta, delta.TickNumber);
                entityCtrl.ApplyEntityDeltas(delta.EntityDeltas);
                combatCtrl.ApplyCombatEvents(delta.CombatEvents);
                combatCtrl.Render();
            }
        };

        // All three handlers are attached before the ConnectAsync call below, so the first events
        // it raises reach the models.
        networkClient.OnGameMessages += messages => { lock (AsciiScreenLayout.DrawLock) messageCtrl.HandleMessages(messages); };

        // ── Connect (loads replay + fires first tick) ─────────────────────────
        await networkClient.ConnectAsync(actualPath, "replay");

        // ── Playback-complete overlay ─────────────────────────────────────────
        var quitTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // Only draws a notice on the second-to-last console row. The program keeps running until
        // the user presses Q or Escape, because this handler does not complete quitTcs.
        networkClient.OnPlaybackComplete += () =>
        {
            lock (AsciiScreenLayout.DrawLock)
            {
                Console.SetCursorPosition(0, Console.WindowHeight - 2);
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.Write("Replay complete. Press Q to exit.");
                Console.ResetColor();
            }
        };

        // ── Input loop ────────────────────────────────────────────────────────
        _ = Task.Run(() =>
        {
            // Polling KeyAvailable with a 10 ms sleep keeps ReadKey from blocking, so the loop
            // notices quitTcs completing. It runs on the thread pool and is not awaited.
            while (!quitTcs.Task.IsCompleted)
            {
                if (!Console.KeyAvailable) { Thread.Sleep(10); continue; }
                var key = Console.ReadKey(intercept: true);
                switch (key.Key)
                {
                    // Completing quitTcs ends this loop at its next check and releases the await
                    // in RunReplayMode.
                    case ConsoleKey.Escape or ConsoleKey.Q:
                        quitTcs.TrySetResult();
                        break;
                    case ConsoleKey.P:
                        // Recognised keys are passed to the replay controller as short command
                        // strings, and all other keys are ignored.
                        replayCtrl.HandleInput("P");
                        break;
                    case ConsoleKey.D1: replayCtrl.HandleInput("1"); break;
                    case ConsoleKey.D2: replayCtrl.HandleInput("2"); break;
                    case ConsoleKey.D3: replayCtrl.HandleInput("3"); break;
                    case ConsoleKey.D4: replayCtrl.HandleInput("4"); break;
                    case ConsoleKey.Tab:
                        replayCtrl.HandleInput("Tab");
                        break;
                }
            }
        });

        // Disconnects only after the user quits. The input loop stops on its own once quitTcs has
        // completed.
        await quitTcs.Task;
        await networkClient.DisconnectAsync();
    }
}
