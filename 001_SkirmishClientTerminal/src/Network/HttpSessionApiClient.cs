/*
 * Lists, joins and leaves game sessions over HTTP, and holds the status check that both API
 * clients use to turn a failed response into a SessionApiException. Session ids are escaped into
 * the path and the bodies are anonymous objects.
 */
using System.Net.Http.Json;
using Skirmish.Client.Network;
using Skirmish.Client.Network.Messages;
using ClassSel = Skirmish.Client.Network.Messages.ClassSelection;

namespace Skirmish.Client.Terminal.Network;

/// <summary>
/// The session routes of the game server's HTTP API, in camelCase JSON.
/// </summary>
public sealed class HttpSessionApiClient : ISessionApiClient
{
    private readonly HttpClient _http;

    public HttpSessionApiClient(HttpClient http)
    {
        _http = http;
    }

    public async Task<List<SessionListItem>> ListSessionsAsync()
    {
        var response = await EnsureSuccessAsync(await _http.GetAsync("api/sessions"));
        // A JSON null body gives an empty list rather than null.
        return await response.Content.ReadFromJsonAsync<List<SessionListItem>>() ?? new();
    }

    public async Task<JoinSessionResponse> JoinSessionAsync(string sessionId, string partyName, IList<ClassSel> classSelections)
    {
        var response = await EnsureSuccessAsync(await _http.PostAsJsonAsync(
            $"api/sessions/{Uri.EscapeDataString(sessionId)}/join", new { partyName, classSelections }));
        return (await response.Content.ReadFromJsonAsync<JoinSessionResponse>())!;
    }

    public async Task LeaveSessionAsync(string sessionId, string partyId)
    {
        await EnsureSuccessAsync(await _http.PostAsJsonAsync(
            $"api/sessions/{Uri.EscapeDataString(sessionId)}/leave", new { partyId }));
    }

    /// <summary>
    /// A refusal carries the status and the server's plain-text reason, which the client shows.
    /// </summary>
    internal static async Task<HttpResponseMessage> EnsureSuccessAsync(HttpResponseMessage response)
    {
        // Any non-success status throws, 404 included, so callers that expect a 404 must check for
        // it first, as the lobby client does; on success the same response is returned for
        // reading.
        if (!response.IsSuccessStatusCode)
            throw new SessionApiException((int)response.StatusCode, await response.Content.ReadAsStringAsync());
        return response;
    }
}
