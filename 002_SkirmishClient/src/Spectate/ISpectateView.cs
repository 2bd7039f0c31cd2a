/*
 * Spectate banner: target name, position among targets, and optional death stats.
 */
using Skirmish.Client.Session;

namespace Skirmish.Client.Spectate;

public interface ISpectateView
{
    void RenderSpectateBanner(DeathModel? stats, string targetName, int targetIndex, int totalTargets);
    void Clear();
}
