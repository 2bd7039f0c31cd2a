namespace Skirmish.Client.Spectate;

/// <summary>
/// A living party member that a dead player can spectate.
/// </summary>
public class AlivePartyMember
{
    public string PlayerId { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
}
