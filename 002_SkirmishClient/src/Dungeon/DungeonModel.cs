using Skirmish.Client.Shared;

namespace Skirmish.Client.Dungeon;

/// <summary>
/// Holds the tile grid for one depth; every accessor bounds-checks, so callers may pass any
/// coordinates.
/// </summary>
public class DungeonModel
{
    /// <summary>
    /// Per-cell state. <c>WasEverSeen</c> = memory: true once the player has
    /// ever had direct LOS, even if it has since moved out of view.
    /// </summary>
    public struct DungeonCell
    {
        public TileType TileType { get; }
        public bool IsVisible { get; }
        public bool WasEverSeen { get; }

        public DungeonCell(TileType tileType, bool isVisible, bool wasEverSeen)
        {
            TileType = tileType;
            IsVisible = isVisible;
            WasEverSeen = wasEverSeen;
        }
    }

    /// <summary>
    /// Width and Height change only through Initialize, and the bounds checks rely on them matching
    /// _cells.
    /// </summary>
    public int Width { get; private set; }
    public int Height { get; private set; }

    // Indexed [x, y]; access via GetCell(x, y)
    private DungeonCell[,] _cells = new DungeonCell[0, 0];

    /// <summary>
    /// tilesFlat is row-major: on a 10-wide map, cell (3, 2) reads index 2 * 10 + 3 = 23. An array
    /// shorter than width * height throws IndexOutOfRangeException. Integers that are not TileType
    /// values become Unknown.
    /// </summary>
    public void Initialize(int width, int height, int[] tilesFlat)
    {
        Width = width;
        Height = height;
        _cells = new DungeonCell[width, height];

        for (int y = 0; y < height; y++)
        for (int x = 0; x < width; x++)
        {
            int val = tilesFlat[y * width + x];
            var tileType = Enum.IsDefined(typeof(TileType), val) ? (TileType)val : TileType.Unknown;
            _cells[x, y] = new DungeonCell(tileType, false, false);
        }
    }

    /// <summary>
    /// Off-map reads return an Unknown, unseen, invisible cell, not an exception.
    /// </summary>
    public DungeonCell GetCell(int x, int y)
    {
        if (x < 0 || x >= Width || y < 0 || y >= Height)
            return new DungeonCell(TileType.Unknown, false, false);
        return _cells[x, y];
    }

    /// <summary>
    /// Sets IsVisible for the cell. Also promotes WasEverSeen when visible=true,
    /// preserving the invariant: once seen, always remembered.
    /// </summary>
    public void SetVisibility(int x, int y, bool visible)
    {
        // DungeonCell is immutable, so each change writes back a new struct.
        if (x < 0 || x >= Width || y < 0 || y >= Height) return;
        var cell = _cells[x, y];
        _cells[x, y] = new DungeonCell(cell.TileType, visible, cell.WasEverSeen || visible);
    }

    /// <summary>
    /// Marks a cell as previously seen without changing its tile type or current visibility.
    /// </summary>
    public void MarkExplored(int x, int y)
    {
        // Coordinates outside the current map are dropped silently. This matters when a cached
        // depth is restored onto a map of a different size.
        if (x < 0 || x >= Width || y < 0 || y >= Height) return;
        var cell = _cells[x, y];
        if (!cell.WasEverSeen)
            _cells[x, y] = new DungeonCell(cell.TileType, cell.IsVisible, true);
    }

    /// <summary>
    /// Returns all coordinates marked as <c>WasEverSeen</c> for carry-forward on depth transition.
    /// </summary>
    public HashSet<(int X, int Y)> GetExploredCoordinates()
    {
        // Returns a new set each call, so the cache never aliases live model state.
        var result = new HashSet<(int X, int Y)>();
        for (int y = 0; y < Height; y++)
            for (int x = 0; x < Width; x++)
                if (_cells[x, y].WasEverSeen)
                    result.Add((x, y));
        return result;
    }
}
