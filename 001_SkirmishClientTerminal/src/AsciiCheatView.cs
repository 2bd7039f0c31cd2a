using Skirmish.Client.Cheats;

namespace Skirmish.Client.Terminal;

/// <summary>
/// Draws the cheat panel over the top left of the map: the page, then up to nine numbered cheats
/// with the state of each toggle.
/// </summary>
public sealed class AsciiCheatView : ICheatView
{
    private const int Top = 3;
    private const int Left = 2;
    private const int Width = 44;
    private int _rowsDrawn;

    public bool IsVisible { get; private set; }

    public void RenderCheatPanel(CheatModel model, int currentPage)
    {
        IsVisible = true;
        var pages = Math.Max(1, (model.AvailableCheats.Count + 8) / 9);
        var lines = new List<string> { $"CHEATS  (page {currentPage + 1}/{pages})", "" };
        var number = 1;
        foreach (var cheat in model.AvailableCheats.Skip(currentPage * 9).Take(9))
        {
            var state = !cheat.IsToggle ? ""
                : model.ToggleStates.TryGetValue(cheat.CheatId, out var on) && on ? " [ON]" : " [OFF]";
            lines.Add($"{number++}. {cheat.DisplayName}{state}");
        }
        lines.Add("");
        lines.Add("1-9: run   Tab/Q: close");

        // A shorter page blanks the rows the previous one used below it.
        for (int row = 0; row < Math.Max(lines.Count, _rowsDrawn); row++)
        {
            if (!AsciiScreenLayout.SafeSetCursor(Left, Top + row)) continue;
            Console.ForegroundColor = ConsoleColor.White;
            Console.BackgroundColor = row < lines.Count ? ConsoleColor.DarkBlue : ConsoleColor.Black;
            var text = row < lines.Count ? " " + lines[row] : "";
            Console.Write(text.Length < Width ? text.PadRight(Width) : text[..Width]);
        }
        Console.ResetColor();
        _rowsDrawn = lines.Count;
    }

    /// <summary>
    /// Blanks the panel; the map shows there again on its next redraw.
    /// </summary>
    public void HideCheatPanel()
    {
        IsVisible = false;
        for (int row = 0; row < _rowsDrawn; row++)
        {
            if (AsciiScreenLayout.SafeSetCursor(Left, Top + row))
                Console.Write(new string(' ', Width));
        }
        _rowsDrawn = 0;
    }
}
