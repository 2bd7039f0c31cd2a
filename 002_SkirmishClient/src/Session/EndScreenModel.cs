/*
 * Holds end-screen data: scenario, message, party stats and an optional session length in ticks.
 */
using System.Collections.Generic;

namespace Skirmish.Client.Session;

public class EndScreenModel
{
    public EndScreenScenario Scenario { get; set; }
    public string Message { get; set; } = string.Empty;
    public List<PlayerStatsEntry> PartyStats { get; set; } = new();
    public int? SessionDurationTicks { get; set; }
}
