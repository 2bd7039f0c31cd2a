/*
 * Drives the party lobby: it calls the API client, feeds each returned lobby snapshot into the
 * model, and asks the view to redraw. A caller first sets up the lobby with create, join by code
 * or join random, each of which records the player's own id in the model. It then awaits
 * PromptAsync, which starts a background poll that refreshes the model every interval and checks
 * for launch. Class selection, leader launch and view redraws all go through the same model. The
 * launch task completes once the model shows a launched status with a token for this player.
 * Cancel stops the poll and cancels both pending prompt tasks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using static Skirmish.Client.Shared.Constants;

namespace Skirmish.Client.PartyLobby;

public class PartyLobbyController
{
    /// <summary>
    /// Delay between poll refreshes, 1.5 seconds.
    /// </summary>
    private const int PollIntervalMs = 1500;

    private readonly IPartyLobbyApiClient _apiClient;
    private readonly PartyLobbyModel      _model;
    private readonly IPartyLobbyView      _view;

    /// <summary>
    /// Created per PromptAsync call and cancelled on launch or Cancel.
    /// </summary>
    private CancellationTokenSource? _pollCts;
    /// <summary>
    /// Non-null only after PromptAsync; class selection and launch actions return early until then.
    /// </summary>
    private TaskCompletionSource<LaunchResult>? _launchTcs;
    private TaskCompletionSource<JoinMethod>?   _joinMethodTcs;

    /// <summary>
    /// Passed to every render so the view can show the local player's name.
    /// </summary>
    private string _playerDisplayName = string.Empty;

    public PartyLobbyController(PartyLobbyModel model, IPartyLobbyView view, IPartyLobbyApiClient apiClient)
    {
        _model     = model;
        _view      = view;
        _apiClient = apiClient;
    }

    public async Task CreateLobbyAsync(string playerId, string displayName)
    {
        // Own id must be set before Apply, because Apply derives IsLeader by comparing the leader
        // id with it.
        _model.SetOwnPlayerId(playerId);
        var dto = await _apiClient.CreateLobbyAsync(playerId, displayName);
        _model.Apply(dto);
    }

    // Returns false if the lobby no longer exists or the join failed.
    public async Task<bool> JoinLobbyByCodeAsync(string code, string playerId, string displayName)
    {
        var dto = await _apiClient.GetLobbyAsync(code);
        // A missing lobby returns false before the model is touched.
        if (dto == null)
        {
            return false;
        }

        // The own id stays set even if the join below throws and false is returned.
        _model.SetOwnPlayerId(playerId);

        try
        {
            await _apiClient.JoinLobbyAsync(code, playerId, displayName);
        }
        catch
        {
            return false;
        }

        // The snapshot fetched before joining is applied first; a second fetch then picks up this
        // player's membership, and if it returns null the earlier snapshot remains.
        _model.Apply(dto);

        var fresh = await _apiClient.GetLobbyAsync(code);
        if (fresh != null)
        {
            _model.Apply(fresh);
        }

        return true;
    }

    // Shows the lobby UI and polls until the game launches.
    public async Task<LaunchResult> PromptAsync(string playerDisplayName = "")
    {
        _playerDisplayName = playerDisplayName;
        _pollCts  = new CancellationTokenSource();
        // Continuations run asynchronously, so the awaiting caller does not run inline inside
        // CheckForLaunch or Cancel.
        _launchTcs = new TaskCompletionSource<LaunchResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        _view.RenderLobby(_model, _playerDisplayName);
        // Not awaited; RefreshAsync catches its own failures, so the loop keeps running until
        // cancelled.
        _ = PollLoopAsync(_pollCts.Token);

        return await _launchTcs.Task;
    }

    public void Cancel()
    {
        // Awaiters of either prompt then see a cancelled task instead of waiting forever.
        _pollCts?.Cancel();
        _launchTcs?.TrySetCanceled();
        _joinMethodTcs?.TrySetCanceled();
    }

    // One-shot prompt: random lobby vs join by code.
    public Task<JoinMethod> PromptForJoinMethodAsync(string playerDisplayName)
    {
        _playerDisplayName = playerDisplayName;
        // Each call replaces any earlier pending prompt task.
        _joinMethodTcs = new TaskCompletionSource<JoinMethod>(TaskCreationOptions.RunContinuationsAsynchronously);

        _view.RenderJoinMethodSelection(_model.JoinMethodIndex, _playerDisplayName);
        return _joinMethodTcs.Task;
    }

    public void MoveJoinMethodUp()
    {
        _model.MoveJoinMethodUp();
        _view.RenderJoinMethodSelection(_model.JoinMethodIndex, _playerDisplayName);
    }

    public void MoveJoinMethodDown()
    {
        _model.MoveJoinMethodDown();
        _view.RenderJoinMethodSelection(_model.JoinMethodIndex, _playerDisplayName);
    }

    public void ConfirmJoinMethod()
    {
        // Does nothing if no join-method prompt is pending.
        if (_joinMethodTcs == null)
        {
            return;
        }

        // Index 0 is join by code, as the view lists it; every other index means the random party.
        var method = _model.JoinMethodIndex == 0 ? JoinMethod.JoinByCode : JoinMethod.RandomParty;
        _joinMethodTcs.TrySetResult(method);
    }

    public void CancelJoinMethod()
    {
        _joinMethodTcs?.TrySetCanceled();
    }

    // Joins a random lobby. Returns false when no lobby was returned.
    public async Task<bool> JoinRandomLobbyAsync(string playerId, string displayName)
    {
        var dto = await _apiClient.JoinRandomLobbyAsync(playerId, displayName);
        if (dto == null)
        {
            return false;
        }

        _model.SetOwnPlayerId(playerId);
        _model.Apply(dto);
        return true;
    }

    // Selects a class by its 1-based index.
    public async Task SelectClassByIndexAsync(int oneBasedIndex)
    {
        // Only acts while the lobby prompt is active.
        if (_launchTcs == null)
        {
            return;
        }

        // If ClassNames.All holds three names, index 3 maps to ClassNames.All[2], and 0 or 4 are
        // ignored.
        if (oneBasedIndex < 1 || oneBasedIndex > ClassNames.All.Length)
        {
            return;
        }

        var className = ClassNames.All[oneBasedIndex - 1];

        try
        {
            await _apiClient.SetClassAsync(_model.Code, _model.OwnPlayerId, className);
            // Refreshing shows the server-side result in the view without waiting for the next
            // poll.
            await RefreshAsync();
        }
        catch
        {
            // Silently ignore; user can retry.
        }
    }

    public void MoveClassUp()
    {
        _model.MoveClassUp();
        _view.RenderLobby(_model, _playerDisplayName);
    }

    public void MoveClassDown()
    {
        _model.MoveClassDown();
        _view.RenderLobby(_model, _playerDisplayName);
    }

    public async Task ConfirmClassAsync()
    {
        if (_launchTcs == null)
        {
            return;
        }

        // The model index is 0-based, so index 0 becomes SelectClassByIndexAsync(1).
        var index = _model.ClassSelectionIndex;
        if (index < 0 || index >= ClassNames.All.Length)
        {
            return;
        }

        await SelectClassByIndexAsync(index + 1);
    }

    public async Task LaunchAsync()
    {
        if (_launchTcs == null)
        {
            return;
        }

        // Only the leader may launch, and only when every member has chosen a class.
        if (!_model.IsLeader)
        {
            return;
        }

        if (_model.Members.Exists(m => string.IsNullOrEmpty(m.ChosenClass)))
        {
            return;
        }

        try
        {
            var dto = await _apiClient.LaunchAsync(_model.Code, _model.OwnPlayerId, null);
            _model.Apply(dto);
            // The launch response may already hold the session and tokens, so launch is checked
            // now instead of on the next poll.
            CheckForLaunch();
        }
        catch
        {
            // Silently ignore.
        }
    }

    public Task<string> PromptForCodeAsync()
    {
        return _view.PromptForCodeAsync();
    }

    // The current lobby code, available right after CreateLobbyAsync or JoinLobbyByCodeAsync.
    public string GetCurrentCode()
    {
        return _model.Code;
    }

    public async Task LeaveAsync()
    {
        // An empty code means no lobby was created or joined, so there is nothing to leave.
        if (string.IsNullOrEmpty(_model.Code))
        {
            return;
        }

        try
        {
            await _apiClient.LeaveLobbyAsync(_model.Code, _model.OwnPlayerId);
        }
        catch
        {
            // Best effort.
        }
    }

    public async Task ToggleOpenAsync()
    {
        if (!_model.IsLeader)
        {
            return;
        }

        try
        {
            // The new value flips the model's copy, which may be up to one poll interval old.
            var newValue = !_model.IsOpen;
            await _apiClient.SetOpenAsync(_model.Code, _model.OwnPlayerId, newValue);
            await RefreshAsync();
        }
        catch
        {
            // Silently ignore; user can retry.
        }
    }

    private async Task PollLoopAsync(CancellationToken ct)
    {
        // Each pass waits, refreshes, then checks for launch; cancellation is checked after every
        // await so that a launch or Cancel during a refresh ends the loop at once.
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(PollIntervalMs, ct);
            }
            catch (OperationCanceledException)
            {
                break;
            }

            if (ct.IsCancellationRequested)
            {
                break;
            }

            await RefreshAsync();

            if (ct.IsCancellationRequested)
            {
                break;
            }

            CheckForLaunch();
        }
    }

    private async Task RefreshAsync()
    {
        // Skips the request when no lobby code is known yet.
        if (string.IsNullOrEmpty(_model.Code))
        {
            return;
        }

        try
        {
            var dto = await _apiClient.GetLobbyAsync(_model.Code);
            if (dto == null)
            {
                return;
            }

            _model.Apply(dto);
            _view.RenderLobby(_model, _playerDisplayName);
        }
        catch
        {
            // Transient poll failure; try again on the next interval.
        }
    }

    private void CheckForLaunch()
    {
        if (_launchTcs == null)
        {
            return;
        }

        // Each condition must hold before completing: launched status, a token for this player and
        // a session id.
        if (_model.Status != "launched")
        {
            return;
        }

        if (_model.PlayerTokens == null)
        {
            return;
        }

        if (!_model.PlayerTokens.TryGetValue(_model.OwnPlayerId, out var token))
        {
            return;
        }

        if (_model.SessionId == null)
        {
            return;
        }

        // Polling stops before the view is cleared, so no later refresh redraws the lobby over the
        // cleared screen.
        _pollCts?.Cancel();
        _view.Clear();
        _launchTcs.TrySetResult(new LaunchResult(_model.SessionId, token));
    }
}
