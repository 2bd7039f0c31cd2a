/*
 * Subscribes to the logger and repaints the bottom console row with each new entry's message,
 * padded or cut to one less than the window width.
 */
using Skirmish.Client.Shared.Logging;

namespace Skirmish.Client.Terminal;

/// <summary>
/// Shows the message of the newest log entry on the bottom console row.
/// </summary>
public sealed class AsciiLogView
{
    public AsciiLogView(GameLogger logger)
    {
        logger.OnEntry += Render;
    }

    private static void Render(LogEntry entry)
    {
        // The handler runs on whichever thread logged, so the shared lock keeps its cursor moves
        // from interleaving with other views.
        lock (AsciiScreenLayout.DrawLock)
        {
            try
            {
                int width = Console.WindowWidth;
                Console.SetCursorPosition(0, Console.WindowHeight - 1);
                Console.ForegroundColor = ConsoleColor.DarkGray;
                // An 80-column window always gets 79 characters here.
                var text = entry.Message.Length < width ? entry.Message.PadRight(width - 1) : entry.Message[..(width - 1)];
                Console.Write(text);
                Console.ResetColor();
            }
            catch { }
        }
    }
}
