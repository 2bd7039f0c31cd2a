using System.Text;
using Skirmish.Client.Dungeon;
using Skirmish.Client.Shared;

namespace Skirmish.Client.Terminal;

/// <summary>
/// Draws the map between the message rows and the HUD rows, with the camera centred on the player.
/// </summary>
public sealed class AsciiDungeonView : IDungeonView
{
    private const int HudRows = 3;

    private readonly ViewportState _viewport;
    private readonly int _reservedRows;

    public AsciiDungeonView(ViewportState viewport, int reservedRows)
    {
        _viewport = viewport;
        _reservedRows = reservedRows;
    }

    /// <summary>
    /// Counts full redraws, so the effect view can tell whether its old glyphs were already drawn
    /// over.
    /// </summary>
    internal static int FullRenders { get; private set; }

    public void RenderAll(DungeonModel model, Position playerPos)
    {
        try
        {
            _viewport.TopOffset = _reservedRows;
            _viewport.Width = Math.Max(1, Console.WindowWidth - 1);
            _viewport.Height = Math.Max(1, Console.WindowHeight - _reservedRows - HudRows);
            // Centred on the player, but kept inside the map so no space is wasted past its edges.
            _viewport.CameraX = Math.Clamp(playerPos.X - _viewport.Width / 2, 0, Math.Max(0, model.Width - _viewport.Width));
            _viewport.CameraY = Math.Clamp(playerPos.Y - _viewport.Height / 2, 0, Math.Max(0, model.Height - _viewport.Height));
            FullRenders++;

            // Each row is written in runs of one colour, so a redraw costs a few writes a row.
            var run = new StringBuilder();
            for (int row = 0; row < _viewport.Height; row++)
            {
                Console.SetCursorPosition(0, _viewport.TopOffset + row);
                ConsoleColor? runColor = null;
                for (int col = 0; col < _viewport.Width; col++)
                {
                    var cell = model.GetCell(_viewport.CameraX + col, _viewport.CameraY + row);
                    var color = CellColor(cell);
                    if (color != runColor)
                    {
                        Console.Write(run.ToString());
                        run.Clear();
                        Console.ForegroundColor = color;
                        runColor = color;
                    }
                    run.Append(CellGlyph(cell));
                }
                Console.Write(run.ToString());
                run.Clear();
            }
            Console.ResetColor();
        }
        catch { }
    }

    public void RefreshCell(int x, int y, DungeonModel model) => DrawTile(model, _viewport, x, y);

    /// <summary>
    /// Draws the tile of one map cell, when it is inside the viewport; the entity and effect views
    /// use it to put back what they drew over.
    /// </summary>
    internal static void DrawTile(DungeonModel model, ViewportState viewport, int x, int y)
    {
        if (!viewport.Contains(x, y)) return;
        var (sx, sy) = viewport.ToScreen(x, y);
        try
        {
            Console.SetCursorPosition(sx, sy);
            var cell = model.GetCell(x, y);
            Console.ForegroundColor = CellColor(cell);
            Console.Write(CellGlyph(cell));
            Console.ResetColor();
        }
        catch { }
    }

    /// <summary>
    /// Visible cells are bright, remembered ones dark, and cells never seen stay blank.
    /// </summary>
    private static ConsoleColor CellColor(DungeonModel.DungeonCell cell) =>
        cell.IsVisible ? ConsoleColor.Gray : ConsoleColor.DarkGray;

    private static char CellGlyph(DungeonModel.DungeonCell cell) => !cell.WasEverSeen ? ' ' : cell.TileType switch
    {
        TileType.Wall => '#',
        TileType.Floor => '.',
        TileType.UpStair => '<',
        TileType.DownStair => '>',
        _ => ' ',
    };
}
