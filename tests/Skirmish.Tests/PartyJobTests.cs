/*
 * Runs two or three harnessed clients against one StandInServer to test parties. Private helpers
 * at the bottom hold the shared steps. CreatePartyAsync opens a lobby and returns its
 * five-character code. ChooseJoinMethodAsync and JoinByCodeAsync drive the join menu, and
 * PickClassAsync steps a member through the class list. LaunchPartyAsync chains these into a full
 * launch and is reused by PlayJobTests. Every step ends with ClientHarness.Until, because each
 * client advances on its own task and the views change only some time after a press.
 */
using Skirmish.Client.Input;
using Skirmish.Client.MainMenu;
using Skirmish.Client.Session;
using Skirmish.Client.Terminal.Network;

namespace Skirmish.Tests;

/// <summary>Creating a party and joining one by code or at random.</summary>
public class PartyJobTests
{
    /// <summary>
    /// Ada creates a party, Bob joins it by code and picks the Rogue, Ada's Enter picks the Warrior
    /// and launches, and both reach the dungeon.
    /// </summary>
    internal static async Task<(ClientHarness Leader, ClientHarness Member)> LaunchPartyAsync(string url, RecordingTelemetry? leaderTelemetry = null)
    {
        // Only the leader can take a caller's telemetry; the member keeps the harness default.
        var leader = new ClientHarness(url, "Ada", leaderTelemetry);
        var member = new ClientHarness(url, "Bob");
        // The party must exist before Bob can enter its code.
        var code = await CreatePartyAsync(leader);
        await JoinByCodeAsync(member, code);
        // The leader's lobby must list both players before any class is picked.
        await ClientHarness.Until(() => leader.Views.LobbyMembers.Count == 2, "Bob in Ada's lobby");

        // Only Bob picks a class. Ada's single Confirm then picks her class at the marker and
        // launches.
        await PickClassAsync(member, leader, "Rogue");
        leader.Press(InputEventType.Confirm);
        // Returns once both HUDs exist; the caller must dispose both harnesses.
        await ClientHarness.Until(() => leader.Views.Hud is not null && member.Views.Hud is not null, "both players in the dungeon");
        return (leader, member);
    }

    [Fact]
    public async Task CreatedPartyLaunchesEveryMemberIntoTheDungeon()
    {
        var url = await StandInServer.StartAsync();
        var telemetry = new RecordingTelemetry();
        var (leader, member) = await LaunchPartyAsync(url, telemetry);
        // The helper created the harnesses, so their disposal is arranged here with nested await
        // using blocks.
        await using (leader)
        await using (member)
        {
            Assert.Equal(GameState.Playing, leader.State.CurrentState);
            Assert.Equal("stamina", leader.Views.Hud!.ClassBarType);
            // Ada's Warrior shows a stamina bar and Bob's Rogue an energy bar.
            Assert.Equal("energy", member.Views.Hud!.ClassBarType);
            Assert.Equal(leader.Views.LobbyCode, leader.Views.Hud.PartyCode);
            // The party paths choose no class in the session flow, so it comes from the bar type.
            Assert.Equal("warrior", telemetry.Last("client_floor_entered").Properties["class"]);
            Assert.Equal("party_leader", telemetry.Last("client_session_joined").Properties["mode"]);
            // Bob's entity may reach Ada's map only on a later update, so it is polled.
            await ClientHarness.Until(() => leader.Views.Entities.Exists(e => e.EntityId == member.Profile.PlayerId), "Bob on Ada's map");
        }
    }

    [Fact]
    public async Task LeaderTogglesOpenAndEscDisbands()
    {
        var url = await StandInServer.StartAsync();
        await using var leader = new ClientHarness(url, "Ada");
        var code = await CreatePartyAsync(leader);
        // A new lobby starts closed.
        Assert.False(leader.Views.LobbyOpen);

        // Each ToggleOpen press flips the state, so two presses return it to closed.
        leader.Press(InputEventType.ToggleOpen);
        await ClientHarness.Until(() => leader.Views.LobbyOpen, "the lobby open");
        leader.Press(InputEventType.ToggleOpen);
        await ClientHarness.Until(() => !leader.Views.LobbyOpen, "the lobby closed");

        leader.Press(InputEventType.Quit);
        await ClientHarness.Until(() => leader.State.CurrentState == GameState.MainMenu, "the main menu");
        // A separate API client reads the lobby, because the leader has left it for the menu.
        var lobbies = new HttpPartyLobbyApiClient(new HttpClient { BaseAddress = new Uri(url) });
        // Until takes a synchronous condition, so the request is awaited by blocking on Result
        // inside it.
        await ClientHarness.Until(() => lobbies.GetLobbyAsync(code).Result!.Status == "disbanded", "the lobby disbanded");
    }

