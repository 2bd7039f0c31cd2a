using Skirmish.Client.MainMenu;

namespace Skirmish.Client.Terminal;

public sealed class AsciiMainMenuView : IMainMenuView
{
    /// <summary>
    /// Labels in the order of MainMenuModel.Options.
    /// </summary>
    private static readonly IReadOnlyList<string> OptionNames =
        new[] { "Solo Play", "Create Party", "Join Party", "Change Name", "Quit" };

    public void Render(MainMenuModel model)
    {
        int y = AsciiScreenLayout.RenderHeader(model.PlayerDisplayName, OptionNames.Count + 2);
        y = AsciiMenuWidget.Render(OptionNames, model.SelectedIndex, y, 6);
        y++;
        AsciiScreenLayout.RenderKeyHints("W/S: navigate   Enter: select   Q: quit", y);
    }

    public void Clear() => Console.Clear();

    /// <summary>
    /// Shows the current name in the prompt; a blank entry gives null, which keeps it.
    /// </summary>
    public string? PromptForName(string currentName)
    {
        int y = AsciiScreenLayout.RenderHeader(currentName, 2);
        AsciiScreenLayout.SafeSetCursor(6, y);
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write($"Enter your name (blank keeps \"{currentName}\"): ");
        Console.ResetColor();
        Console.CursorVisible = true;
        var name = Console.ReadLine();
        Console.CursorVisible = false;
        return string.IsNullOrWhiteSpace(name) ? null : name;
    }
}
