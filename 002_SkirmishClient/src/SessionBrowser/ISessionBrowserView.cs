/*
 * Draws the session list with one selected row and the player's name, or clears it.
 */
using Skirmish.Client.Network.Messages;

namespace Skirmish.Client.SessionBrowser;

public interface ISessionBrowserView
{
    void Render(IReadOnlyList<SessionListItem> sessions, int selectedIndex, string playerDisplayName);
    void Clear();
}
