/*
 * Indexes a folder of replay files, one per player, by opening each file's header at construction,
 * and switches playback between them. A switch reads the chosen player's frames and has the shared
 * replay client seek to the tick it had reached, so every perspective stays at the same point in
 * time. Perspectives follow the order of the directory listing, and SwitchToNext cycles through
 * them.
 */
namespace Skirmish.Client.Replay;

public sealed class ReplaySessionManager
{
    private readonly Dictionary<string, string> _playerFiles = new();
    private readonly ReplayNetworkClient _networkClient;
    private readonly List<ReplayPerspective> _perspectives = [];
    private string? _currentPlayerId;

    public IReadOnlyList<ReplayPerspective> Perspectives => _perspectives;
    public string? CurrentPlayer => _currentPlayerId;

    public ReplaySessionManager(string directoryPath, ReplayNetworkClient networkClient)
    {
        _networkClient = networkClient;

        foreach (var file in Directory.GetFiles(directoryPath, "*.skrm"))
        {
            // A file that fails the signature or version check throws out of this constructor.
            using var reader = new ReplayFileReader(file);
            var header = reader.Header;
            // If two files carry the same player id, the later file takes the map entry, but both
            // get a perspective entry.
            _playerFiles[header.PlayerId] = file;
            _perspectives.Add(new ReplayPerspective(header.PlayerId, header.PlayerClass, header.DisplayName));
        }
    }

    public void SwitchPerspective(string playerId)
    {
        if (!_playerFiles.TryGetValue(playerId, out var filePath))
            return;

        // The tick is read before loading, because the seek replaces the frames that CurrentTick
        // reads from.
        var targetTick = _networkClient.CurrentTick;
        _currentPlayerId = playerId;

        // Load new file and seek to same tick position
        using var reader = new ReplayFileReader(filePath);
        var frames = reader.ReadAllFrames();
        _networkClient.LoadFramesAndSeek(frames, targetTick);
    }

    public void SwitchToNext()
    {
        if (_perspectives.Count <= 1)
            return;

        var currentIndex = _currentPlayerId is not null
            ? _perspectives.FindIndex(p => p.PlayerId == _currentPlayerId)
            : 0;

        // With no current player, playback is still on perspective 0, so the first Tab selects
        // perspective 1.
        var nextIndex = (currentIndex + 1) % _perspectives.Count;
        SwitchPerspective(_perspectives[nextIndex].PlayerId);
    }

    public string? GetFirstPlayerId()
    {
        return _perspectives.Count > 0 ? _perspectives[0].PlayerId : null;
    }
}
