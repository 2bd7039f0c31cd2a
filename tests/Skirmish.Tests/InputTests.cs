/*
 * Tests the input layer in isolation: the party lobby's join-method prompt, the tick stamped on
 * outgoing inputs, and the console key mapping. The first test builds a PartyLobbyController
 * directly with fake views. The second drives a full ClientHarness whose network is a
 * RecordingNetwork, so the inputs it sends can be read back in order. The third calls the static
 * ConsoleInputSource.MapKeyInfo with made-up ConsoleKeyInfo values.
 */
using Skirmish.Client.Input;
using Skirmish.Client.Inventory;
using Skirmish.Client.Network.Messages;
using Skirmish.Client.PartyLobby;
using Skirmish.Client.Session;
using Skirmish.Client.Terminal;
using Skirmish.Client.Terminal.Network;

namespace Skirmish.Tests;

/// <summary>How key presses and menu choices become input events, inputs and join methods.</summary>
public class InputTests
{
    [Fact]
    public async Task JoinMethodFollowsTheOrderTheViewShows()
    {
        // The HttpClient has no base address, because only the prompt is driven here.
        var controller = new PartyLobbyController(new PartyLobbyModel(), new FakeViews(), new HttpPartyLobbyApiClient(new HttpClient()));

        // The task is kept rather than awaited, since the confirm that completes it comes
        // afterwards on the same controller.
        var first = controller.PromptForJoinMethodAsync("Ada");
        controller.ConfirmJoinMethod();
        // With no move, the marker's first entry, JoinByCode, is chosen.
        Assert.Equal(JoinMethod.JoinByCode, await first);

        // A new prompt starts at the top again, so one move down reaches RandomParty.
        var second = controller.PromptForJoinMethodAsync("Ada");
        controller.MoveJoinMethodDown();
        controller.ConfirmJoinMethod();
        Assert.Equal(JoinMethod.RandomParty, await second);
    }

    [Fact]
    public async Task InputsCarryTheTickOfTheLastPlayerDelta()
    {
        var network = new RecordingNetwork();
        await using var client = new ClientHarness("http://127.0.0.1:9", "Ada", network: network);
        // The state is forced to Playing only once the main menu has been drawn.
        await ClientHarness.Until(() => client.Views.MenuIndex >= 0, "the main menu");
        client.State.TransitionTo(GameState.Playing);

        // Every inventory part is null because only the delta's tick is read here.
        var inventory = new InventoryDelta(null!, null!, null!, null!, null!, null!, null!, false);
        // The last argument, 7, is the tick that every input sent afterwards is expected to carry.
        client.Player.ApplyOwnPlayerDelta(new OwnPlayerDelta(10, 10, 5, 5, 0, 1, new PositionDto(2, 3), inventory, "ada", 1, "stamina"), 7);
        client.Press(InputEventType.Move, Direction.East);
        client.Press(InputEventType.UseHotSlot2);
        client.Press(InputEventType.Rest);

        // An east move is sent as "Move" with direction "E".
        Assert.Equal(new InputMessage("Move", "E", null, 7), network.Inputs[0]);
        // UseHotSlot2 is sent as the generic "UseHotSlot" with the slot "2".
        Assert.Equal(new InputMessage("UseHotSlot", "2", null, 7), network.Inputs[1]);
        // Rest is expected to send nothing through SendInputAsync, so only two inputs are
        // recorded.
        Assert.Equal(2, network.Inputs.Count);
    }

    [Fact]
    public void ConsoleKeysMapToTheEventsTheDispatcherHandles()
    {
        // Builds a key with no Alt or Control and returns only the event type, or null when the
        // key maps to nothing.
        InputEventType? Map(ConsoleKey key, char keyChar = '\0', bool shift = false) =>
            ConsoleInputSource.MapKeyInfo(new ConsoleKeyInfo(keyChar, key, shift, false, false))?.Type;

        // Linux reports '[' and ']' as key 0 with only the character.
        Assert.Equal(InputEventType.Attack, Map(0, '['));
        Assert.Equal(InputEventType.SecondaryAttack, Map(0, ']'));
        // Oem4 with '[' maps the same way as the bare character.
        Assert.Equal(InputEventType.Attack, Map(ConsoleKey.Oem4, '['));
        Assert.Equal(InputEventType.ToggleCheatPanel, Map(ConsoleKey.Tab, '\t'));
        // Shift turns Tab from the cheat panel toggle into SpectatePrev.
        Assert.Equal(InputEventType.SpectatePrev, Map(ConsoleKey.Tab, '\t', shift: true));
        Assert.Equal(InputEventType.Quit, Map(ConsoleKey.Escape));
        Assert.Equal(InputEventType.Confirm, Map(ConsoleKey.Enter, '\r'));
        Assert.Equal(InputEventType.Refresh, Map(ConsoleKey.R, 'r'));
        Assert.Equal(InputEventType.ToggleOpen, Map(ConsoleKey.O, 'o'));
        Assert.Equal(InputEventType.CheatSelect9, Map(ConsoleKey.D9, '9'));
        Assert.Equal(InputEventType.UseHotSlot1, Map(ConsoleKey.Z, 'z'));
        Assert.Equal(InputEventType.UseHotSlot2, Map(ConsoleKey.X, 'x'));
        Assert.Equal(InputEventType.Rest, Map(ConsoleKey.Spacebar, ' '));
        // An unmapped key gives null, not an event.
        Assert.Null(Map(ConsoleKey.F1));
    }
}
