/*
 * Lobby screens: a picker between joining by code and a random party, the lobby itself, and an
 * async prompt for a code.
 */
namespace Skirmish.Client.PartyLobby;

public enum JoinMethod { JoinByCode, RandomParty }

public interface IPartyLobbyView
{
    void RenderLobby(PartyLobbyModel model, string playerDisplayName);
    void RenderJoinMethodSelection(int selectedIndex, string playerDisplayName);
    Task<string> PromptForCodeAsync();
    void Clear();
}
