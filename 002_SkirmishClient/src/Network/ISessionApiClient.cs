/*
 * Session calls: list sessions, join one with a party name and class picks, and leave by session
 * and party id.
 */
using Skirmish.Client.Network.Messages;
using ClassSel = Skirmish.Client.Network.Messages.ClassSelection;

namespace Skirmish.Client.Network;

public interface ISessionApiClient
{
    Task<JoinSessionResponse> JoinSessionAsync(string sessionId, string partyName, IList<ClassSel> classSelections);
    Task<List<SessionListItem>> ListSessionsAsync();
    Task LeaveSessionAsync(string sessionId, string partyId);
}
