/*
 * Turns replay key presses into playback commands and keeps the control model in step with the
 * replay client. Keys toggle pause, pick one of four speed presets, or cycle the perspective when
 * a session manager exists. Progress and completion events from the client also update the model.
 * Every change is followed by a render of the whole model.
 */
namespace Skirmish.Client.Replay;

public sealed class ReplayController
{
    private readonly ReplayNetworkClient _networkClient;
    private readonly ReplaySessionManager? _sessionManager;
    private readonly ReplayControlModel _model;
    private readonly IReplayControlView _view;

    /// <summary>
    /// Keys 1 to 4 map to indexes 0 to 3, so pressing 3 plays at 2x.
    /// </summary>
    private static readonly float[] SpeedPresets = [0.5f, 1f, 2f, 4f];

    public ReplayController(
        ReplayNetworkClient networkClient,
        ReplaySessionManager? sessionManager,
        ReplayControlModel model,
        IReplayControlView view)
    {
        _networkClient = networkClient;
        _sessionManager = sessionManager;
        _model = model;
        _view = view;

        // These events are raised from the client's playback loop, which runs as a thread-pool
        // task, so these handlers render from that thread.
        _networkClient.OnPlaybackProgress += HandleProgress;
        _networkClient.OnPlaybackComplete += HandleComplete;

        if (sessionManager is not null)
            _model.AvailablePerspectives = sessionManager.Perspectives;
    }

    public void HandleInput(string key)
    {
        switch (key)
        {
            case "P" or "p":
                _networkClient.TogglePause();
                // The flag is read back from the client after the toggle rather than flipped
                // locally, so model and client cannot disagree.
                _model.IsPaused = _networkClient.IsPaused;
                _view.Render(_model);
                break;
            case "1":
                SetSpeed(0);
                break;
            case "2":
                SetSpeed(1);
                break;
            case "3":
                SetSpeed(2);
                break;
            case "4":
                SetSpeed(3);
                break;
            case "Tab":
                // Without a session manager, Tab does nothing.
                if (_sessionManager is not null)
                {
                    _sessionManager.SwitchToNext();
                    UpdateCurrentPerspective();
                    _view.Render(_model);
                }
                break;
        }
    }

    private void SetSpeed(int presetIndex)
    {
        // Indexes outside the four presets are ignored. The client also clamps the value to the
        // range 0.25 to 4.
        if (presetIndex < 0 || presetIndex >= SpeedPresets.Length) return;
        _networkClient.SetSpeed(SpeedPresets[presetIndex]);
        _model.CurrentSpeed = SpeedPresets[presetIndex];
        _view.Render(_model);
    }

    private void HandleProgress(int currentTick, int totalTicks)
    {
        _model.CurrentTick = currentTick;
        _model.TotalTicks = totalTicks;
        _view.Render(_model);
    }

    private void HandleComplete()
    {
        _model.PlaybackComplete = true;
        _view.Render(_model);
    }

    private void UpdateCurrentPerspective()
    {
        // Before the first switch CurrentPlayer is null, so the name and class stay empty.
        if (_sessionManager?.CurrentPlayer is null)
            return;
        foreach (var p in _sessionManager.Perspectives)
        {
            if (p.PlayerId == _sessionManager.CurrentPlayer)
            {
                _model.CurrentPlayerName = p.DisplayName;
                _model.CurrentPlayerClass = p.PlayerClass;
                return;
            }
        }
    }
}
