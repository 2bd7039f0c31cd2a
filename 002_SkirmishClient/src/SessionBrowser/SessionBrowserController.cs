/*
 * Runs a session picker. PromptAsync fetches the session list, renders it and waits until
 * ConfirmAsync supplies the selected session id or Cancel cancels the wait. In between, MoveUp,
 * MoveDown and RefreshAsync change the model and re-render, using the display name stored by the
 * last prompt.
 */
using Skirmish.Client.Network;

namespace Skirmish.Client.SessionBrowser;

public class SessionBrowserController
{
    private readonly SessionBrowserModel _model;
    private readonly ISessionApiClient _sessionApiClient;
    private readonly ISessionBrowserView _view;
    private string _playerDisplayName = string.Empty;

    private TaskCompletionSource<string?>? _choiceTcs;

    public SessionBrowserController(SessionBrowserModel model, ISessionBrowserView view, ISessionApiClient sessionApiClient)
    {
        _model = model;
        _view = view;
        _sessionApiClient = sessionApiClient;
    }

    public async Task<string?> PromptAsync(string playerDisplayName = "")
    {
        _playerDisplayName = playerDisplayName;
        List<Network.Messages.SessionListItem> sessions = await _sessionApiClient.ListSessionsAsync();
        _model.SetSessions(sessions);
        _view.Render(_model.Sessions, _model.SelectedIndex, _playerDisplayName);
        // Continuations run asynchronously, so completing the choice from ConfirmAsync does not
        // run the awaiting caller's code inline inside the input handler.
        _choiceTcs = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        return await _choiceTcs.Task;
    }

    /// <summary>
    /// Cancel makes the awaited prompt throw TaskCanceledException instead of returning null.
    /// </summary>
    public void Cancel() => _choiceTcs?.TrySetCanceled();

    public void MoveUp()
    {
        _model.MoveUp();
        _view.Render(_model.Sessions, _model.SelectedIndex, _playerDisplayName);
    }

    public void MoveDown()
    {
        _model.MoveDown();
        _view.Render(_model.Sessions, _model.SelectedIndex, _playerDisplayName);
    }

    public async Task RefreshAsync()
    {
        List<Network.Messages.SessionListItem> sessions = await _sessionApiClient.ListSessionsAsync();
        // A refresh replaces the list and so moves the cursor back to the top.
        _model.SetSessions(sessions);
        _view.Render(_model.Sessions, _model.SelectedIndex, _playerDisplayName);
    }

    public Task ConfirmAsync()
    {
        if (_choiceTcs is null) return Task.CompletedTask;
        // Confirming with an empty list does nothing, so the prompt keeps waiting.
        if (_model.Selected is null) return Task.CompletedTask;
        _view.Clear();
        _choiceTcs.TrySetResult(_model.Selected.SessionId);
        return Task.CompletedTask;
    }
}
