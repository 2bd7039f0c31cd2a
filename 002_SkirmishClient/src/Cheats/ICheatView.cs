/*
 * Drawing contract for the cheat panel, rendered from a CheatModel at a given page.
 */
namespace Skirmish.Client.Cheats;

public interface ICheatView
{
    bool IsVisible { get; }
    void RenderCheatPanel(CheatModel model, int currentPage);
    void HideCheatPanel();
}
