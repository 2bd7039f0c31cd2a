/*
 * Draws the class picker with one highlighted entry and the player's name, or clears it.
 */
namespace Skirmish.Client.ClassSelection;

public interface IClassSelectionView
{
    void Render(IReadOnlyList<string> classes, int selectedIndex, string playerDisplayName);
    void Clear();
}
