/*
 * Snake_case codes for why a session ended: artifact taken, artifact escaped, or everyone
 * eliminated.
 */
namespace Skirmish.Client.Session;

public static class SessionEndReasons
{
    public const string ArtifactTaken = "artifact_taken";
    public const string ArtifactEscaped = "artifact_escaped";
    public const string AllEliminated = "all_eliminated";
}
