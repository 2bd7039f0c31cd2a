/*
 * Draws the class choice screen: header, prompt, the class list with the selected entry marked,
 * and key hints whose number range follows the class count.
 */
using Skirmish.Client.ClassSelection;

namespace Skirmish.Client.Terminal;

public sealed class AsciiClassSelectionView : IClassSelectionView
{
    public void Render(IReadOnlyList<string> classes, int selectedIndex, string playerDisplayName)
    {
        // The count passed matches the rows written below it: prompt, gap, one per class, gap and
        // hints.
        int y = AsciiScreenLayout.RenderHeader(playerDisplayName, classes.Count + 4);

        AsciiScreenLayout.SafeSetCursor(6, y++);
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write("Choose your class:");
        Console.ResetColor();
        y++;
        y = AsciiMenuWidget.Render(classes, selectedIndex, y, 6);
        y++;
        AsciiScreenLayout.RenderKeyHints($"W/S: navigate   Enter: select   1-{classes.Count}: pick   ESC: back", y);
    }

    public void Clear() => Console.Clear();
}
