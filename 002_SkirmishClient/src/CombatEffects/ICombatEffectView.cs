/*
 * Renders combat effects from a CombatEffectModel through a single method.
 */
namespace Skirmish.Client.CombatEffects;

public interface ICombatEffectView
{
    void RenderEffects(CombatEffectModel model);
}
