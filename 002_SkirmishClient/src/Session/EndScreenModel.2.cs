namespace Skirmish.Client.Session;

public static class SessionEndReasons
{
    /// <summary>
    /// Reason strings must match the server's session-ended payload exactly.
    /// </summary>
    public const string ArtifactTaken = "artifact_taken";
    public const string ArtifactEscaped = "artifact_escaped";
    public const string AllEliminated = "all_eliminated";
}

public enum EndScreenScenario
{
    /// <summary>
    /// Scenarios are decided on the client from the reason and party state.
    /// </summary>
    PartyWiped,
    Victory,
    Defeat,
    AllEliminated
}
