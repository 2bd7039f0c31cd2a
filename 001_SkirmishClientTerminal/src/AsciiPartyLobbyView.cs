/*
 * Renders the party lobby and the join-method screen in the console, and reads a typed party code.
 * Each render method starts from AsciiScreenLayout.RenderHeader, which returns the first free row.
 * It then writes lines downward by advancing y, passes y through AsciiMenuWidget.Render and ends
 * with a key-hint row. The row count handed to the header equals the number of rows drawn below
 * it.
 */
using Skirmish.Client.PartyLobby;

namespace Skirmish.Client.Terminal;

public sealed class AsciiPartyLobbyView : IPartyLobbyView
{
    /// <summary>
    /// Listed in the order that the model's ClassSelectionIndex points into.
    /// </summary>
    private static readonly IReadOnlyList<string> ClassNames = new[] { "Warrior", "Rogue", "Wizard" };
    private static readonly IReadOnlyList<string> JoinMethodNames = new[] { "Enter Code", "Random Party" };

    public void RenderLobby(PartyLobbyModel model, string playerDisplayName)
    {
        // Eleven fixed rows plus one per member: code, status, blank, "Members:", the members,
        // blank, "Select class:", three class rows, blank and the hint row.
        int contentRowsBelow = model.Members.Count + 11;
        int y = AsciiScreenLayout.RenderHeader(playerDisplayName, contentRowsBelow);

        AsciiScreenLayout.SafeSetCursor(6, y++);
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.Write("Party Code: ");
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write(model.Code);
        Console.ResetColor();

        AsciiScreenLayout.SafeSetCursor(6, y++);
        Console.ForegroundColor = ConsoleColor.DarkGray;
        Console.Write($"Status: {(model.IsOpen ? "Open (accepting joins)" : "Closed")}");
        Console.ResetColor();
        y++;

        AsciiScreenLayout.SafeSetCursor(6, y++);
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write("Members:");
        Console.ResetColor();

        foreach (var member in model.Members)
        {
            AsciiScreenLayout.SafeSetCursor(8, y++);
            // The local player's entry is shown green and tagged "(you)"; a member with no chosen
            // class shows "No class".
            bool isSelf = member.PlayerId == model.OwnPlayerId;
            Console.ForegroundColor = isSelf ? ConsoleColor.Green : ConsoleColor.Gray;
            Console.Write(member.DisplayName ?? "");
            if (isSelf) { Console.ForegroundColor = ConsoleColor.DarkGray; Console.Write(" (you)"); }
            Console.ForegroundColor = ConsoleColor.Cyan;
            var className = string.IsNullOrEmpty(member.ChosenClass) ? "No class" : member.ChosenClass;
            Console.Write($"  [{className}]");
            Console.ResetColor();
        }
        y++;

        AsciiScreenLayout.SafeSetCursor(6, y++);
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write("Select class:");
        Console.ResetColor();
        y = AsciiMenuWidget.Render(ClassNames, model.ClassSelectionIndex, y, 16);
        y++;

        // Only the leader's hints list launching, toggling open and disbanding.
        if (model.IsLeader)
            AsciiScreenLayout.RenderKeyHints("W/S: select class   Enter: confirm class / launch   O: toggle open   ESC: disband", y);
        else
            AsciiScreenLayout.RenderKeyHints("W/S: select class   Enter: confirm class   ESC: leave lobby", y);
    }

    public void RenderJoinMethodSelection(int selectedIndex, string playerDisplayName)
    {
        // Six rows: title, blank, two menu entries, blank and hints.
        int y = AsciiScreenLayout.RenderHeader(playerDisplayName, contentRowsBelow: 6);

        AsciiScreenLayout.SafeSetCursor(6, y++);
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write("Join Party:");
        Console.ResetColor();
        y++;
        y = AsciiMenuWidget.Render(JoinMethodNames, selectedIndex, y, 16);
        y++;
        AsciiScreenLayout.RenderKeyHints("W/S: navigate   Enter: select   ESC: back", y);
    }

    public async Task<string?> PromptForCodeAsync()
    {
        Console.Clear();
        int y = AsciiLogoRenderer.Render(0);
        y++;
        AsciiScreenLayout.SafeSetCursor(6, y++);
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write("Enter party code (5 letters): ");
        Console.CursorVisible = true;
        // ReadLine runs on the thread pool so the awaiting caller isn't blocked; the cursor is
        // visible only while typing.
        var code = await Task.Run(() => Console.ReadLine());
        Console.CursorVisible = false;
        Console.Clear();
        // Blank or null input gives null; anything else is trimmed and upper-cased, so " abcde "
        // becomes "ABCDE".
        return string.IsNullOrWhiteSpace(code) ? null : code.Trim().ToUpperInvariant();
    }

    public void Clear() => Console.Clear();
}
