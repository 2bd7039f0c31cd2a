/*
 * Draws the spectator banner over the top three console rows: a death-stats line, a line with the
 * spectate target, its place in the target list and key hints, and a separator. Clear blanks only
 * those three rows, not the whole screen. Both methods treat a window width of zero as 80 and
 * swallow console errors.
 */
using Skirmish.Client.Session;
using Skirmish.Client.Spectate;

namespace Skirmish.Client.Terminal;

public sealed class AsciiSpectateView : ISpectateView
{
    public void RenderSpectateBanner(DeathModel stats, string targetName, int targetIndex, int totalTargets)
    {
        try
        {
            int width = Console.WindowWidth > 0 ? Console.WindowWidth : 80;

            // Row 0 — death stats line (dark red)
            Console.SetCursorPosition(0, 0);
            Console.ForegroundColor = ConsoleColor.DarkRed;
            Console.Write(BuildStatLine(stats, width).PadRight(width));

            // Row 1 — spectate target line (cyan)
            Console.SetCursorPosition(0, 1);
            Console.ForegroundColor = ConsoleColor.Cyan;
            var bannerLine = $"SPECTATING: {targetName}  ({targetIndex}/{totalTargets})  [Tab] next  [Shift+Tab] prev  [Enter/Esc] exit";
            // Each banner row is cut or padded to the full width, so text left from the previous
            // target is overwritten.
            Console.Write(bannerLine.Length > width ? bannerLine[..width] : bannerLine.PadRight(width));

            // Row 2 — separator
            Console.SetCursorPosition(0, 2);
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write(new string('─', width));

            Console.ResetColor();
        }
        catch { }
    }

    public void Clear()
    {
        try
        {
            int width = Console.WindowWidth > 0 ? Console.WindowWidth : 80;
            var blank = new string(' ', width);
            for (int row = 0; row < 3; row++)
            {
                Console.SetCursorPosition(0, row);
                Console.Write(blank);
            }
        }
        catch { }
    }

    // ── Private ───────────────────────────────────────────────────────────────

    private static string BuildStatLine(DeathModel? stats, int width)
    {
        // Without stats only "YOU DIED" is shown.
        if (stats?.Stats is not { } s) return "YOU DIED";
        // Survival ticks become minutes and seconds at 20 per second: 1250 ticks is 62 seconds,
        // printed "1m02s".
        int totalSeconds = s.SurvivalTicks / 20;
        int minutes = totalSeconds / 60;
        int seconds = totalSeconds % 60;
        string survived = $"{minutes}m{seconds:D2}s";
        string line = $"YOU DIED | Kills: {s.MonstersKilled} | Depth: {s.MaxDepthReached} | Lvl: {s.FinalLevel} | Survived: {survived}";
        return line.Length <= width ? line : line[..width];
    }
}
