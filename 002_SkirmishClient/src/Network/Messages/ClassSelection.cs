/*
 * Carries a player's chosen class and an optional display name.
 */
using MessagePack;

namespace Skirmish.Client.Network.Messages;

public record ClassSelection(string PlayerId, string Class, string? DisplayName = null);