    [Fact]
    public async Task JoinByCodeAsksAgainForAnUnknownCodeAndGoesBackOnABlankOne()
    {
        var url = await StandInServer.StartAsync();
        await using var leader = new ClientHarness(url, "Ada");
        var code = await CreatePartyAsync(leader);

        await using var member = new ClientHarness(url, "Bob");
        await ChooseJoinMethodAsync(member, JoinMethodEnterCode);
        await ClientHarness.Until(() => member.Views.CodePrompts == 1, "the code prompt");
        await member.Views.CodeAnswers.Writer.WriteAsync(code == "QQQQQ" ? "ZZZZZ" : "QQQQQ");
        // An unknown code brings a second prompt instead of leaving the join flow.
        await ClientHarness.Until(() => member.Views.CodePrompts == 2, "the code asked again");
        await member.Views.CodeAnswers.Writer.WriteAsync(code);
        await ClientHarness.Until(() => member.Views.LobbyCode == code && member.Views.LobbyMembers.Count == 2, "Bob in the lobby");

        await using var other = new ClientHarness(url, "Cid");
        await ChooseJoinMethodAsync(other, JoinMethodEnterCode);
        await ClientHarness.Until(() => other.Views.CodePrompts == 1, "the code prompt");
        // The render count is taken first, so a later, higher count proves the menu was drawn
        // fresh.
        var menus = other.Views.MenuRenders;
        // A blank (null) answer goes back to the main menu.
        await other.Views.CodeAnswers.Writer.WriteAsync(null);
        await ClientHarness.Until(() => other.State.CurrentState == GameState.MainMenu && other.Views.MenuRenders > menus, "the main menu");
    }

    [Fact]
    public async Task RandomJoinAsksAgainWithNoOpenLobbyAndThenFindsOne()
    {
        var url = await StandInServer.StartAsync();
        await using var leader = new ClientHarness(url, "Ada");
        var code = await CreatePartyAsync(leader);

        // No lobby is open: the join method is asked again, and the code is taken instead.
        var telemetry = new RecordingTelemetry();
        await using var byCode = new ClientHarness(url, "Bob", telemetry);
        await ChooseJoinMethodAsync(byCode, JoinMethodRandom);
        // Three renders, with the state back at join method selection, show the method is being
        // asked for again.
        await ClientHarness.Until(() => byCode.Views.JoinMethodRenders == 3 && byCode.State.CurrentState == GameState.JoinMethodSelection, "the join method asked again");
        // One move north from RandomParty returns the marker to the code entry.
        byCode.Press(InputEventType.Move, Direction.North);
        byCode.Press(InputEventType.Confirm);
        await byCode.Views.CodeAnswers.Writer.WriteAsync(code);
        await ClientHarness.Until(() => byCode.Views.LobbyCode == code, "Bob in the lobby");

        // The lobby must be open before a random join can find it.
        leader.Press(InputEventType.ToggleOpen);
        await ClientHarness.Until(() => leader.Views.LobbyOpen, "the lobby open");
        await using var random = new ClientHarness(url, "Cid");
        await ChooseJoinMethodAsync(random, JoinMethodRandom);
        await ClientHarness.Until(() => random.Views.LobbyCode == code, "Cid in the lobby");

        await PickClassAsync(byCode, leader, "Rogue");
        // Two members can pick the same class.
        await PickClassAsync(random, leader, "Rogue");
        leader.Press(InputEventType.Confirm);
        await ClientHarness.Until(() => byCode.Views.Hud is not null && random.Views.Hud is not null, "all three in the dungeon");

        // This telemetry belongs to Bob, who joined by code.
        Assert.Equal(code, telemetry.Last("client_lobby_joined").Properties["party_code"]);
        var joined = telemetry.Last("client_session_joined");
        Assert.Equal("party_member", joined.Properties["mode"]);
        // The session id is stamped on the event by SetSessionContext, so it must be set by the
        // time of the join.
        Assert.NotNull(joined.SessionId);
        Assert.Equal(1, byCode.Session.DungeonSessionsPlayed);
    }

    /// <summary>
    /// Positions in the join method menu, in the order InputTests checks: the code entry first,
    /// random second.
    /// </summary>
    private const int JoinMethodEnterCode = 0;
    private const int JoinMethodRandom = 1;

    private static async Task<string> CreatePartyAsync(ClientHarness leader)
    {
        await leader.ChooseAsync(MenuOption.CreateParty);
        // Waits for a five-character code and the lobby state together.
        await ClientHarness.Until(() => leader.Views.LobbyCode.Length == 5 && leader.State.CurrentState == GameState.PartyLobby, "the party code");
        return leader.Views.LobbyCode;
    }

    private static async Task ChooseJoinMethodAsync(ClientHarness client, int index)
    {
        await client.ChooseAsync(MenuOption.JoinParty);
        await ClientHarness.Until(() => client.Views.JoinMethodRenders > 0, "the join method");
        // Random join sits one entry below the code entry, so one move south reaches it.
        if (index == JoinMethodRandom) client.Press(InputEventType.Move, Direction.South);
        client.Press(InputEventType.Confirm);
    }

    private static async Task JoinByCodeAsync(ClientHarness member, string code)
    {
        await ChooseJoinMethodAsync(member, JoinMethodEnterCode);
        // The code is written to the channel that the client's code prompt reads from.
        await member.Views.CodeAnswers.Writer.WriteAsync(code);
        await ClientHarness.Until(() => member.Views.LobbyCode == code, "the member in the lobby");
    }

    /// <summary>The member moves to the class and confirms it; the leader's lobby then shows it.</summary>
    private static async Task PickClassAsync(ClientHarness member, ClientHarness leader, string className)
    {
        // ClassIndexInLobby indexes Constants.ClassNames.All. Each Press moves the marker before
        // returning, so every pass reads the new index.
        while (Skirmish.Client.Shared.Constants.ClassNames.All[member.Views.ClassIndexInLobby] != className)
            member.Press(InputEventType.Move, Direction.South);
        member.Press(InputEventType.Confirm);
        // The member's Confirm only counts once the leader's lobby shows that player with that
        // class.
        await ClientHarness.Until(() => leader.Views.LobbyMembers.Exists(m => m.PlayerId == member.Profile.PlayerId && m.ChosenClass == className), $"{className} in the lobby");
    }
}
