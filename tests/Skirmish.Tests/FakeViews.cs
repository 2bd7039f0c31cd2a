/*
 * Implements every client view interface on one object, so a test can read what the controllers
 * last asked to show. Render methods copy model fields into public fields. Render counters are
 * bumped with Interlocked because the client runs on another task while the test polls. Name
 * prompts answer from the NameAnswers queue. Code prompts wait on the CodeAnswers channel until
 * the test writes an answer. The methods for partial redraws, clearing and replay controls do
 * nothing.
 */
using System.Threading.Channels;
using Skirmish.Client.Cheats;
using Skirmish.Client.ClassSelection;
using Skirmish.Client.CombatEffects;
using Skirmish.Client.Dungeon;
using Skirmish.Client.Entities;
using Skirmish.Client.MainMenu;
using Skirmish.Client.Messages;
using Skirmish.Client.Network.Messages;
using Skirmish.Client.PartyLobby;
using Skirmish.Client.Player;
using Skirmish.Client.Replay;
using Skirmish.Client.Session;
using Skirmish.Client.SessionBrowser;
using Skirmish.Client.Shared;
using Skirmish.Client.Spectate;

namespace Skirmish.Tests;

/// <summary>
/// Every view the client draws, recording what it was last asked to show instead of drawing it.
/// Prompts answer from what the test queued.
/// </summary>
internal sealed class FakeViews : IMainMenuView, IClassSelectionView, ISessionBrowserView, IPartyLobbyView,
    IDungeonView, IEntityView, IPlayerView, IGameMessageView, ICheatView, ICombatEffectView, ISpectateView, IEndScreenView,
    IReplayControlView
{
    /// <summary>
    /// Stays -1 until the first main menu render. ChooseAsync therefore waits for MenuRenders &gt;
    /// 0 before comparing it.
    /// </summary>
    public int MenuIndex = -1;
    public int MenuRenders;
    public string MenuName = "";
    public int ClassIndex = -1;
    public IReadOnlyList<SessionListItem>? Sessions;
    public int BrowserRenders;
    public int JoinMethodIndex = -1;
    public int JoinMethodRenders;
    public int CodePrompts;
    public string LobbyCode = "";
    public List<LobbyMember> LobbyMembers = new();
    public bool LobbyOpen;
    public int ClassIndexInLobby;
    public int MapRenders;
    public Position PlayerPosition;
    public List<EntityState> Entities = new();
    public PlayerModel? Hud;
    public readonly HashSet<string> MessagesSeen = new();
    public int CheatPanelRenders;
    public Dictionary<string, bool> CheatToggles = new();
    public readonly HashSet<char> EffectGlyphsSeen = new();
    public string SpectateTarget = "";
    public int SpectateTotal;
    public DeathModel? SpectateStats;
    public EndScreenModel? EndScreen;

    /// <summary>
    /// Queue.Dequeue throws InvalidOperationException when the queue is empty, so a test must queue
    /// an answer before the client prompts for a name.
    /// </summary>
    public Queue<string?> NameAnswers { get; } = new();
    /// <summary>
    /// The channel is unbounded, so writes never block. A code can be queued before the prompt
    /// opens or after it is already waiting.
    /// </summary>
    public Channel<string?> CodeAnswers { get; } = Channel.CreateUnbounded<string?>();

    /// <summary>
    /// A fixed value of 3, whatever the model.
    /// </summary>
    public int ReservedRows => 3;
    public bool IsVisible { get; private set; }

    public void Render(MainMenuModel model)
    {
        (MenuIndex, MenuName) = (model.SelectedIndex, model.PlayerDisplayName);
        Interlocked.Increment(ref MenuRenders);
    }

    public string? PromptForName(string currentName) => NameAnswers.Dequeue();

    public void Render(IReadOnlyList<string> classes, int selectedIndex, string playerDisplayName) => ClassIndex = selectedIndex;

    public void Render(IReadOnlyList<SessionListItem> sessions, int selectedIndex, string playerDisplayName)
    {
        Sessions = sessions;
        Interlocked.Increment(ref BrowserRenders);
    }

    /// <summary>
    /// Members are copied with ToList, so later changes to the model's list do not alter what the
    /// test reads.
    /// </summary>
    public void RenderLobby(PartyLobbyModel model, string playerDisplayName) =>
        (LobbyCode, LobbyMembers, LobbyOpen, ClassIndexInLobby) = (model.Code, model.Members.ToList(), model.IsOpen, model.ClassSelectionIndex);

    public void RenderJoinMethodSelection(int selectedIndex, string playerDisplayName)
    {
        JoinMethodIndex = selectedIndex;
        Interlocked.Increment(ref JoinMethodRenders);
    }

    public Task<string> PromptForCodeAsync()
    {
        Interlocked.Increment(ref CodePrompts);
        // The read waits until the test writes a code. The null-forgiving operator lets a queued
        // null reach the caller as null even though the return type is non-nullable.
        return CodeAnswers.Reader.ReadAsync().AsTask()!;
    }

    public void RenderAll(DungeonModel model, Position playerPos)
    {
        PlayerPosition = playerPos;
        Interlocked.Increment(ref MapRenders);
    }

    public void RefreshCell(int x, int y, DungeonModel model) { }

    /// <summary>
    /// Keeps only the latest set of entities, copied so later changes to the caller's sequence do
    /// not show through.
    /// </summary>
    public void RenderEntities(IEnumerable<EntityState> entities, string? ownPlayerId, string? ownPartyId) => Entities = entities.ToList();

    public void ClearEntity(string entityId) { }

    public void RenderHUD(PlayerModel model) => Hud = model;

    public void RenderMessages(GameMessageModel model)
    {
        // Every message text ever displayed is added and nothing here removes one. Saw can
        // therefore find a message after it has left the visible list.
        lock (MessagesSeen)
            foreach (var message in model.GetDisplayMessages())
                MessagesSeen.Add(message.Text);
    }

    /// <summary>
    /// Matches by substring, so a fragment such as a name is enough.
    /// </summary>
    public bool Saw(string text) { lock (MessagesSeen) return MessagesSeen.Any(m => m.Contains(text)); }

    public void RenderCheatPanel(CheatModel model, int currentPage)
    {
        IsVisible = true;
        // Copies the toggle states, so later changes to the model do not show through.
        CheatToggles = new(model.ToggleStates);
        Interlocked.Increment(ref CheatPanelRenders);
    }

    public void HideCheatPanel() => IsVisible = false;

    public void RenderEffects(CombatEffectModel model)
    {
        // Glyphs accumulate like messages, so a short-lived effect stays visible to the test after
        // it ends.
        lock (EffectGlyphsSeen)
            foreach (var effect in model.ActiveEffects.Values)
                EffectGlyphsSeen.Add(effect.Glyph);
    }

    /// <summary>
    /// targetIndex is not stored; only the stats, the target's name and the total are kept.
    /// </summary>
    public void RenderSpectateBanner(DeathModel? stats, string targetName, int targetIndex, int totalTargets) =>
        (SpectateStats, SpectateTarget, SpectateTotal) = (stats, targetName, totalTargets);

    public void RenderEndScreen(EndScreenModel model) => EndScreen = model;

    public void Render(ReplayControlModel model) { }

    public void Clear() { }
}
