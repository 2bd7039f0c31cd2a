using Skirmish.Client.Entities;
using Skirmish.Client.Network.Messages;
using Skirmish.Client.Shared;

namespace Skirmish.Client.Dungeon;

/// <summary>
/// Pure C# state machine for dungeon state.
/// No MonoGame or C64 dependencies — fully testable headlessly.
/// </summary>
public class DungeonController
{
    /// <summary>
    /// Views and model are injected once and never replaced; the controller only drives them.
    /// </summary>
    private readonly IDungeonView _dungeonView;
    private readonly IEntityView _entityView;

    private readonly DungeonModel _model;

    /// <summary>
    /// Optional predicate; when it returns true, UpdatePlayerPosition skips terminal rendering.
    /// </summary>
    private readonly Func<bool>? _shouldSuppressRender;

    // Exploration cache: keyed by depth, stores previously explored tile coordinates.
    // Populated on depth transition inside ApplyFullSnapshot.
    private readonly Dictionary<int, HashSet<(int X, int Y)>> _exploredByDepth = new();
    /// <summary>
    /// Zero means no depth loaded yet, so the first snapshot saves nothing to the cache.
    /// </summary>
    private int _currentDepth;

    private Position _playerPos;

    public DungeonController(
        DungeonModel model,
        IDungeonView dungeonView,
        IEntityView entityView,
        Func<bool>? shouldSuppressRender = null)
    {
        _model = model;
        _dungeonView = dungeonView;
        _entityView = entityView;
        _shouldSuppressRender = shouldSuppressRender;
    }

    /// <summary>
    /// The current depth's explored cells must be saved before Initialize, because Initialize wipes
    /// every cell's WasEverSeen. Re-entering a cached depth restores memory but not visibility, so
    /// cells start unlit until tile deltas arrive.
    /// </summary>
    public void ApplyFullSnapshot(int width, int height, int[] tilesFlat, int depth)
    {
        // Save exploration data for the current depth before transitioning
        if (_currentDepth > 0)
            _exploredByDepth[_currentDepth] = _model.GetExploredCoordinates();

        _currentDepth = depth;

        _model.Initialize(width, height, tilesFlat);

        // Restore cached exploration for the target depth (empty for new levels)
        if (_exploredByDepth.TryGetValue(depth, out var cached))
            foreach (var (cx, cy) in cached)
                _model.MarkExplored(cx, cy);

        // Caller is responsible for triggering RenderFullMap after this.
        // Entity view will be updated by the game loop.
    }

    /// <summary>
    /// Resetting depth to zero also stops the next snapshot from saving the old map under a stale
    /// depth.
    /// </summary>
    public void ClearExploredCache()
    {
        _exploredByDepth.Clear();
        _currentDepth = 0;
    }

    /// <summary>
    /// Out-of-bounds deltas are ignored by the model, and a visible delta also marks the cell as
    /// ever seen.
    /// </summary>
    public void ApplyTileDeltas(List<TileDelta> deltas)
    {
        foreach (var delta in deltas)
            _model.SetVisibility(delta.X, delta.Y, delta.Visible);

        // LOS geometry changed — caller should call RenderAll after this
    }

    /// <summary>
    /// The position is stored even when rendering is suppressed, so a later RenderAll uses the
    /// latest value.
    /// </summary>
    public void UpdatePlayerPosition(Position pos)
    {
        _playerPos = pos;

        // Skip terminal rendering when GUI is active (GUI has its own rendering system)
        if (_shouldSuppressRender?.Invoke() is true)
            return;

        _dungeonView.RenderAll(_model, _playerPos);
    }
}
