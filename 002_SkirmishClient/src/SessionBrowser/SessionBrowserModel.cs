/*
 * Holds the session list and a cursor that wraps at both ends. Replacing the list resets the
 * cursor to 0, and an empty list makes Selected null.
 */
using Skirmish.Client.Network.Messages;

namespace Skirmish.Client.SessionBrowser;

public class SessionBrowserModel
{
    private List<SessionListItem> _sessions = new();

    public IReadOnlyList<SessionListItem> Sessions => _sessions;

    public int SelectedIndex { get; private set; }

    public SessionListItem? Selected => _sessions.Count > 0 ? _sessions[SelectedIndex] : null;

    public void SetSessions(List<SessionListItem> sessions)
    {
        _sessions = sessions;
        SelectedIndex = 0;
    }

    public void MoveUp()
    {
        if (_sessions.Count == 0) return;
        // Moving up from 0 in a 3-item list gives (0 - 1 + 3) % 3 = 2; adding Count keeps the
        // result non-negative.
        SelectedIndex = (SelectedIndex - 1 + _sessions.Count) % _sessions.Count;
    }

    public void MoveDown()
    {
        if (_sessions.Count == 0) return;
        SelectedIndex = (SelectedIndex + 1) % _sessions.Count;
    }
}
