using Skirmish.Client.Input;
using Skirmish.Client.MainMenu;
using Skirmish.Client.Session;
using Skirmish.Client.Shared;

namespace Skirmish.Tests;

/// <summary>Playing, cheats, events, spectating, end screens and errors.</summary>
public class PlayJobTests
{
    /// <summary>
    /// Cheat panel slots 1 to 9. CheatSelect1 + slot - 1 turns a slot into its event, which relies
    /// on the CheatSelect values being consecutive.
    /// </summary>
    private const int GodMode = 1, LevelUp = 2, AoeBlast = 3, SpawnMonster = 4, DropArtifact = 5, CloseSession = 6, Die = 7, Win = 8, EliminateAll = 9;

    [Fact]
    public async Task MovesAttacksItemsStairsAndPotionsReachTheScreen()
    {
        var url = await StandInServer.StartAsync();
        await using var client = new ClientHarness(url, "Ada");
        await client.PlaySoloAsync();
        // The start cell is kept because going down the stair is expected to place the player on
        // the same coordinates.
        var start = client.Views.PlayerPosition;

        // The floor item lies three cells east of the first spawn.
        await WalkAsync(client, Direction.East, 3);
        // Interact on the item's cell puts it in the trinket slot.
        client.Press(InputEventType.Interact);
        await ClientHarness.Until(() => client.Views.Hud!.Inventory.Trinket?.ItemName == "Ring of Strength", "the ring picked up");
        Assert.True(client.Views.Saw("You pick up the Ring of Strength."));

        // The goblin waits in the corridor; walking into it attacks, and so do [ and ].
        await WalkAsync(client, Direction.East, 6);
        client.Press(InputEventType.SecondaryAttack);
        // The off-hand blow is expected to leave the class bar at 7 and show a '-' effect glyph.
        await ClientHarness.Until(() => client.Views.Hud!.ClassBar == 7 && client.Views.EffectGlyphsSeen.Contains('-'), "the off-hand blow");
        // Attacks every 150 ms until the kill message appears, since the number of blows needed is
        // not fixed.
        while (!client.Views.Saw("You kill the goblin"))
        {
            client.Press(InputEventType.Attack);
            await Task.Delay(150);
        }

        client.Press(InputEventType.UseHotSlot1);
        client.Press(InputEventType.UseHotSlot2);
        // After both hot slots, the first potion is down to 2 charges and the class bar is back at
        // 10.
        await ClientHarness.Until(() => client.Views.Hud!.Inventory.Potion1?.Charges == 2 && client.Views.Hud.ClassBar == 10, "both potions drunk");

        // Back to the room and onto the down stair in its top row.
        await WalkAsync(client, Direction.West, 3);
        await WalkAsync(client, Direction.North, 2);
        await WalkAsync(client, Direction.West, 1);
        client.Press(InputEventType.Interact);
        await ClientHarness.Until(() => client.Views.Hud!.Depth == 2, "depth 2");
        Assert.Equal(start, client.Views.PlayerPosition);

        client.Press(InputEventType.Quit);
        // Quit during play returns to the main menu.
        await ClientHarness.Until(() => client.State.CurrentState == GameState.MainMenu, "the main menu");
    }

    [Fact]
    public async Task CheatPanelRunsCheatsShowsTogglesAndCloses()
    {
        var url = await StandInServer.StartAsync();
        await using var client = new ClientHarness(url, "Ada");
        await client.PlaySoloAsync();

        client.Press(InputEventType.ToggleCheatPanel);
        // The panel opens during the Press call itself, so the check needs no wait.
        Assert.True(client.Views.IsVisible);
        Assert.False(client.Views.CheatToggles["god_mode"]);
        client.Press(InputEventType.CheatSelect1 + GodMode - 1);
        await ClientHarness.Until(() => client.Views.CheatToggles["god_mode"] && client.Logged("Cheat: God mode on."), "god mode on");
        // Pressing the same slot again turns god mode off, so this cheat toggles.
        client.Press(InputEventType.CheatSelect1 + GodMode - 1);
        await ClientHarness.Until(() => !client.Views.CheatToggles["god_mode"], "god mode off");

        // While the panel is open, keys go to it: Q closes it instead of leaving the game.
        var position = client.Views.PlayerPosition;
        client.Press(InputEventType.Move, Direction.East);
        // With the panel open, Quit closes the panel and leaves the game running.
        client.Press(InputEventType.Quit);
        Assert.False(client.Views.IsVisible);
        Assert.Equal(GameState.Playing, client.State.CurrentState);

        var renders = client.Views.MapRenders;
        client.Press(InputEventType.Move, Direction.East);
        await ClientHarness.Until(() => client.Views.MapRenders > renders, "the map drawn again");
        // After the panel closes, one move east ends one cell east of the saved position, which
        // proves the earlier move was never sent.
        Assert.Equal(position with { X = position.X + 1 }, client.Views.PlayerPosition);
    }

