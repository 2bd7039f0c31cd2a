/*
 * Routes each input event to the handler for the current game state, which is read from the state
 * machine when the event arrives, so the same key acts differently on each screen. Menu-style
 * screens turn up, down and confirm into calls on their controllers. The playing state turns moves
 * and actions into input messages for the network client, stamped with the last tick given to
 * UpdateLastTick. Leaving a screen is signalled by raising OnReturnToLobby or OnQuit; the state
 * machine is only read here. Start attaches the handler and Stop detaches it.
 */
using System.Threading.Tasks;
using Skirmish.Client.Cheats;
using Skirmish.Client.ClassSelection;
using Skirmish.Client.MainMenu;
using Skirmish.Client.Session;
using Skirmish.Client.Spectate;
using Skirmish.Client.PartyLobby;
using Skirmish.Client.SessionBrowser;
using Skirmish.Client.Network;
using Skirmish.Client.Network.Messages;

namespace Skirmish.Client.Input;

public class InputDispatcher
{
    /// <summary>
    /// Optional; when null, cheat-panel keys in the playing state map to no message and are
    /// dropped.
    /// </summary>
    private readonly CheatController? _cheatController;
    private readonly ClassSelectionController _classSelectionController;
    private readonly IInputSource _inputSource;
    private readonly MainMenuController _mainMenuController;
    private readonly INetworkClient _networkClient;
    private readonly PartyLobbyController _partyLobbyController;
    private readonly GameStateMachine _stateMachine;
    /// <summary>
    /// Optional; when null, next and previous in the spectating state do nothing because the calls
    /// use null-conditional access.
    /// </summary>
    private readonly SpectateController? _spectateController;
    private readonly SessionBrowserController _sessionBrowserController;

    /// <summary>
    /// Latest tick passed to UpdateLastTick; it starts at 0 and is copied into every outgoing input
    /// message.
    /// </summary>
    private int _lastTickNumber;

    public InputDispatcher(
        IInputSource inputSource,
        INetworkClient networkClient,
        GameStateMachine stateMachine,
        MainMenuController mainMenuController,
        PartyLobbyController partyLobbyController,
        ClassSelectionController classSelectionController,
        SessionBrowserController sessionBrowserController,
        CheatController? cheatController = null,
        SpectateController? spectateController = null)
    {
        _inputSource = inputSource;
        _networkClient = networkClient;
        _stateMachine = stateMachine;
        _mainMenuController = mainMenuController;
        _partyLobbyController = partyLobbyController;
        _classSelectionController = classSelectionController;
        _sessionBrowserController = sessionBrowserController;
        _cheatController = cheatController;
        _spectateController = spectateController;
    }

    /// <summary>
    /// Raised on Quit from the main menu and from any state without its own case in HandleInput.
    /// </summary>
    public event System.Action? OnQuit;
    /// <summary>
    /// Raised when leaving toward the lobby: after cancelling class selection, session browsing,
    /// join method choice or the party lobby, on Confirm at the end screen, and on Quit while
    /// playing or spectating.
    /// </summary>
    public event System.Action? OnReturnToLobby;

    /// <summary>
    /// Subscribes before starting the source so events raised as soon as it starts reach
    /// HandleInput; a second Start without Stop attaches the handler again and each event is
    /// handled twice.
    /// </summary>
    public void Start()
    {
        _inputSource.OnInput += HandleInput;
        _inputSource.Start();
    }

    /// <summary>
    /// Detaches before stopping the source, so events raised while it shuts down are no longer
    /// dispatched.
    /// </summary>
    public void Stop()
    {
        _inputSource.OnInput -= HandleInput;
        _inputSource.Stop();
    }

    /// <summary>
    /// The value is only stored; each later input message carries it until the next call.
    /// </summary>
    public void UpdateLastTick(int tick) => _lastTickNumber = tick;

    private void HandleInput(InputEvent e)
    {
        // The state is read per event, so an event that arrives just after a state change goes to
        // the new screen's handler.
        switch (_stateMachine.CurrentState)
        {
            case GameState.MainMenu:
                HandleMainMenuInput(e);
                break;

            case GameState.PartyLobby:
                HandlePartyLobbyInput(e);
                break;

            case GameState.JoinMethodSelection:
                HandleJoinMethodSelectionInput(e);
                break;

            case GameState.ClassSelection:
                // Quit is caught here so class selection is cancelled before OnReturnToLobby
                // fires; HandleClassSelectionInput therefore never receives Quit.
                if (e.Type == InputEventType.Quit)
                {
                    _classSelectionController.Cancel();
                    OnReturnToLobby?.Invoke();
                }
                else
                {
                    HandleClassSelectionInput(e);
                }
                break;

            case GameState.SessionBrowser:
                // Same pattern as class selection: cancel first, then return, so
                // HandleSessionBrowserInput never receives Quit.
                if (e.Type == InputEventType.Quit)
                {
                    _sessionBrowserController.Cancel();
                    OnReturnToLobby?.Invoke();
                }
                else
                {
                    HandleSessionBrowserInput(e);
                }
                break;

            case GameState.Playing:
                HandlePlayingInput(e);
                break;

            case GameState.Spectating:
                HandleSpectatingInput(e);
                break;

            case GameState.EndScreen:
                // Only Confirm leaves the end screen; every other key is ignored.
                if (e.Type == InputEventType.Confirm) OnReturnToLobby?.Invoke();
                break;

            default:
                // In states without a case here, Quit is the only key with an effect, raising
                // OnQuit.
                if (e.Type == InputEventType.Quit) OnQuit?.Invoke();
                break;
        }
    }

