/*
 * Every action the input layer can report, from movement and combat to menu, cheat-panel paging
 * and selection, spectate cycling and resting.
 */
namespace Skirmish.Client.Input;

public enum InputEventType
{
    Move,
    Attack,
    SecondaryAttack,
    Interact,
    UseHotSlot1,
    UseHotSlot2,
    UseHotSlot3,
    Quit,
    Confirm,
    Refresh,
    ToggleOpen,
    ToggleCheatPanel,
    CheatSelect1,
    CheatSelect2,
    CheatSelect3,
    CheatSelect4,
    CheatSelect5,
    CheatSelect6,
    CheatSelect7,
    CheatSelect8,
    CheatSelect9,
    CheatPageNext,
    CheatPagePrev,
    SpectateNext,
    SpectatePrev,
    Rest
}
