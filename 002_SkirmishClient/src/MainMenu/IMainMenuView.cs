/*
 * Draws and clears the main menu, and asks the player for a new name given the current one.
 */
namespace Skirmish.Client.MainMenu;

public interface IMainMenuView
{
    void Render(MainMenuModel model);
    void Clear();
    string PromptForName(string currentName);
}
