/*
 * Shared string constants: class names, class resource-bar kinds, item ids, and lobby and session
 * status values. Every value is lowercase except the class names.
 */
namespace Skirmish.Client.Shared;

public static class Constants
{
    public static class ClassNames
    {
        public const string Warrior = "Warrior";
        public const string Rogue = "Rogue";
        public const string Wizard = "Wizard";

        /// <summary>
        /// Fixed order is Warrior, Rogue, Wizard. The elements of a static readonly array can still
        /// be reassigned, so treat it as read-only.
        /// </summary>
        public static readonly string[] All = [Warrior, Rogue, Wizard];
    }

    public static class ClassBarTypes
    {
        public const string Stamina = "stamina";
        public const string Energy = "energy";
        public const string Mana = "mana";
        /// <summary>
        /// None marks a class that has no resource bar.
        /// </summary>
        public const string None = "none";
    }

    public static class ItemIds
    {
        public const string ArtifactOfAscension = "artifact_of_ascension";
        public const string HealthPotion = "health_potion";
        public const string EnergyPotion = "energy_potion";
    }

    public static class LobbyStatuses
    {
        public const string Waiting = "waiting";
        public const string Launched = "launched";
        public const string Disbanded = "disbanded";
    }

    public static class SessionStatuses
    {
        public const string Open = "open";
        public const string Closing = "closing";
        public const string Ended = "ended";
    }
}
