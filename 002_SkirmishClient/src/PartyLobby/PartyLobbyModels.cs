/*
 * Plain data shapes for a party lobby: a lobby record holding its code, leader, members, status,
 * an open flag, an optional session id and an optional per-player token map, plus a member record
 * fixed at construction. CreateLobbyResponse adds nothing to the lobby record.
 */
namespace Skirmish.Client.PartyLobby;

public class CreateLobbyResponse : LobbyDto
{
}

public class LobbyDto
{
    public string LobbyCode { get; set; } = string.Empty;

    /// <summary>
    /// Code and LobbyCode share one backing value, so setting either one changes both.
    /// </summary>
    public string Code
    {
        get => LobbyCode;
        set => LobbyCode = value;
    }

    public string LeaderPlayerId { get; set; } = string.Empty;
    public List<LobbyMember> Members { get; set; } = new();
    public string Status { get; set; } = string.Empty;
    public bool IsOpen { get; set; }
    public string? SessionId { get; set; }
    public Dictionary<string, string>? PlayerTokens { get; set; }
}

public class LobbyMember
{
    public LobbyMember(string playerId, string displayName, string chosenClass)
    {
        PlayerId = playerId;
        DisplayName = displayName;
        ChosenClass = chosenClass;
    }

    public string PlayerId { get; }
    public string DisplayName { get; }
    public string ChosenClass { get; }
}
