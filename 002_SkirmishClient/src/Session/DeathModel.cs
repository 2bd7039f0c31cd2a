/*
 * Carries a dying player's own stats, a reason string and a list of party stats.
 */
using System.Collections.Generic;

namespace Skirmish.Client.Session;

public class DeathModel
{
    public PlayerStatsEntry? Stats { get; set; }
    public string Reason { get; set; } = string.Empty;
    public List<PlayerStatsEntry> PartyStats { get; set; } = new();
}
