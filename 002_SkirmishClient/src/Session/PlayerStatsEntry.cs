/*
 * Holds one player's session counters, identified by PlayerId and PartyId. DeathModel and
 * EndScreenModel carry lists of these entries. SpectateController appends an entry to the party
 * list for each party member whose stats arrive after death.
 */
namespace Skirmish.Client.Session;

public class PlayerStatsEntry
{
    public string PlayerId { get; set; } = string.Empty;
    public string PartyId { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string PlayerClass { get; set; } = string.Empty;
    public int MonstersKilled { get; set; }
    public int PlayersKilled { get; set; }
    public int TotalDamageDealt { get; set; }
    public int TotalDamageTaken { get; set; }
    public int MaxDepthReached { get; set; }
    public int FinalLevel { get; set; }
    public bool HeldArtifact { get; set; }
    public int StepsTaken { get; set; }
    public int ItemsLooted { get; set; }
    public int PotionsUsed { get; set; }
    public int TilesExplored { get; set; }
    public bool IsAlive { get; set; }
    public int SurvivalTicks { get; set; }
}
