/*
 * Turns one combat event into a list of (x, y, effect) overlays, chosen by the event's type
 * string, and uses Bresenham lines for ranged, special and ranged-whiff events. A type not listed
 * adds no attack effects, and a null event yields an empty list. A confirmed kill also adds an 'X'
 * at the first target with priority 10, the highest used here, so it wins that cell wherever
 * overlaps are settled by priority. TargetXs and TargetYs are read as parallel arrays with the
 * same index.
 */
using Skirmish.Shared.Events;

namespace Skirmish.Client.CombatEffects;

public static class EffectMapper
{
    // C64 palette indices (ClassicPalette in MonoGameDungeonView.cs)
    private const int Red = 12;         // rich red
    private const int Cyan = 11;        // cyan
    private const int Yellow = 14;      // yellow
    private const int Magenta = 13;     // purple
    private const int DarkYellow = 6;   // warm yellow (darker)
    private const int DarkMagenta = 5;  // purple (darker)
    private const int Green = 10;       // rich green
    private const int DarkGray = 8;     // dark gray
    private const int White = 15;       // white

    public static List<(int x, int y, CellEffect effect)> Map(CombatEventDto evt)
    {
        var effects = new List<(int, int, CellEffect)>();

        // A null event yields an empty list, never null, so callers can always iterate the result.
        if (evt is null) return effects;

        switch (evt.EventType)
        {
            case "melee_hit":
                MapMelee(evt, effects);
                break;
            case "ranged_hit":
                MapRanged(evt, effects);
                break;
            case "aoe_blast":
                MapAoE(evt, effects);
                break;
            case "cone_attack":
                MapCone(evt, effects);
                break;
            case "single_target_special":
                MapSingleTargetSpecial(evt, effects);
                break;
            case "buff_aura":
                MapBuff(evt, effects);
                break;
            case "whiff":
                MapWhiff(evt, effects);
                break;
        }

        // Kill marker — overlaid on any attack cell if kill confirmed
        if (evt.IsKill && evt.TargetXs is { Length: > 0 })
        {
            // Appended after the type-specific effects on the first target's cell and lasts 3
            // ticks; its priority 10 outranks every attack effect (at most 6).
            var killPriority = 10;
            effects.Add((evt.TargetXs[0], evt.TargetYs[0],
                new CellEffect('X', White, 3, killPriority)));
        }

        return effects;
    }

    // ── Per-type mapping helpers ───────────────────────────────────────

    private static void MapMelee(CombatEventDto evt, List<(int, int, CellEffect)> effects)
    {
        // Melee marks only the first target, with a red slash whose glyph follows the attack
        // direction.
        if (evt.TargetXs is null || evt.TargetXs.Length == 0) return;
        var glyph = DirectionToMeleeGlyph(evt.Direction);
        var priority = 5;
        effects.Add((evt.TargetXs[0], evt.TargetYs[0], new CellEffect(glyph, Red, 2, priority)));
    }

    private static void MapRanged(CombatEventDto evt, List<(int, int, CellEffect)> effects)
    {
        if (evt.TargetXs is null || evt.TargetXs.Length == 0) return;

        int tx = evt.TargetXs[0];
        int ty = evt.TargetYs[0];
        var trailPriority = 4;
        var hitPriority = 5;

        // Bresenham trail from origin to target (exclusive origin & target)
        foreach (var (bx, by) in BresenhamLine(evt.OriginX, evt.OriginY, tx, ty))
        {
            // Both ends are skipped: origin (5,5) to target (8,5) gives '.' at (6,5) and (7,5),
            // and the target then gets '>' on its own. Adjacent or equal cells give no trail.
            if (bx == evt.OriginX && by == evt.OriginY) continue;
            if (bx == tx && by == ty) continue;
            effects.Add((bx, by, new CellEffect('.', Cyan, 3, trailPriority)));
        }

        // Hit marker at target
        effects.Add((tx, ty, new CellEffect('>', Red, 3, hitPriority)));
    }

    private static void MapAoE(CombatEventDto evt, List<(int, int, CellEffect)> effects)
    {
        // Only null stops here; an empty array simply adds nothing. Each TargetYs[i] is read
        // alongside TargetXs[i].
        if (evt.TargetXs is null) return;

        // Physical AoE = yellow, otherwise magenta
        int color = evt.DamageType == "physical" ? Yellow : Magenta;
        // Priority 6 outranks melee and ranged hits (5) on a shared cell.
        var priority = 6;

        for (int i = 0; i < evt.TargetXs.Length; i++)
            effects.Add((evt.TargetXs[i], evt.TargetYs[i], new CellEffect('*', color, 4, priority)));
    }

