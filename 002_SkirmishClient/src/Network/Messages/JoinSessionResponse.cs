/*
 * Holds a join-session reply: a party ID plus one token per player ID.
 */
using System.Collections.Generic;

namespace Skirmish.Client.Network.Messages;

public record PlayerTokenDto(string PlayerId, string Token);

public record JoinSessionResponse(string PartyId, List<PlayerTokenDto> PlayerTokens);