    private void HandleMainMenuInput(InputEvent e)
    {
        switch (e.Type)
        {
            // North and South map to up and down; other directions and unlisted event types match
            // no case and are ignored.
            case InputEventType.Move when e.Direction == Direction.North:
                _mainMenuController.MoveUp();
                break;

            case InputEventType.Move when e.Direction == Direction.South:
                _mainMenuController.MoveDown();
                break;

            case InputEventType.Confirm:
                _mainMenuController.SelectOption();
                break;

            case InputEventType.Quit:
                OnQuit?.Invoke();
                break;
        }
    }

    private void HandleJoinMethodSelectionInput(InputEvent e)
    {
        switch (e.Type)
        {
            case InputEventType.Move when e.Direction == Direction.North:
                _partyLobbyController.MoveJoinMethodUp();
                break;

            case InputEventType.Move when e.Direction == Direction.South:
                _partyLobbyController.MoveJoinMethodDown();
                break;

            case InputEventType.Confirm:
                _partyLobbyController.ConfirmJoinMethod();
                break;

            case InputEventType.Quit:
                // Quit cancels the pending join method choice, then goes back toward the lobby.
                _partyLobbyController.CancelJoinMethod();
                OnReturnToLobby?.Invoke();
                break;
        }
    }

    private void HandlePartyLobbyInput(InputEvent e)
    {
        switch (e.Type)
        {
            case InputEventType.Move when e.Direction == Direction.North:
                _partyLobbyController.MoveClassUp();
                break;

            case InputEventType.Move when e.Direction == Direction.South:
                _partyLobbyController.MoveClassDown();
                break;

            case InputEventType.Confirm:
                // The confirm-then-launch sequence is started without awaiting, so this handler
                // returns at once while the two steps run in order.
                _ = ConfirmClassThenLaunchAsync();
                break;

            case InputEventType.ToggleOpen:
                _ = _partyLobbyController.ToggleOpenAsync();
                break;

            case InputEventType.Quit:
                // LeaveAsync is started but not awaited, so Cancel and OnReturnToLobby run
                // straight away, possibly before the leave has finished.
                _ = _partyLobbyController.LeaveAsync();
                _partyLobbyController.Cancel();
                OnReturnToLobby?.Invoke();
                break;

            case InputEventType.Refresh:
                // Refresh is accepted in the party lobby but does nothing.
                break;
        }
    }

    private void HandleClassSelectionInput(InputEvent e)
    {
        switch (e.Type)
        {
            case InputEventType.Move when e.Direction == Direction.North:
                _classSelectionController.MoveUp();
                break;

            case InputEventType.Move when e.Direction == Direction.South:
                _classSelectionController.MoveDown();
                break;

            case InputEventType.Confirm:
                _classSelectionController.Confirm();
                break;

            // Number keys pick a class at once; keys past the last class are ignored.
            case >= InputEventType.CheatSelect1 and <= InputEventType.CheatSelect9:
                // The index is the offset from CheatSelect1 plus one, so it is 1-based:
                // CheatSelect1 gives 1 and CheatSelect4 gives 4. The range test compares numeric
                // values, so it relies on the nine members being consecutive.
                _classSelectionController.SelectByIndex(e.Type - InputEventType.CheatSelect1 + 1);
                break;
        }
    }

    private void HandleSessionBrowserInput(InputEvent e)
    {
        // ConfirmAsync and RefreshAsync are started without awaiting; Quit never reaches this
        // method because HandleInput handles it first.
        switch (e.Type)
        {
            case InputEventType.Move when e.Direction == Direction.North:
                _sessionBrowserController.MoveUp();
                break;

            case InputEventType.Move when e.Direction == Direction.South:
                _sessionBrowserController.MoveDown();
                break;

            case InputEventType.Confirm:
                _ = _sessionBrowserController.ConfirmAsync();
                break;

            case InputEventType.Refresh:
                _ = _sessionBrowserController.RefreshAsync();
                break;
        }
    }

