/*
 * Turns class choice into an awaitable: PromptAsync resets the model, draws the list and returns a
 * task that completes when Confirm or SelectByIndex picks a class, or is canceled by Cancel.
 * Cursor moves redraw with the display name stored at prompt time. Confirm and SelectByIndex do
 * nothing until a prompt has been started.
 */
namespace Skirmish.Client.ClassSelection;

public class ClassSelectionController
{
    private readonly ClassSelectionModel _model;
    private readonly IClassSelectionView _view;

    private TaskCompletionSource<string>? _choiceTcs;
    private string _playerDisplayName = string.Empty;

    public ClassSelectionController(ClassSelectionModel model, IClassSelectionView view)
    {
        _model = model;
        _view = view;
    }

    public Task<string> PromptAsync(string playerDisplayName = "")
    {
        _playerDisplayName = playerDisplayName;
        _model.ResetSelection();
        _view.Render(ClassSelectionModel.AvailableClasses, _model.SelectedIndex, _playerDisplayName);

        // RunContinuationsAsynchronously stops code awaiting the task from running inline inside
        // the Confirm or SelectByIndex call that completes it. Each prompt gets a fresh source,
        // and an older one still pending is dropped without being completed.
        _choiceTcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        return _choiceTcs.Task;
    }

    public void Cancel() => _choiceTcs?.TrySetCanceled();

    public void MoveUp()
    {
        _model.MoveUp();
        _view.Render(ClassSelectionModel.AvailableClasses, _model.SelectedIndex, _playerDisplayName);
    }

    public void MoveDown()
    {
        _model.MoveDown();
        _view.Render(ClassSelectionModel.AvailableClasses, _model.SelectedIndex, _playerDisplayName);
    }

    public void Confirm()
    {
        if (_choiceTcs is null) return;

        var selected = ClassSelectionModel.AvailableClasses[_model.SelectedIndex];
        _model.Select(selected);
        _view.Clear();
        // TrySetResult rather than SetResult, so a second confirm, or a confirm after Cancel,
        // leaves the task as it was instead of throwing.
        _choiceTcs.TrySetResult(selected);
    }

    /// <summary>Press a number key (1-based) to immediately select that class.</summary>
    public void SelectByIndex(int oneBasedIndex)
    {
        if (_choiceTcs is null) return;
        // With three classes, keys 1–3 map to list indices 0–2, and 0 or 4 are ignored without
        // touching the model or view.
        if (oneBasedIndex < 1 || oneBasedIndex > ClassSelectionModel.AvailableClasses.Count) return;

        var selected = ClassSelectionModel.AvailableClasses[oneBasedIndex - 1];
        _model.Select(selected);
        _view.Clear();
        _choiceTcs.TrySetResult(selected);
    }
}
