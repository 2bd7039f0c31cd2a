/*
 * Carries one player input, with optional direction, target entity and tick number.
 */
using MessagePack;

namespace Skirmish.Client.Network.Messages;

/// <summary>
/// Passing true keys serialized fields by property name, so renaming a parameter changes the wire
/// format.
/// </summary>
[MessagePackObject(true)]
public record InputMessage(string InputType, string? Direction = null, string? TargetEntityId = null, int TickNumber = 0);