    /// <summary>
    /// The checks run in order: panel toggle, open-panel routing, quit, then translation into a
    /// network message; each earlier step returns, so later steps never see an event it handled.
    /// </summary>
    private void HandlePlayingInput(InputEvent e)
    {
        // Cheat panel toggle works any time while playing
        if (_cheatController != null && e.Type == InputEventType.ToggleCheatPanel)
        {
            _cheatController.TogglePanel();
            return;
        }

        // When the cheat panel is open, route to cheat handlers only
        if (_cheatController != null && _cheatController.IsPanelOpen)
        {
            // While the panel is open it takes every event, moves included, so no input message is
            // sent; digit keys use 0-based cheat indexes, from CheatSelect1 → 0 through
            // CheatSelect9 → 8.
            switch (e.Type)
            {
                case InputEventType.CheatSelect1:
                    _cheatController.SelectCheat(0);
                    break;
                case InputEventType.CheatSelect2:
                    _cheatController.SelectCheat(1);
                    break;
                case InputEventType.CheatSelect3:
                    _cheatController.SelectCheat(2);
                    break;
                case InputEventType.CheatSelect4:
                    _cheatController.SelectCheat(3);
                    break;
                case InputEventType.CheatSelect5:
                    _cheatController.SelectCheat(4);
                    break;
                case InputEventType.CheatSelect6:
                    _cheatController.SelectCheat(5);
                    break;
                case InputEventType.CheatSelect7:
                    _cheatController.SelectCheat(6);
                    break;
                case InputEventType.CheatSelect8:
                    _cheatController.SelectCheat(7);
                    break;
                case InputEventType.CheatSelect9:
                    _cheatController.SelectCheat(8);
                    break;
                case InputEventType.CheatPageNext:
                    _cheatController.NextPage();
                    break;
                case InputEventType.CheatPagePrev:
                    _cheatController.PrevPage();
                    break;
                // Quit here closes the panel instead of leaving the game.
                case InputEventType.Quit:
                    _cheatController.TogglePanel();
                    break;
                // These do nothing, and so does any unlisted event, because of the return below.
                case InputEventType.Confirm:
                case InputEventType.Refresh:
                case InputEventType.ToggleOpen:
                case InputEventType.ToggleCheatPanel:
                    break;
            }
            return;
        }

        // Normal [Q] quit — return to lobby
        if (e.Type == InputEventType.Quit)
        {
            OnReturnToLobby?.Invoke();
            return;
        }

        // A move becomes a "Move" message with a compass code, for example Direction.NorthEast →
        // ("Move", "NE"), and hot slots become ("UseHotSlot", "1" or "2"). A move with a null or
        // unlisted direction, and any other event type, map to null and send nothing.
        InputMessage? msg = e.Type switch
        {
            InputEventType.Move => e.Direction switch
            {
                Direction.North     => new InputMessage("Move", "N",  TickNumber: _lastTickNumber),
                Direction.South     => new InputMessage("Move", "S",  TickNumber: _lastTickNumber),
                Direction.East      => new InputMessage("Move", "E",  TickNumber: _lastTickNumber),
                Direction.West      => new InputMessage("Move", "W",  TickNumber: _lastTickNumber),
                Direction.NorthEast => new InputMessage("Move", "NE", TickNumber: _lastTickNumber),
                Direction.NorthWest => new InputMessage("Move", "NW", TickNumber: _lastTickNumber),
                Direction.SouthEast => new InputMessage("Move", "SE", TickNumber: _lastTickNumber),
                Direction.SouthWest => new InputMessage("Move", "SW", TickNumber: _lastTickNumber),
                _                   => null
            },

            InputEventType.Interact           => new InputMessage("Interact",       TickNumber: _lastTickNumber),
            InputEventType.Attack             => new InputMessage("Attack",         TickNumber: _lastTickNumber),
            InputEventType.SecondaryAttack    => new InputMessage("SecondaryAttack", TickNumber: _lastTickNumber),
            InputEventType.UseHotSlot1        => new InputMessage("UseHotSlot", "1", TickNumber: _lastTickNumber),
            InputEventType.UseHotSlot2        => new InputMessage("UseHotSlot", "2", TickNumber: _lastTickNumber),
            _ => null
        };

        // The send is not awaited, so HandleInput returns without waiting on the network.
        if (msg is not null)
            _ = _networkClient.SendInputAsync(msg);
    }

    private void HandleSpectatingInput(InputEvent e)
    {
        // ToggleCheatPanel also advances to the next spectated target, and both Quit and Confirm
        // go back toward the lobby; other events are ignored.
        switch (e.Type)
        {
            case InputEventType.SpectateNext:
                _spectateController?.SelectNext();
                break;
            case InputEventType.SpectatePrev:
                _spectateController?.SelectPrev();
                break;
            case InputEventType.ToggleCheatPanel:
                _spectateController?.SelectNext();
                break;
            case InputEventType.Quit:
                OnReturnToLobby?.Invoke();
                break;
            case InputEventType.Confirm:
                OnReturnToLobby?.Invoke();
                break;
        }
    }

    /// <summary>
    /// Awaiting in sequence means LaunchAsync starts only after ConfirmClassAsync completes, and an
    /// exception from the confirm step skips the launch.
    /// </summary>
    private async Task ConfirmClassThenLaunchAsync()
    {
        await _partyLobbyController.ConfirmClassAsync();
        await _partyLobbyController.LaunchAsync();
    }
}
