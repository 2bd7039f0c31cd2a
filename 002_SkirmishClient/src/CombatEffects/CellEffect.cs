/*
 * An immutable overlay for one map cell: glyph, palette colour index, remaining lifetime in ticks
 * and priority. WithTicksRemaining copies it with a new lifetime, so countdown code replaces
 * values instead of mutating them.
 */
namespace Skirmish.Client.CombatEffects;

public readonly struct CellEffect
{
    public readonly char Glyph;
    public readonly int Foreground;
    public readonly int TicksRemaining;

    /// <summary>Higher wins when multiple effects land on the same cell.</summary>
    public readonly int Priority;

    public CellEffect(char glyph, int foreground, int ticksRemaining, int priority)
    {
        Glyph = glyph;
        Foreground = foreground;
        TicksRemaining = ticksRemaining;
        Priority = priority;
    }

    public CellEffect WithTicksRemaining(int ticks) =>
        new(Glyph, Foreground, ticks, Priority);
}
