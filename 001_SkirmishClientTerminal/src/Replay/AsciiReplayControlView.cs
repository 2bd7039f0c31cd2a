/*
 * Builds one status line from the replay model, with playback state, tick progress, speed and key
 * hints, and writes it over the bottom row under the shared draw lock.
 */
using Skirmish.Client.Replay;

namespace Skirmish.Client.Terminal.Replay;

/// <summary>
/// Draws the replay control line on the bottom console row.
/// </summary>
public sealed class AsciiReplayControlView : IReplayControlView
{
    public void Render(ReplayControlModel model)
    {
        lock (AsciiScreenLayout.DrawLock)
        {
            try
            {
                int width = Console.WindowWidth;
                // Complete is checked first, so a finished replay never shows PAUSED.
                var state = model.PlaybackComplete ? "COMPLETE" : model.IsPaused ? "PAUSED" : "PLAYING";
                // The Tab hint appears only when there is more than one player to switch to.
                var tab = model.AvailablePerspectives.Count > 1 ? "  Tab: next player" : "";
                // The 0.## format prints a speed of 1.5 as 1.5x and 2 as 2x.
                var line = $"REPLAY {model.CurrentPlayerName} ({model.CurrentPlayerClass})  tick {model.CurrentTick}/{model.TotalTicks}  " +
                           $"{model.CurrentSpeed:0.##}x  {state}  P: pause  1-4: speed{tab}  Q/Esc: exit";
                Console.SetCursorPosition(0, Console.WindowHeight - 1);
                Console.ForegroundColor = ConsoleColor.Cyan;
                Console.Write(line.Length < width ? line.PadRight(width - 1) : line[..(width - 1)]);
                Console.ResetColor();
            }
            catch { }
        }
    }
}
