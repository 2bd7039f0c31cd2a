namespace Skirmish.Client.Network.Messages;

/// <summary>Session list item.</summary>
public record SessionListItem(string SessionId, int PartyCount, int MaxParties, string Status);
