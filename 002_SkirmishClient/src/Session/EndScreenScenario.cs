/*
 * The four outcomes the end screen can show for a finished game.
 */
namespace Skirmish.Client.Session;

public enum EndScreenScenario
{
    PartyWiped,
    Victory,
    Defeat,
    AllEliminated
}
