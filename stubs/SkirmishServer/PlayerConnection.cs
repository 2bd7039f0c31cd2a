using Skirmish.Client.Network.Messages;

namespace SkirmishServer;

/// <summary>
/// Stand-in for the game server: one hub connection and what it has been sent so far, so each tick
/// sends it only what changed.
/// </summary>
public sealed class PlayerConnection
{
    public PlayerConnection(string connectionId, PlayerState player, ReplayRecorder recorder)
    {
        ConnectionId = connectionId;
        Player = player;
        Recorder = recorder;
    }

    public string ConnectionId { get; }
    public PlayerState Player { get; }
    public ReplayRecorder Recorder { get; }
    public PlayerState? SpectateTarget { get; set; }
    /// <summary>The depth of the last full snapshot sent; 0 before the first.</summary>
    public int Depth { get; set; }
    public Dictionary<string, EntityDelta> Known { get; } = new();
    public HashSet<(int X, int Y)> Visible { get; set; } = new();

    /// <summary>A dead player watching a party member sees the world through that member.</summary>
    public PlayerState Subject => !Player.IsAlive && SpectateTarget is { IsAlive: true } target ? target : Player;
}
