/*
 * Draws the whole dungeon around the player's position, or redraws one cell from the model.
 */
using Skirmish.Client.Shared;

namespace Skirmish.Client.Dungeon;

public interface IDungeonView
{
    void RenderAll(DungeonModel model, Position playerPos);
    void RefreshCell(int x, int y, DungeonModel model);
}
