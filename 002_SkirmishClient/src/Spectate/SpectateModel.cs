/*
 * Holds spectate state shared with SpectateController: death stats, the living targets, the
 * current index, and that target's cached id and name.
 */
using System.Collections.Generic;

namespace Skirmish.Client.Spectate;

public class SpectateModel
{
    public int CurrentTargetIndex { get; set; }
    public Session.DeathModel? DeathStats { get; set; }
    public List<AlivePartyMember> AvailableTargets { get; set; } = new();
    public string CurrentTargetPlayerId { get; set; } = string.Empty;
    public string CurrentTargetDisplayName { get; set; } = string.Empty;
}
