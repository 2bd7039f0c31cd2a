/*
 * Client screens and phases, from lobby and menus through play, spectating and the end screen.
 */
namespace Skirmish.Client.Session;

public enum GameState
{
    Lobby,
    MainMenu,
    PartyLobby,
    JoinMethodSelection,
    ClassSelection,
    SessionBrowser,
    Playing,
    Spectating,
    EndScreen
}
