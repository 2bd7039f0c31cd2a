/*
 * Describes one input: its kind, an optional direction, and an optional target.
 */
namespace Skirmish.Client.Input;

public record InputEvent(
    InputEventType Type,
    Direction? Direction = null,
    string? TargetEntityId = null);
