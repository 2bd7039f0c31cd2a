/*
 * Map tile kinds. Unknown is -1, so the known kinds keep the values 0 to 3.
 */
namespace Skirmish.Client.Shared;

public enum TileType
{
    Wall,
    Floor,
    UpStair,
    DownStair,
    Unknown = -1
}
