/*
 * String input tags; the single UseHotSlot tag covers what InputEventType splits into three
 * hot-slot events.
 */
namespace Skirmish.Client.Network.Messages;

public static class InputTypes
{
    public const string Move = "Move";
    public const string Interact = "Interact";
    public const string Attack = "Attack";
    public const string UseHotSlot = "UseHotSlot";
    public const string SecondaryAttack = "SecondaryAttack";
}
