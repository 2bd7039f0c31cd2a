/*
 * Drives the main menu end to end through ClientHarness: each test presses input events, then
 * polls the fake views until a condition holds. The tests cover marker movement with wrap-around,
 * changing the name and saving it to player_profile.json, the solo flow through class selection
 * and the session browser into the dungeon, and the two ways of quitting. Only the solo test
 * starts a StandInServer. The others use NoServer because they never need a reply.
 */
using Skirmish.Client.Input;
using Skirmish.Client.MainMenu;
using Skirmish.Client.Session;
using Skirmish.Client.Shared;

namespace Skirmish.Tests;

/// <summary>The main menu, the name, solo play and quitting.</summary>
public class MenuJobTests
{
    private const string NoServer = "http://127.0.0.1:9";

    [Fact]
    public async Task MainMenuMovesTheMarkerAndSelects()
    {
        await using var client = new ClientHarness(NoServer, "Ada");
        // The client runs on its own task, so the test waits until the menu has been drawn.
        await ClientHarness.Until(() => client.Views.MenuRenders > 0, "the main menu");
        Assert.Equal("Ada", client.Views.MenuName);

        client.Press(InputEventType.Move, Direction.South);
        client.Press(InputEventType.Move, Direction.South);
        // Two moves south from index 0 reach 2.
        Assert.Equal(2, client.Views.MenuIndex);
        client.Press(InputEventType.Move, Direction.North);
        client.Press(InputEventType.Move, Direction.North);
        client.Press(InputEventType.Move, Direction.North);
        // Three moves north from 2 go to 1, then 0, then wrap to 4, so the menu has five entries.
        Assert.Equal(4, client.Views.MenuIndex);

        // South from 4 wraps to 0, which is Solo Play, and confirming it opens class selection.
        client.Press(InputEventType.Move, Direction.South);
        client.Press(InputEventType.Confirm);
        await ClientHarness.Until(() => client.State.CurrentState == GameState.ClassSelection, "class selection");
        Assert.Equal("SoloPlay", client.Telemetry.Last("client_menu_option").Properties["option"]);
    }

    [Fact]
    public async Task ChangeNameKeepsTheNameOnABlankEntryAndSavesANewOne()
    {
        await using var client = new ClientHarness(NoServer, "Bob");
        // Answers are taken in order: a blank (null) entry first, then "Ada".
        client.Views.NameAnswers.Enqueue(null);
        client.Views.NameAnswers.Enqueue("Ada");

        await client.ChooseAsync(MenuOption.ChangeName);
        // The queue dropping to one entry shows the blank answer was consumed.
        await ClientHarness.Until(() => client.Views.NameAnswers.Count == 1, "the blank entry");
        Assert.Equal("Bob", client.Views.MenuName);
        // A blank entry keeps the old name and writes no profile file.
        Assert.False(File.Exists(Path.Combine(client.BaseDirectory, "player_profile.json")));

        await client.ChooseAsync(MenuOption.ChangeName);
        await ClientHarness.Until(() => client.Views.MenuName == "Ada", "the new name on the menu");

        Assert.Equal("Ada", PlayerProfile.Load(client.BaseDirectory).DisplayName);
        // Saving the new name keeps the PlayerId the harness profile already had.
        Assert.Equal(client.Profile.PlayerId, PlayerProfile.Load(client.BaseDirectory).PlayerId);
    }

    [Fact]
    public async Task SoloPlayPicksAClassBrowsesAndReachesTheDungeon()
    {
        var url = await StandInServer.StartAsync();
        await using var client = new ClientHarness(url, "Ada");

        await client.ChooseAsync(MenuOption.SoloPlay);
        await ClientHarness.Until(() => client.State.CurrentState == GameState.ClassSelection, "class selection");
        // One move south moves the class marker from 0 to 1.
        client.Press(InputEventType.Move, Direction.South);
        Assert.Equal(1, client.Views.ClassIndex);
        // CheatSelect3, the digit 3, picks the third class directly. The test expects Wizard and a
        // browser listing three sessions.
        client.Press(InputEventType.CheatSelect3);
        await ClientHarness.Until(() => client.Views.Sessions is { Count: 3 }, "the session browser");
        Assert.Equal("Wizard", client.Telemetry.Last("client_class_selected").Properties["class"]);

        // The render count is taken before Refresh, so a later, higher count proves the list was
        // drawn again.
        var renders = client.Views.BrowserRenders;
        client.Press(InputEventType.Refresh);
        await ClientHarness.Until(() => client.Views.BrowserRenders > renders, "the refreshed list");
        // Quit backs out of the browser, and PlaySoloAsync then plays solo with class key 1.
        client.Press(InputEventType.Quit);

        await client.PlaySoloAsync(classKey: 1);
        // The class behind key 1 shows a stamina bar, and the player's own entity must appear on
        // the map.
        Assert.Equal("stamina", client.Views.Hud!.ClassBarType);
        Assert.True(client.Views.MapRenders > 0);
        Assert.Contains(client.Views.Entities, e => e.EntityId == client.Profile.PlayerId);
        // Browsing and leaving the browser entered no dungeon, so only the PlaySoloAsync run is
        // counted.
        Assert.Equal(1, client.Session.DungeonSessionsPlayed);
    }

    [Fact]
    public async Task QuitOptionAndQOnTheMenuEndTheProgram()
    {
        await using var byOption = new ClientHarness(NoServer, "Ada");
        await byOption.ChooseAsync(MenuOption.Quit);
        // Running is the client's main task, and choosing Quit must end it within ten seconds.
        await byOption.Running.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.True(byOption.Session.QuitRequested);

        await using var byKey = new ClientHarness(NoServer, "Bob");
        await ClientHarness.Until(() => byKey.Views.MenuRenders > 0, "the main menu");
        // The Quit event on the menu ends the program as well.
        byKey.Press(InputEventType.Quit);
        await byKey.Running.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.True(byKey.Quit);
    }
}
