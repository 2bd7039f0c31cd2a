/*
 * Holds the menu's fixed option order, a wrapping cursor into it, and the player name shown.
 */
namespace Skirmish.Client.MainMenu;

public class MainMenuModel
{
    public static readonly IReadOnlyList<MenuOption> Options =
    [
        MenuOption.SoloPlay,
        MenuOption.CreateParty,
        MenuOption.JoinParty,
        MenuOption.ChangeName,
        MenuOption.Quit,
    ];

    public int SelectedIndex { get; private set; }
    public string PlayerDisplayName { get; private set; }

    public MenuOption SelectedOption => Options[SelectedIndex];

    public MainMenuModel(string playerDisplayName)
    {
        PlayerDisplayName = playerDisplayName;
        SelectedIndex = 0;
    }

    public void MoveUp()
    {
        // Adding Count keeps the value non-negative: from 0, (0 - 1 + 5) % 5 = 4, which selects
        // Quit.
        SelectedIndex = (SelectedIndex - 1 + Options.Count) % Options.Count;
    }

    public void MoveDown()
    {
        // From the last index, (4 + 1) % 5 = 0 wraps back to SoloPlay.
        SelectedIndex = (SelectedIndex + 1) % Options.Count;
    }

    public void UpdateDisplayName(string name)
    {
        PlayerDisplayName = name;
    }
}
