using Skirmish.Client.CombatEffects;
using Skirmish.Client.Dungeon;

namespace Skirmish.Client.Terminal;

/// <summary>
/// Draws combat effect glyphs over the map. An effect's Foreground is a ConsoleColor value.
/// </summary>
public sealed class AsciiEffectView : ICombatEffectView
{
    private readonly DungeonModel _dungeon;
    private readonly ViewportState _viewport;
    private HashSet<(int x, int y)> _drawn = new();
    private int _drawnAtRender = -1;

    public AsciiEffectView(DungeonModel dungeon, ViewportState viewport)
    {
        _dungeon = dungeon;
        _viewport = viewport;
    }

    public void RenderEffects(CombatEffectModel model)
    {
        // Cells whose effect ended get their tile back, unless the map has been redrawn since;
        // the redraw already did that, and the entities drawn after it must stay.
        if (_drawnAtRender == AsciiDungeonView.FullRenders)
        {
            foreach (var (x, y) in _drawn)
            {
                if (!model.ActiveEffects.ContainsKey((x, y)))
                    AsciiDungeonView.DrawTile(_dungeon, _viewport, x, y);
            }
        }
        _drawn = new HashSet<(int x, int y)>(model.ActiveEffects.Keys);
        _drawnAtRender = AsciiDungeonView.FullRenders;

        foreach (var ((x, y), effect) in model.ActiveEffects)
        {
            if (!_viewport.Contains(x, y)) continue;
            var (sx, sy) = _viewport.ToScreen(x, y);
            try
            {
                Console.SetCursorPosition(sx, sy);
                Console.ForegroundColor = (ConsoleColor)effect.Foreground;
                Console.Write(effect.Glyph);
            }
            catch { }
        }
        Console.ResetColor();
    }
}
