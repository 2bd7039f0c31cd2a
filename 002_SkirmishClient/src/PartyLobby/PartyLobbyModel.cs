/*
 * Holds the client-side view of one lobby: server fields are replaced wholesale by Apply, while
 * the own player id and the two menu cursors are local-only. IsLeader is derived at Apply time
 * from the stored own id.
 */
using System.Collections.Generic;
using static Skirmish.Client.Shared.Constants;

namespace Skirmish.Client.PartyLobby;

public class PartyLobbyModel
{
    public string Code          { get; private set; } = string.Empty;
    public string OwnPlayerId   { get; private set; } = string.Empty;
    public string Status        { get; private set; } = string.Empty;
    public bool   IsLeader      { get; private set; }
    public bool   IsOpen        { get; private set; }
    public List<LobbyMember> Members { get; private set; } = new List<LobbyMember>();
    public string? SessionId    { get; private set; }
    public Dictionary<string, string>? PlayerTokens { get; private set; }
    public int ClassSelectionIndex { get; private set; } = 0;
    public int JoinMethodIndex { get; private set; } = 0;

    // Two-option menu: 0 = join by code, 1 = random lobby. Wraps.
    public void MoveJoinMethodUp()
    {
        // Adding 2 before the modulo avoids a negative result: from 0, (0 - 1 + 2) % 2 = 1.
        JoinMethodIndex = (JoinMethodIndex - 1 + 2) % 2;
    }

    public void MoveJoinMethodDown()
    {
        JoinMethodIndex = (JoinMethodIndex + 1) % 2;
    }

    /// <summary>
    /// Wraps over the classes in ClassNames.All: with three, moving up from 0 gives 2.
    /// </summary>
    public void MoveClassUp()
    {
        ClassSelectionIndex = (ClassSelectionIndex - 1 + ClassNames.All.Length) % ClassNames.All.Length;
    }

    public void MoveClassDown()
    {
        // From the last class, moving down wraps back to 0.
        ClassSelectionIndex = (ClassSelectionIndex + 1) % ClassNames.All.Length;
    }

    public void SetOwnPlayerId(string playerId)
    {
        OwnPlayerId = playerId;
    }

    public void Apply(LobbyDto dto)
    {
        Code          = dto.Code;
        // Recomputed on every Apply, so a change of leader on the server is picked up on the next
        // snapshot.
        IsLeader      = dto.LeaderPlayerId == OwnPlayerId;
        IsOpen        = dto.IsOpen;
        Status        = dto.Status;
        SessionId     = dto.SessionId;
        // The member list is replaced by the snapshot's list, not merged.
        Members       = dto.Members;
        PlayerTokens  = dto.PlayerTokens;
    }
}
