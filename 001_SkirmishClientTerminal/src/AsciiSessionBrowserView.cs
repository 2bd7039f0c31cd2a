/*
 * Draws the session browser under the shared header. It lists open sessions, cut to the rows the
 * window has room for, and adds a count of the rest. When there are none, it shows a refresh
 * prompt instead. AsciiMenuWidget draws the list from the given selected index.
 */
using Skirmish.Client.Network.Messages;
using Skirmish.Client.SessionBrowser;

namespace Skirmish.Client.Terminal;

public sealed class AsciiSessionBrowserView : ISessionBrowserView
{
    public void Render(IReadOnlyList<SessionListItem> sessions, int selectedIndex, string playerDisplayName)
    {
        // At least one row is reserved, so the empty-list message still gets space.
        int contentRowsBelow = Math.Max(sessions.Count, 1) + 7;
        int y = AsciiScreenLayout.RenderHeader(playerDisplayName, contentRowsBelow);

        AsciiScreenLayout.SafeSetCursor(6, y++);
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write("Session Browser");
        Console.ResetColor();
        y++;

        if (sessions.Count == 0)
        {
            AsciiScreenLayout.SafeSetCursor(6, y++);
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write("No open sessions found. Press R to refresh.");
            Console.ResetColor();
            y += 2;
            AsciiScreenLayout.RenderKeyHints("R: refresh   ESC: back", y);
            return;
        }

        int availableRows;
        // The rows left after the current row, keeping three below it; 20 when the height can't be
        // read, and never fewer than 1. With window height 40 and y at 25 this gives 12 rows, so
        // 15 sessions show 12 plus "... and 3 more".
        try { availableRows = Console.WindowHeight - y - 3; }
        catch { availableRows = 20; }
        if (availableRows < 1) availableRows = 1;
        int visibleCount = Math.Min(sessions.Count, availableRows);

        var lines = new List<string>();
        for (int i = 0; i < visibleCount; i++)
        {
            var s = sessions[i];
            // Only the first eight characters of each session id are shown.
            lines.Add($"{s.SessionId[..8]}...  parties: {s.PartyCount}/{s.MaxParties}  ({s.Status})");
        }
        y = AsciiMenuWidget.Render(lines, selectedIndex, y, 6);

        if (sessions.Count > visibleCount)
        {
            AsciiScreenLayout.SafeSetCursor(6, y++);
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write($"... and {sessions.Count - visibleCount} more");
            Console.ResetColor();
        }

        y += 2;
        AsciiScreenLayout.RenderKeyHints("W/S: navigate   Enter: join   R: refresh   ESC: back", y);
    }

    public void Clear() => Console.Clear();
}
