namespace Skirmish.Client.CombatEffects;

/// <summary>
/// Holds at most one effect per cell, keyed by (x, y).
/// </summary>
public class CombatEffectModel
{
    private readonly Dictionary<(int x, int y), CellEffect> _activeEffects = new();

    public IReadOnlyDictionary<(int x, int y), CellEffect> ActiveEffects => _activeEffects;

    /// <summary>
    /// Places an effect on a tile. If the tile already has a higher-priority effect, this is a no-op.
    /// </summary>
    public void SetEffect(int x, int y, CellEffect effect)
    {
        // An equal priority replaces the existing effect, so the newest event wins ties.
        var key = (x, y);
        if (_activeEffects.TryGetValue(key, out var existing) && existing.Priority > effect.Priority)
            return;

        _activeEffects[key] = effect;
    }

    /// <summary>
    /// Decrements TicksRemaining on all effects. Entries reaching zero are removed.
    /// </summary>
    public void TickDown()
    {
        // Changes are collected and applied after the loop, because changing a Dictionary while
        // enumerating it throws.
        List<(int x, int y)>? expired = null;
        List<((int x, int y) key, CellEffect effect)>? updated = null;

        foreach (var kvp in _activeEffects)
        {
            var newTtl = kvp.Value.TicksRemaining - 1;
            // An effect created with 1 tick is removed on the next TickDown. One created with 3
            // ticks survives two TickDowns.
            if (newTtl <= 0)
            {
                expired ??= new List<(int, int)>();
                expired.Add(kvp.Key);
            }
            else
            {
                updated ??= new List<((int, int), CellEffect)>();
                updated.Add((kvp.Key, kvp.Value.WithTicksRemaining(newTtl)));
            }
        }

        if (expired is not null)
            foreach (var key in expired)
                _activeEffects.Remove(key);

        if (updated is not null)
            foreach (var (key, effect) in updated)
                _activeEffects[key] = effect;
    }

    public void Clear() => _activeEffects.Clear();
}
