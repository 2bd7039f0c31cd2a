/*
 * Runs the main menu from player input to a chosen option. PromptAsync draws the model and hands
 * back a pending task; the move methods shift the model's cursor and redraw; SelectOption clears
 * the view and completes that task with the highlighted option, and Cancel cancels it.
 * PromptChangeName saves a new name through the profile and copies it into the model.
 */
using Skirmish.Client.Shared;

namespace Skirmish.Client.MainMenu;

public class MainMenuController
{
    private readonly MainMenuModel _model;
    private readonly IMainMenuView _view;
    private readonly PlayerProfile _playerProfile;
    private readonly string _baseDirectory;

    /// <summary>
    /// Stays null until PromptAsync runs and is replaced by each later call.
    /// </summary>
    private TaskCompletionSource<MenuOption>? _choiceTcs;

    public MainMenuController(MainMenuModel model, IMainMenuView view, PlayerProfile playerProfile, string baseDirectory)
    {
        _model = model;
        _view = view;
        _playerProfile = playerProfile;
        _baseDirectory = baseDirectory;
    }

    /// <summary>
    /// Draws the main menu and returns a task that completes when the player makes a selection.
    /// </summary>
    public Task<MenuOption> PromptAsync()
    {
        _view.Render(_model);
        // Awaiters' continuations run asynchronously rather than inline inside SelectOption or
        // Cancel.
        _choiceTcs = new TaskCompletionSource<MenuOption>(TaskCreationOptions.RunContinuationsAsynchronously);
        return _choiceTcs.Task;
    }

    public void MoveUp()
    {
        _model.MoveUp();
        _view.Render(_model);
    }

    public void MoveDown()
    {
        _model.MoveDown();
        _view.Render(_model);
    }

    public void SelectOption()
    {
        // Input that arrives before any prompt is ignored.
        if (_choiceTcs is null) return;

        var option = _model.SelectedOption;
        _view.Clear();
        // TrySetResult ignores a second selection on an already completed task instead of
        // throwing.
        _choiceTcs.TrySetResult(option);
    }

    public void Cancel()
    {
        _choiceTcs?.TrySetCanceled();
    }

    public void PromptChangeName()
    {
        var newName = _view.PromptForName(_playerProfile.DisplayName);
        if (newName is not null)
        {
            _playerProfile.SetDisplayName(newName, _baseDirectory);
            _model.UpdateDisplayName(_playerProfile.DisplayName);
        }
    }
}
