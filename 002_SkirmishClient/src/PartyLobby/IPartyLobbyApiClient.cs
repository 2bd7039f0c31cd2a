/*
 * Party lobby calls keyed by lobby code and player id: create, fetch, join, leave, pick a class,
 * open or close, launch, or join a random lobby.
 */
namespace Skirmish.Client.PartyLobby;

public interface IPartyLobbyApiClient
{
    Task<CreateLobbyResponse> CreateLobbyAsync(string playerId, string displayName);
    Task<LobbyDto?> GetLobbyAsync(string code);
    Task JoinLobbyAsync(string code, string playerId, string displayName);
    Task LeaveLobbyAsync(string code, string playerId);
    Task SetClassAsync(string code, string playerId, string chosenClass);
    /// <summary>
    /// Opening, closing and launching take the leader's id.
    /// </summary>
    Task SetOpenAsync(string code, string leaderPlayerId, bool isOpen);
    Task<LobbyDto?> LaunchAsync(string code, string leaderPlayerId, string? sessionId = null);
    Task<LobbyDto?> JoinRandomLobbyAsync(string playerId, string displayName);
}
