namespace Skirmish.Client.Terminal;

/// <summary>
/// Draws a vertical list of menu items, one a row, with the selected one marked and coloured.
/// </summary>
public static class AsciiMenuWidget
{
    /// <summary>Returns the first row below the list.</summary>
    public static int Render(IReadOnlyList<string> items, int selected, int row, int column)
    {
        for (int i = 0; i < items.Count; i++)
        {
            AsciiScreenLayout.SafeSetCursor(column, row++);
            Console.ForegroundColor = i == selected ? ConsoleColor.Yellow : ConsoleColor.Gray;
            Console.Write(i == selected ? $"> {items[i]}" : $"  {items[i]}");
        }
        Console.ResetColor();
        return row;
    }
}
