namespace Skirmish.Client.Input;

/// <summary>
/// The eight compass directions a move can take.
/// </summary>
public enum Direction
{
    North,
    South,
    East,
    West,
    NorthEast,
    NorthWest,
    SouthEast,
    SouthWest
}
