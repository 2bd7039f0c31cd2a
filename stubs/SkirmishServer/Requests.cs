using Skirmish.Client.Network.Messages;

namespace SkirmishServer;

// Stand-in for the game server: the JSON bodies of its HTTP routes.

public record JoinSessionRequest(string PartyName, List<ClassSelection> ClassSelections);

public record LeaveSessionRequest(string PartyId);

/// <summary>One body for every lobby route; each route reads the fields it needs.</summary>
public record LobbyRequest(string PlayerId, string? DisplayName, string? ChosenClass, bool IsOpen, string? SessionId);