    private static void MapCone(CombatEventDto evt, List<(int, int, CellEffect)> effects)
    {
        if (evt.TargetXs is null) return;

        var priority = 6;
        for (int i = 0; i < evt.TargetXs.Length; i++)
            effects.Add((evt.TargetXs[i], evt.TargetYs[i], new CellEffect('^', DarkYellow, 4, priority)));
    }

    private static void MapSingleTargetSpecial(CombatEventDto evt, List<(int, int, CellEffect)> effects)
    {
        if (evt.TargetXs is null || evt.TargetXs.Length == 0) return;

        int tx = evt.TargetXs[0];
        int ty = evt.TargetYs[0];
        var priority = 5;

        foreach (var (bx, by) in BresenhamLine(evt.OriginX, evt.OriginY, tx, ty))
        {
            // Unlike the ranged trail, this line keeps the target cell, so the target itself shows
            // '~'.
            if (bx == evt.OriginX && by == evt.OriginY) continue;
            effects.Add((bx, by, new CellEffect('~', DarkMagenta, 3, priority)));
        }
    }

    private static void MapBuff(CombatEventDto evt, List<(int, int, CellEffect)> effects)
    {
        if (evt.TargetXs is null) return;

        // Buffs sit at priority 3, so any attack effect (4 or higher) placed on the same cell
        // covers them.
        var priority = 3;
        for (int i = 0; i < evt.TargetXs.Length; i++)
            effects.Add((evt.TargetXs[i], evt.TargetYs[i], new CellEffect('+', Green, 2, priority)));
    }

    private static void MapWhiff(CombatEventDto evt, List<(int, int, CellEffect)> effects)
    {
        // With no targets, a single dark-gray dot appears at the origin for one tick.
        if (evt.TargetXs is null || evt.TargetXs.Length == 0)
        {
            // AoE-style empty whiff: small center effect at origin
            var priority = 1;
            effects.Add((evt.OriginX, evt.OriginY, new CellEffect('.', DarkGray, 1, priority)));
            return;
        }

        int tx = evt.TargetXs[0];
        int ty = evt.TargetYs[0];
        // Chebyshev distance, so diagonal neighbours count as 1: (0,0) to (1,1) gives 1 and a
        // melee flash, while (0,0) to (2,1) gives 2 and a tracer.
        int dist = Math.Max(Math.Abs(tx - evt.OriginX), Math.Abs(ty - evt.OriginY));
        var whiffPriority = 2;

        if (dist <= 1)
        {
            // Melee whiff — directional slash flash at target
            var glyph = DirectionToMeleeGlyph(evt.Direction);
            effects.Add((tx, ty, new CellEffect(glyph, DarkGray, 2, whiffPriority)));
        }
        else
        {
            // Ranged whiff — Bresenham miss tracer up to and including the target
            foreach (var (bx, by) in BresenhamLine(evt.OriginX, evt.OriginY, tx, ty))
            {
                // Only the origin is skipped, so the miss tracer includes the target cell.
                if (bx == evt.OriginX && by == evt.OriginY) continue;
                effects.Add((bx, by, new CellEffect('.', DarkGray, 3, whiffPriority)));
            }
        }
    }

    // ── Math ───────────────────────────────────────────────────────────

    public static char DirectionToMeleeGlyph(string? direction) => direction switch
    {
        "N" or "S" => '|',
        "E" or "W" => '-',
        "NE" or "SW" => '/',
        "NW" or "SE" => '\\',
        _ => '/'
    };

    /// <summary>
    /// Integer Bresenham that yields every cell from start to end inclusive, start first; equal
    /// endpoints yield that one cell. Example (0,0) to (3,1): dx = 3, dy = 1, err = 2, yielding
    /// (0,0), (1,0), (2,1), (3,1).
    /// </summary>
    public static IEnumerable<(int x, int y)> BresenhamLine(int x0, int y0, int x1, int y1)
    {
        int dx = Math.Abs(x1 - x0);
        int dy = Math.Abs(y1 - y0);
        int sx = x0 < x1 ? 1 : -1;
        int sy = y0 < y1 ? 1 : -1;
        int err = dx - dy;

        while (true)
        {
            yield return (x0, y0);
            if (x0 == x1 && y0 == y1) break;
            int e2 = 2 * err;
            // Both tests can pass in one pass, giving a diagonal step; each step moves toward the
            // end point, so the loop always reaches it and stops.
            if (e2 > -dy) { err -= dy; x0 += sx; }
            if (e2 < dx) { err += dx; y0 += sy; }
        }
    }
}
