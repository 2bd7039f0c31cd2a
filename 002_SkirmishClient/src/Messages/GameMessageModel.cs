using Skirmish.Client.Network.Messages;

namespace Skirmish.Client.Messages;

public class GameMessageModel
{
    private readonly object _lock = new();
    private readonly List<GameMessage> _messages = new();
    private const int Capacity = 20;
    private const int DisplayLines = 3;

    public event Action? OnMessagesChanged;

    /// <summary>
    /// Appends messages to the internal list, trims to capacity, then fires OnMessagesChanged.
    /// </summary>
    public void AddMessages(List<GameMessage> messages)
    {
        lock (_lock)
        {
            _messages.AddRange(messages);
            // Only the oldest entries are dropped. For example, 18 stored plus 5 added makes 23,
            // so the first 3 are removed and the newest 20 stay.
            if (_messages.Count > Capacity)
                _messages.RemoveRange(0, _messages.Count - Capacity);
        }

        // The event is raised outside the lock, so a handler that calls GetDisplayMessages does
        // not run while the lock is held.
        OnMessagesChanged?.Invoke();
    }

    /// <summary>
    /// Returns the last <c>DisplayLines</c> (3) messages in order, oldest first.
    /// </summary>
    public List<GameMessage> GetDisplayMessages()
    {
        lock (_lock)
        {
            var start = Math.Max(0, _messages.Count - DisplayLines);
            // This returns a copy, so callers can iterate it while another thread adds messages.
            // With 2 stored it returns both, and with none it returns an empty list.
            return _messages.GetRange(start, _messages.Count - start);
        }
    }

    /// <summary>Clears all messages and fires OnMessagesChanged.</summary>
    public void Clear()
    {
        lock (_lock)
        {
            _messages.Clear();
        }

        OnMessagesChanged?.Invoke();
    }
}
