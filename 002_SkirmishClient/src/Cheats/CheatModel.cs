/*
 * Keeps the cheats the client may use and an on/off state per toggle cheat. Cheats count as
 * enabled whenever the list is non-empty.
 */
namespace Skirmish.Client.Cheats;

public class CheatModel
{
    public List<CheatDefinition> AvailableCheats { get; private set; } = new();
    public Dictionary<string, bool> ToggleStates { get; } = new();
    public bool CheatsEnabled => AvailableCheats.Count > 0;

    public void SetAvailableCheats(List<CheatDefinition> cheats)
    {
        AvailableCheats = cheats;
        ToggleStates.Clear();
        foreach (var toggle in cheats.Where(c => c.IsToggle))
            ToggleStates[toggle.CheatId] = false;
    }

    public void ApplyResult(CheatResult result)
    {
        // A result with no new state, or for an id that is not a toggle in the current list,
        // changes nothing.
        if (result.NewToggleState.HasValue && ToggleStates.ContainsKey(result.CheatId))
            ToggleStates[result.CheatId] = result.NewToggleState.Value;
    }
}
