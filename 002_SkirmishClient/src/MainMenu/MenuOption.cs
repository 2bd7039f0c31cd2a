/*
 * Main menu choices, from solo play and party setup to renaming and quitting.
 */
namespace Skirmish.Client.MainMenu;

public enum MenuOption
{
    SoloPlay,
    CreateParty,
    JoinParty,
    ChangeName,
    Quit
}