    [Fact]
    public async Task LevelUpKillsClosingAndTheArtifactReachTheLogAndMessageRows()
    {
        var url = await StandInServer.StartAsync();
        await using var client = new ClientHarness(url, "Ada");
        await client.PlaySoloAsync();

        // CheatAsync sends the slot's cheat and waits until the given condition holds.
        await client.CheatAsync(LevelUp, () => client.Logged("Level up!"), "the level up logged");
        Assert.True(client.Views.Saw("You reach level 2!"));
        await client.CheatAsync(SpawnMonster, () => client.Logged("A goblin appears"), "the goblin");
        // The first blast is expected to kill nothing, and the second to log the goblin's death.
        await client.CheatAsync(AoeBlast, () => client.Logged("kills 0"), "the first blast");
        await client.CheatAsync(AoeBlast, () => client.Logged("Entity died:"), "the kill logged");
        await client.CheatAsync(DropArtifact, () => client.Views.Saw("The Artifact of Ascension has been dropped!"), "the artifact message");
        await client.CheatAsync(CloseSession, () => client.Views.Saw("The dungeon entrance is sealing!"), "the closing message");
    }

    [Fact]
    public async Task DeadPlayerSpectatesThePartyUntilItIsWiped()
    {
        var url = await StandInServer.StartAsync();
        var (ada, bob) = await PartyJobTests.LaunchPartyAsync(url);
        await using (ada)
        await using (bob)
        {
            // Ada dies first and is expected to watch Bob while her stats stay her own.
            await ada.CheatAsync(Die, () => ada.State.CurrentState == GameState.Spectating, "Ada spectating");
            Assert.Equal("Bob", ada.Views.SpectateTarget);
            Assert.Equal("Ada", ada.Views.SpectateStats!.Stats!.DisplayName);
            ada.Press(InputEventType.ToggleCheatPanel);
            // With Bob the only one left to watch, neither Tab nor Shift+Tab moves off him, and
            // the total is 1.
            ada.Press(InputEventType.SpectatePrev);
            Assert.Equal(("Bob", 1), (ada.Views.SpectateTarget, ada.Views.SpectateTotal));

            // Ada now sees through Bob.
            bob.Press(InputEventType.Move, Direction.South);
            // Ada's screen follows Bob's position and shows his energy bar.
            await ClientHarness.Until(() => ada.Views.PlayerPosition == bob.Views.PlayerPosition && ada.Views.Hud!.ClassBarType == "energy", "Bob's view on Ada's screen");

            // Bob dying as well wipes the party, so both players get the PartyWiped screen.
            await bob.CheatAsync(Die, () => bob.Views.EndScreen is not null && ada.Views.EndScreen is not null, "both end screens");
            foreach (var screen in new[] { ada.Views.EndScreen!, bob.Views.EndScreen! })
            {
                Assert.Equal(EndScreenScenario.PartyWiped, screen.Scenario);
                // Names are sorted, so row order does not matter.
                Assert.Equal(["Ada", "Bob"], screen.PartyStats.Select(s => s.DisplayName).Order());
            }
        }
    }

