/*
 * Mutable state that the replay control view renders: pause flag, tick progress, speed, completion
 * flag, the followed player's name and class, and the perspectives to choose from.
 */
namespace Skirmish.Client.Replay;

public sealed class ReplayControlModel
{
    public bool IsPaused { get; set; }
    public int CurrentTick { get; set; }
    public int TotalTicks { get; set; }
    public float CurrentSpeed { get; set; } = 1.0f;
    public bool PlaybackComplete { get; set; }
    public string CurrentPlayerName { get; set; } = "";
    public string CurrentPlayerClass { get; set; } = "";
    public IReadOnlyList<ReplayPerspective> AvailablePerspectives { get; set; } = [];
}
