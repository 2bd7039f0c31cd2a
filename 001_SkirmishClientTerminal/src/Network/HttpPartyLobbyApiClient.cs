/*
 * Sends each lobby action to its route under api/lobbies, with the lobby code escaped into the
 * path and a small anonymous object as the body. Every response passes through
 * HttpSessionApiClient.EnsureSuccessAsync, so a failure status becomes a SessionApiException with
 * the server's text. The two calls that read through ReadLobbyOrNullAsync turn 404 into null
 * first.
 */
using System.Net;
using System.Net.Http.Json;
using Skirmish.Client.PartyLobby;

namespace Skirmish.Client.Terminal.Network;

/// <summary>
/// The lobby routes of the game server's HTTP API, in camelCase JSON. A lookup that finds no lobby
/// gives null; any other refusal throws SessionApiException.
/// </summary>
public sealed class HttpPartyLobbyApiClient : IPartyLobbyApiClient
{
    /// <summary>
    /// The relative paths below need this client to carry a base address.
    /// </summary>
    private readonly HttpClient _http;

    public HttpPartyLobbyApiClient(HttpClient http)
    {
        _http = http;
    }

    public async Task<CreateLobbyResponse> CreateLobbyAsync(string playerId, string displayName)
    {
        var response = await HttpSessionApiClient.EnsureSuccessAsync(
            await _http.PostAsJsonAsync("api/lobbies", new { playerId, displayName }));
        return (await response.Content.ReadFromJsonAsync<CreateLobbyResponse>())!;
    }

    public async Task<LobbyDto?> GetLobbyAsync(string code) =>
        await ReadLobbyOrNullAsync(await _http.GetAsync(LobbyPath(code, "")));

    public Task JoinLobbyAsync(string code, string playerId, string displayName) =>
        PostAsync(LobbyPath(code, "/join"), new { playerId, displayName });

    public Task LeaveLobbyAsync(string code, string playerId) =>
        PostAsync(LobbyPath(code, "/leave"), new { playerId });

    public Task SetClassAsync(string code, string playerId, string chosenClass) =>
        PostAsync(LobbyPath(code, "/class"), new { playerId, chosenClass });

    /// <summary>
    /// The leader's id goes out under the same playerId key the other routes use.
    /// </summary>
    public Task SetOpenAsync(string code, string leaderPlayerId, bool isOpen) =>
        PostAsync(LobbyPath(code, "/open"), new { playerId = leaderPlayerId, isOpen });

    public async Task<LobbyDto?> LaunchAsync(string code, string leaderPlayerId, string? sessionId = null)
    {
        var response = await HttpSessionApiClient.EnsureSuccessAsync(
            await _http.PostAsJsonAsync(LobbyPath(code, "/launch"), new { playerId = leaderPlayerId, sessionId }));
        // Unlike the lookup routes, a 404 from launch throws rather than giving null.
        return await response.Content.ReadFromJsonAsync<LobbyDto>();
    }

    /// <summary>
    /// A 404 from the random route means no lobby was found and gives null.
    /// </summary>
    public async Task<LobbyDto?> JoinRandomLobbyAsync(string playerId, string displayName) =>
        await ReadLobbyOrNullAsync(await _http.PostAsJsonAsync("api/lobbies/random", new { playerId, displayName }));

    /// <summary>
    /// Escaping keeps a code from changing the route: code ab/c becomes api/lobbies/ab%2Fc/join for
    /// the join action.
    /// </summary>
    private static string LobbyPath(string code, string action) => $"api/lobbies/{Uri.EscapeDataString(code)}{action}";

    private async Task PostAsync(string path, object body) =>
        await HttpSessionApiClient.EnsureSuccessAsync(await _http.PostAsJsonAsync(path, body));

    private static async Task<LobbyDto?> ReadLobbyOrNullAsync(HttpResponseMessage response)
    {
        // Checked before EnsureSuccessAsync, which would otherwise throw on 404.
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        await HttpSessionApiClient.EnsureSuccessAsync(response);
        return await response.Content.ReadFromJsonAsync<LobbyDto>();
    }
}