    [Fact]
    public async Task VictoryDefeatAndAllEliminatedEndScreensReturnToTheMenu()
    {
        var url = await StandInServer.StartAsync();
        var (winner, member) = await PartyJobTests.LaunchPartyAsync(url);
        await using (winner)
        await using (member)
        {
            // Cid plays solo as a separate party and is expected to see Defeat when Ada's party
            // wins.
            await using var loser = new ClientHarness(url, "Cid");
            await loser.PlaySoloAsync();

            // The winning party sees its own rows; the other party sees only Cid's.
            await winner.CheatAsync(Win, () => winner.Views.EndScreen is not null && member.Views.EndScreen is not null && loser.Views.EndScreen is not null, "the end screens");
            foreach (var screen in new[] { winner.Views.EndScreen!, member.Views.EndScreen! })
            {
                Assert.Equal(EndScreenScenario.Victory, screen.Scenario);
                Assert.Equal(["Ada", "Bob"], screen.PartyStats.Select(s => s.DisplayName).Order());
            }
            Assert.Equal(EndScreenScenario.Defeat, loser.Views.EndScreen!.Scenario);
            Assert.Equal("Cid", Assert.Single(loser.Views.EndScreen.PartyStats).DisplayName);

            // Enter goes back to the menu, and a second game runs in the same run.
            winner.Press(InputEventType.Confirm);
            await ClientHarness.Until(() => winner.State.CurrentState == GameState.MainMenu, "the main menu");
            // Both views are cleared, so the next waits cannot pass on the previous game's HUD or
            // end screen.
            winner.Views.Hud = null;
            winner.Views.EndScreen = null;
            // sessionIndex 1 picks the second listed session.
            await winner.PlaySoloAsync(sessionIndex: 1);
            await winner.CheatAsync(EliminateAll, () => winner.Views.EndScreen is not null, "the end screen");
            Assert.Equal(EndScreenScenario.AllEliminated, winner.Views.EndScreen!.Scenario);
            // Both games in this one run are counted.
            Assert.Equal(2, winner.Session.DungeonSessionsPlayed);
        }
    }

    [Fact]
    public async Task RefusalTextReturnsToTheMenuAndAnUnreachableServerFails()
    {
        var url = await StandInServer.StartAsync();
        await using var client = new ClientHarness(url, "Ada");
        await client.ChooseAsync(MenuOption.SoloPlay);
        await ClientHarness.Until(() => client.State.CurrentState == GameState.ClassSelection, "class selection");
        // Confirm takes the first class and opens the session browser.
        client.Press(InputEventType.Confirm);
        await ClientHarness.Until(() => client.Views.Sessions is { Count: 3 }, "the session browser");
        client.Press(InputEventType.Move, Direction.North);
        client.Press(InputEventType.Confirm);
        await ClientHarness.Until(() => client.Refusal is not null && client.State.CurrentState == GameState.MainMenu, "the refusal");
        Assert.Equal("This session is closing and accepts no new parties.", client.Refusal);

        await using var offline = new ClientHarness("http://127.0.0.1:9", "Bob");
        // Creating a party needs the server, so against NoServer the run ends with the request's
        // HttpRequestException in Failure.
        await offline.ChooseAsync(MenuOption.CreateParty);
        await offline.Running.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.IsType<HttpRequestException>(offline.Failure);
    }

    private static async Task WalkAsync(ClientHarness client, Direction direction, int steps)
    {
        // North lowers Y, so Y grows downward. Any direction other than East, West and North is
        // treated as South.
        var (dx, dy) = direction switch
        {
            Direction.East => (1, 0), Direction.West => (-1, 0), Direction.North => (0, -1), _ => (0, 1),
        };
        // The target is worked out before any press. For example, walking east three steps from
        // (4, 5) gives (7, 5).
        var target = new Position(client.Views.PlayerPosition.X + dx * steps, client.Views.PlayerPosition.Y + dy * steps);
        // The presses are sent back to back, and only the final cell is waited for.
        for (var i = 0; i < steps; i++) client.Press(InputEventType.Move, direction);
        await ClientHarness.Until(() => client.Views.PlayerPosition == target, $"the player at {target}");
    }
}
