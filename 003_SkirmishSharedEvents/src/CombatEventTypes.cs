/*
 * Defines fixed lowercase string codes naming each kind of combat event, so code using them shares
 * one spelling.
 */
namespace Skirmish.Shared.Events;

/// <summary>
/// Wire constant strings for combat event types.
/// </summary>
public static class CombatEventTypes
{
    /// <summary>
    /// As consts, these values compile into callers, so changing one requires rebuilding dependent
    /// assemblies.
    /// </summary>
    public const string MeleeHit = "melee_hit";
    public const string RangedHit = "ranged_hit";
    public const string AoeBlast = "aoe_blast";
    public const string ConeAttack = "cone_attack";
    public const string SingleTargetSpecial = "single_target_special";
    public const string BuffAura = "buff_aura";
    public const string Whiff = "whiff";
}
