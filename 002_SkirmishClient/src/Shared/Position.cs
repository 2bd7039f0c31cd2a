namespace Skirmish.Client.Shared;

/// <summary>
/// A map cell in world coordinates; compared by value.
/// </summary>
public readonly record struct Position(int X, int Y);
