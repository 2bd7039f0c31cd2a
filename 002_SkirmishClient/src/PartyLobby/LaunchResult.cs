/*
 * Immutable pair of session id and player token produced when a lobby launch completes.
 */
namespace Skirmish.Client.PartyLobby;

public class LaunchResult
{
    public string SessionId { get; }
    public string Token     { get; }

    public LaunchResult(string sessionId, string token)
    {
        SessionId = sessionId;
        Token     = token;
    }
}
