/*
 * One player's selectable viewpoint in a replay set, holding the id, class and display name read
 * from that player's replay header.
 */
namespace Skirmish.Client.Replay;

public sealed class ReplayPerspective
{
    public string PlayerId { get; }
    public string PlayerClass { get; }
    public string DisplayName { get; }

    public ReplayPerspective(string playerId, string playerClass, string displayName)
    {
        PlayerId = playerId;
        PlayerClass = playerClass;
        DisplayName = displayName;
    }
}
