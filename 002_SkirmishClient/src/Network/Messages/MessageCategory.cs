/*
 * Categories for game log messages, such as combat, kills, loot, XP and system notices.
 */
namespace Skirmish.Client.Network.Messages;

public enum MessageCategory
{
    Combat,
    Kill,
    Xp,
    LevelUp,
    Loot,
    Party,
    System,
    Pickup,
    Gold
}
