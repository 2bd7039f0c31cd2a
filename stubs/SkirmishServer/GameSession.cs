using Microsoft.AspNetCore.SignalR;
using Skirmish.Client.Cheats;
using Skirmish.Client.Entities;
using Skirmish.Client.Inventory;
using Skirmish.Client.Network.Messages;
using Skirmish.Client.Replay;
using Skirmish.Client.Session;
using Skirmish.Client.Shared;
using Skirmish.Shared.Events;

namespace SkirmishServer;

/// <summary>
/// Stand-in for the game server: one session's world. Every input or cheat is one tick; after it
/// each connection is sent what changed for it, then its messages, the cheat result and the events.
/// </summary>
public sealed class GameSession
{
    public const int MaxParties = 4;

    private static readonly List<CheatDefinition> Cheats =
    [
        new("god_mode", "God Mode", true),
        new("level_up", "Level Up", false),
        new("aoe_blast", "AoE Blast", false),
        new("spawn_monster", "Spawn Monster", false),
        new("drop_artifact", "Drop Artifact", false),
        new("close_session", "Close Session", false),
        new("die", "Die", false),
        new("win", "Win", false),
        new("eliminate_all", "Eliminate All", false),
    ];

    private static readonly Dictionary<string, (int X, int Y)> Offsets = new()
    {
        ["N"] = (0, -1), ["S"] = (0, 1), ["E"] = (1, 0), ["W"] = (-1, 0),
        ["NE"] = (1, -1), ["NW"] = (-1, -1), ["SE"] = (1, 1), ["SW"] = (-1, 1),
    };

    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly string _replayRoot;
    private readonly List<PlayerState> _players = new();
    private readonly List<WorldEntity> _entities = new();
    private readonly List<PlayerConnection> _connections = new();
    private readonly HashSet<string> _parties = new();
    private readonly HashSet<int> _levelsMade = new();
    private readonly List<(int Depth, CombatEventDto Event)> _combat = new();
    /// <summary>Events of the current tick, sent after its deltas and messages.</summary>
    private readonly List<Outgoing> _events = new();
    private int _nextEntity;
    private int _nextSpawn;
    private int _tick;

    public GameSession(string status, string replayRoot)
    {
        Status = status;
        _replayRoot = replayRoot;
    }

    public string Id { get; } = Guid.NewGuid().ToString();
    public string Status { get; private set; }
    public int PartyCount => _parties.Count;

    /// <summary>Raised when the session ends, so the store can open another.</summary>
    public event Action? Ended;

    /// <summary>
    /// Adds one party; refused with a reason while the session is not open or already full.
    /// </summary>
    public bool TryAddParty(IEnumerable<ClassSelection> members, out List<PlayerState> players, out string refusal)
    {
        _gate.Wait();
        try
        {
            players = new();
            refusal = Status != Constants.SessionStatuses.Open
                ? $"This session is {Status} and accepts no new parties."
                : _parties.Count >= MaxParties ? $"This session is full ({MaxParties} parties)." : "";
            if (refusal != "") return false;

            var partyId = Guid.NewGuid().ToString("N");
            _parties.Add(partyId);
            EnsureLevel(1);
            foreach (var member in members)
            {
                // A player who joins again starts a new character.
                _players.RemoveAll(p => p.Id == member.PlayerId && !p.Connected);
                var player = new PlayerState(member.PlayerId, member.DisplayName ?? member.PlayerId, member.Class, partyId, _tick);
                (player.X, player.Y) = DungeonMap.Spawns[_nextSpawn++ % DungeonMap.Spawns.Length];
                _players.Add(player);
                players.Add(player);
            }
            return true;
        }
        finally { _gate.Release(); }
    }

    public void RemoveParty(string partyId)
    {
        _gate.Wait();
        try
        {
            _parties.Remove(partyId);
            _players.RemoveAll(p => p.PartyId == partyId && !p.Connected);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Sends the full snapshot, the cheat list, a welcome message and the first tick delta, and
    /// starts recording the connection.
    /// </summary>
    public Task ConnectAsync(string connectionId, PlayerState player, IHubClients<IClientProxy> clients) => RunAsync(clients, outgoing =>
    {
        var header = new ReplayHeader
        {
            SessionId = Id, PlayerId = player.Id, PlayerClass = player.ClassName, DisplayName = player.DisplayName,
            StartedAtUtc = DateTime.UtcNow.ToString("o"), ServerTickRate = 20, FormatVersion = 1,
        };
        var connection = new PlayerConnection(connectionId, player,
            new ReplayRecorder(Path.Combine(_replayRoot, Id, player.Id + ".skrm"), header));
        _connections.Add(connection);
        player.Connected = true;

        connection.Depth = player.Depth;
        outgoing.Add(new(connection, "ReceiveFullSnapshot", Snapshot(player), ReplayFrameType.FullSnapshot));
        outgoing.Add(new(connection, "ReceiveCheatList", Cheats, null));
        outgoing.Add(new(connection, "ReceiveGameMessages",
            new List<GameMessage> { new($"Welcome to the dungeon, {player.DisplayName}!", (int)MessageCategory.System) },
            ReplayFrameType.GameMessages));
        // Everyone else sees the newcomer at once.
        foreach (var c in _connections) AddView(outgoing, c);
    });

    public Task DisconnectAsync(string connectionId, IHubClients<IClientProxy> clients) => RunAsync(clients, outgoing =>
    {
        var connection = _connections.Find(c => c.ConnectionId == connectionId);
        if (connection is null) return;
        _connections.Remove(connection);
        connection.Recorder.Dispose();
        connection.Player.Connected = _connections.Exists(c => c.Player == connection.Player);
        // A party whose players have all left frees its place in the session.
        var partyId = connection.Player.PartyId;
        if (!_players.Exists(p => p.PartyId == partyId && p.Connected))
        {
            _parties.Remove(partyId);
            _players.RemoveAll(p => p.PartyId == partyId);
        }
        foreach (var c in _connections) AddView(outgoing, c);
    });

    public Task InputAsync(string connectionId, InputMessage input, IHubClients<IClientProxy> clients) =>
        TickAsync(connectionId, clients, player => { Apply(player, input); return null; });

    public Task CheatAsync(string connectionId, string cheatId, IHubClients<IClientProxy> clients) =>
        TickAsync(connectionId, clients, player => RunCheat(player, cheatId));

    /// <summary>From now on the connection also sees the world through the target.</summary>
    public Task SetSpectateTargetAsync(string connectionId, string targetPlayerId, IHubClients<IClientProxy> clients) => RunAsync(clients, outgoing =>
    {
        var connection = _connections.Find(c => c.ConnectionId == connectionId);
        var target = _players.Find(p => p.Id == targetPlayerId && p.IsAlive && p.Connected);
        if (connection is null || target is null) return;
        connection.SpectateTarget = target;
        AddView(outgoing, connection);
    });

    private Task TickAsync(string connectionId, IHubClients<IClientProxy> clients, Func<PlayerState, CheatResult?> action) => RunAsync(clients, outgoing =>
    {
        var caller = _connections.Find(c => c.ConnectionId == connectionId);
        if (caller is null) return;
        _combat.Clear();
        var result = action(caller.Player);
        _tick++;

        foreach (var c in _connections) AddView(outgoing, c);
        foreach (var c in _connections.Where(c => c.Player.Messages.Count > 0))
            outgoing.Add(new(c, "ReceiveGameMessages", c.Player.Messages.ToList(), ReplayFrameType.GameMessages));
        foreach (var p in _players) p.Messages.Clear();
        if (result is not null)
            outgoing.Add(new(caller, "ReceiveCheatResult", result, ReplayFrameType.CheatResult));
    });

    /// <summary>
    /// Changes the world under the gate, then sends what the change produced, in order, each
    /// message recorded to its connection's replay first.
    /// </summary>
    private async Task RunAsync(IHubClients<IClientProxy> clients, Action<List<Outgoing>> change)
    {
        await _gate.WaitAsync();
        try
        {
            var outgoing = new List<Outgoing>();
            _events.Clear();
            change(outgoing);
            outgoing.AddRange(_events);
            foreach (var o in outgoing)
            {
                if (o.Frame is { } frame) o.To.Recorder.Record(frame, _tick, o.Payload);
                await clients.Client(o.To.ConnectionId).SendAsync(o.Method, o.Payload);
            }
        }
        finally { _gate.Release(); }
    }

    // ─── What a connection sees ─────────────────────────────────────────────

    private static FullSnapshot Snapshot(PlayerState subject) =>
        new(DungeonMap.Width, DungeonMap.Height, DungeonMap.Tiles, subject.ToDelta(), subject.Depth);

    /// <summary>
    /// Adds the tick delta of one connection: the tiles that came into or left sight, the entities
    /// that changed or went, the combat in sight and its subject's own state. A new depth is
    /// preceded by its full snapshot.
    /// </summary>
    private void AddView(List<Outgoing> outgoing, PlayerConnection c)
    {
        var subject = c.Subject;
        if (c.Depth != subject.Depth)
        {
            c.Depth = subject.Depth;
            c.Known.Clear();
            c.Visible = new();
            outgoing.Add(new(c, "ReceiveFullSnapshot", Snapshot(subject), ReplayFrameType.FullSnapshot));
        }

        var visible = DungeonMap.VisibleFrom(subject.X, subject.Y);
        if (subject == c.Player)
            foreach (var (x, y) in visible) subject.Explored.Add((subject.Depth, x, y));
        var tiles = visible.Except(c.Visible).Select(t => new TileDelta(t.X, t.Y, true))
            .Concat(c.Visible.Except(visible).Select(t => new TileDelta(t.X, t.Y, false)))
            .ToList();
        c.Visible = visible;

        var current = EntitiesOn(subject.Depth).ToDictionary(e => e.EntityId);
        var changed = current.Values.Where(e => !c.Known.TryGetValue(e.EntityId, out var known) || known != e).ToList();
        foreach (var id in c.Known.Keys.Except(current.Keys).ToList())
        {
            changed.Add(c.Known[id] with { Removed = true });
            c.Known.Remove(id);
        }
        foreach (var e in current.Values) c.Known[e.EntityId] = e;

        var combat = _combat.Where(x => x.Depth == subject.Depth && visible.Contains((x.Event.OriginX, x.Event.OriginY)))
            .Select(x => x.Event).ToList();
        outgoing.Add(new(c, "ReceiveTickDelta", new TickDelta(_tick, changed, tiles, subject.ToDelta(), combat), ReplayFrameType.TickDelta));
    }

    private IEnumerable<EntityDelta> EntitiesOn(int depth) =>
        _players.Where(p => p.Connected && p.Depth == depth)
            .Select(p => new EntityDelta(p.Id, (int)EntityType.Player, new PositionDto(p.X, p.Y), p.Hp, false, PartyId: p.PartyId))
            .Concat(_entities.Where(e => !e.Gone && e.Depth == depth)
                .Select(e => new EntityDelta(e.Id, (int)e.Type, new PositionDto(e.X, e.Y), e.Hp, false, e.EnemyConfigId, e.Item?.ItemId)));

    private void Broadcast(string method, object payload, ReplayFrameType frame)
    {
        foreach (var c in _connections) _events.Add(new(c, method, payload, frame));
    }

    // ─── Inputs ─────────────────────────────────────────────────────────────

    private void Apply(PlayerState p, InputMessage input)
    {
        // The dead only watch.
        if (!p.IsAlive) return;
        switch (input.InputType)
        {
            case InputTypes.Move:
                Move(p, input.Direction ?? "");
                break;
            case InputTypes.Attack:
                Strike(p, p.Hand1?.DamageMin ?? 1, p.Hand1?.DamageMax ?? 2);
                break;
            case InputTypes.SecondaryAttack when p.Bar < 3:
                p.Say($"Not enough {p.BarType} for an off-hand strike.", MessageCategory.System);
                break;
            case InputTypes.SecondaryAttack:
                p.Bar -= 3;
                Strike(p, 2, 4);
                break;
            case InputTypes.Interact:
                Interact(p);
                break;
            case InputTypes.UseHotSlot:
                UsePotion(p, input.Direction == "2");
                break;
        }
    }

    private void Move(PlayerState p, string direction)
    {
        if (!Offsets.TryGetValue(direction, out var d)) return;
        p.Facing = direction;
        int x = p.X + d.X, y = p.Y + d.Y;
        // Walking into a monster attacks it.
        if (MonsterAt(p.Depth, x, y) is not null)
        {
            Strike(p, p.Hand1?.DamageMin ?? 1, p.Hand1?.DamageMax ?? 2);
            return;
        }
        if (!DungeonMap.IsWalkable(x, y))
        {
            p.Say("A wall blocks the way.", MessageCategory.System);
            return;
        }
        if (_players.Exists(o => o != p && o.Connected && o.IsAlive && o.Depth == p.Depth && o.X == x && o.Y == y))
            return;
        (p.X, p.Y) = (x, y);
        p.Steps++;
    }

    /// <summary>A melee blow at the cell the player faces; a monster that lives hits back.</summary>
    private void Strike(PlayerState p, int damageMin, int damageMax)
    {
        var d = Offsets[p.Facing];
        int x = p.X + d.X, y = p.Y + d.Y;
        var monster = MonsterAt(p.Depth, x, y);
        if (monster is null)
        {
            AddCombat(p.Id, p.Depth, CombatEventTypes.Whiff, p.X, p.Y, p.Facing, [x], [y], false);
            p.Say("You swing at empty air.", MessageCategory.Combat);
            return;
        }

        var killed = Hurt(p, monster, Random.Shared.Next(damageMin, damageMax + 1));
        AddCombat(p.Id, p.Depth, CombatEventTypes.MeleeHit, p.X, p.Y, p.Facing, [x], [y], killed);
        if (killed) return;

        var back = Offsets.First(o => o.Value == (-d.X, -d.Y)).Key;
        AddCombat(monster.Id, p.Depth, CombatEventTypes.MeleeHit, monster.X, monster.Y, back, [p.X], [p.Y], false);
        TakeDamage(p, monster, 2);
    }

    /// <summary>Returns true when the blow kills the monster.</summary>
    private bool Hurt(PlayerState p, WorldEntity monster, int damage)
    {
        monster.Hp = Math.Max(0, monster.Hp - damage);
        p.DamageDealt += damage;
        if (monster.Hp > 0)
        {
            p.Say($"You hit the {monster.EnemyConfigId} for {damage}.", MessageCategory.Combat);
            return false;
        }

        p.MonstersKilled++;
        p.Say($"You kill the {monster.EnemyConfigId}!", MessageCategory.Kill);
        Broadcast("ReceiveDeathEvent", new DeathEventPayload(monster.Id, p.Id), ReplayFrameType.DeathEvent);
        p.Xp += 10;
        p.Say("+10 XP", MessageCategory.Xp);
        while (p.Xp >= p.Level * 10) LevelUp(p);
        return true;
    }

    private void TakeDamage(PlayerState p, WorldEntity monster, int damage)
    {
        var attacker = $"The {monster.EnemyConfigId}";
        if (p.GodMode)
        {
            p.Say($"{attacker}'s blow glances off you.", MessageCategory.Combat);
            return;
        }
        p.Hp = Math.Max(0, p.Hp - damage);
        p.DamageTaken += damage;
        p.Say($"{attacker} hits you for {damage}.", MessageCategory.Combat);
        if (p.Hp == 0) Kill(p, "slain", monster.Id);
    }

    private void LevelUp(PlayerState p)
    {
        p.Level++;
        p.MaxHp += 5;
        p.Hp = p.MaxHp;
        p.Say($"You reach level {p.Level}!", MessageCategory.LevelUp);
        Broadcast("ReceiveLevelUpEvent", new LevelUpEventPayload(p.Level, p.Id), ReplayFrameType.LevelUpEvent);
    }

    private void Interact(PlayerState p)
    {
        var item = _entities.Find(e => e.Type == EntityType.Item && !e.Gone && e.Depth == p.Depth && e.X == p.X && e.Y == p.Y);
        if (item is not null)
        {
            item.Gone = true;
            var loot = item.Item!;
            switch ((ItemType)loot.ItemType)
            {
                case ItemType.Weapon: p.Hand1 = loot; break;
                case ItemType.Armor: p.Armor = loot; break;
                case ItemType.Consumable when loot.ItemId == Constants.ItemIds.HealthPotion: p.Potion1 = loot; break;
                case ItemType.Consumable: p.Potion2 = loot; break;
                case ItemType.Trinket when loot.ItemId == Constants.ItemIds.ArtifactOfAscension: p.ArtifactSlot = loot; break;
                default: p.Trinket = loot; break;
            }
            p.ItemsLooted++;
            p.Say($"You pick up the {loot.ItemName}.", MessageCategory.Pickup);
            return;
        }

        switch (DungeonMap.TileAt(p.X, p.Y))
        {
            case TileType.DownStair:
                p.Depth++;
                p.MaxDepth = Math.Max(p.MaxDepth, p.Depth);
                EnsureLevel(p.Depth);
                (p.X, p.Y) = DungeonMap.Spawns[0];
                p.Say($"You descend to depth {p.Depth}.", MessageCategory.System);
                break;
            case TileType.UpStair:
                p.Say("The way up is sealed.", MessageCategory.System);
                break;
            default:
                p.Say("There is nothing here.", MessageCategory.System);
                break;
        }
    }

    private void UsePotion(PlayerState p, bool energy)
    {
        var potion = energy ? p.Potion2 : p.Potion1;
        if (potion is null || potion.Charges <= 0)
        {
            p.Say($"You have no {(energy ? "energy" : "health")} potion left.", MessageCategory.System);
            return;
        }

        var left = potion.Charges > 1 ? potion with { Charges = potion.Charges - 1 } : null;
        if (energy)
        {
            p.Potion2 = left;
            p.Bar = p.MaxBar;
        }
        else
        {
            p.Potion1 = left;
            p.Hp = Math.Min(p.MaxHp, p.Hp + 10);
        }
        p.PotionsUsed++;
        p.Say($"You drink the {potion.ItemName}.", MessageCategory.System);
    }

    // ─── Cheats ─────────────────────────────────────────────────────────────

    private CheatResult RunCheat(PlayerState p, string cheatId)
    {
        if (!p.IsAlive)
            return new(cheatId, false, null, "The dead cannot cheat.");
        switch (cheatId)
        {
            case "god_mode":
                p.GodMode = !p.GodMode;
                return new(cheatId, true, p.GodMode, p.GodMode ? "God mode on." : "God mode off.");
            case "level_up":
                LevelUp(p);
                return new(cheatId, true, null, $"You are now level {p.Level}.");
            case "aoe_blast":
            {
                var cells = Offsets.Values.Select(o => (X: p.X + o.X, Y: p.Y + o.Y)).Where(c => DungeonMap.IsWalkable(c.X, c.Y)).ToList();
                var hit = cells.Select(c => MonsterAt(p.Depth, c.X, c.Y)).OfType<WorldEntity>().ToList();
                var kills = hit.Count(m => Hurt(p, m, 6));
                AddCombat(p.Id, p.Depth, CombatEventTypes.AoeBlast, p.X, p.Y, "", cells.Select(c => c.X).ToArray(), cells.Select(c => c.Y).ToArray(), kills > 0, "magical");
                return new(cheatId, true, null, $"The blast hits {hit.Count} monster(s) and kills {kills}.");
            }
            case "spawn_monster":
            {
                var free = Offsets.Values.Select(o => (X: p.X + o.X, Y: p.Y + o.Y))
                    .FirstOrDefault(c => DungeonMap.IsWalkable(c.X, c.Y) && MonsterAt(p.Depth, c.X, c.Y) is null
                        && !_players.Exists(o => o.Connected && o.Depth == p.Depth && o.X == c.X && o.Y == c.Y), (X: -1, Y: -1));
                if (free.X < 0) return new(cheatId, false, null, "There is no room for a monster here.");
                _entities.Add(NewMonster(p.Depth, free.X, free.Y));
                return new(cheatId, true, null, "A goblin appears beside you.");
            }
            case "drop_artifact":
                _entities.Add(new WorldEntity
                {
                    Id = $"i{++_nextEntity}", Type = EntityType.Item, Depth = p.Depth, X = p.X, Y = p.Y, Item = Items.Artifact(),
                });
                Broadcast("ReceiveArtifactDroppedEvent", new ArtifactDroppedEventPayload(p.Id, p.Depth), ReplayFrameType.ArtifactDroppedEvent);
                return new(cheatId, true, null, "The artifact lies at your feet.");
            case "close_session":
                Status = Constants.SessionStatuses.Closing;
                Broadcast("ReceiveSessionClosingEvent", new SessionClosingEventPayload("cheat"), ReplayFrameType.SessionClosingEvent);
                return new(cheatId, true, null, "The session is closing.");
            case "die":
                p.DamageTaken += p.Hp;
                Kill(p, "slain", p.Id);
                return new(cheatId, true, null, "You died.");
            case "win":
                End(p.PartyId, SessionEndReasons.ArtifactEscaped);
                return new(cheatId, true, null, "Your party escapes with the artifact.");
            case "eliminate_all":
                End(null, SessionEndReasons.AllEliminated);
                return new(cheatId, true, null, "Every party is eliminated.");
            default:
                return new(cheatId, false, null, $"Unknown cheat: {cheatId}.");
        }
    }

    /// <summary>
    /// Tells the dying player who of the party still lives and, when nobody does, the whole party's
    /// stats; whoever watched the dying player is moved on to the next living member.
    /// </summary>
    private void Kill(PlayerState p, string reason, string killedBy)
    {
        p.Hp = 0;
        p.DeathTick = _tick;
        Broadcast("ReceiveDeathEvent", new DeathEventPayload(p.Id, killedBy), ReplayFrameType.DeathEvent);
        var party = _players.Where(m => m.PartyId == p.PartyId).ToList();
        var alive = party.Where(m => m.IsAlive && m.Connected).ToList();
        var partyStats = alive.Count == 0 ? party : party.Where(m => !m.IsAlive && m != p).ToList();
        var payload = new PermadeathEventPayload(p.Id, reason, p.Stats(_tick),
            alive.Select(m => new AlivePartyMemberDto(m.Id, m.DisplayName)).ToArray(),
            partyStats.Select(m => m.Stats(_tick)).ToArray());
        foreach (var c in _connections.Where(c => c.Player == p))
            _events.Add(new(c, "ReceivePermadeathEvent", payload, ReplayFrameType.PermadeathEvent));

        foreach (var c in _connections.Where(c => c.SpectateTarget == p))
        {
            c.SpectateTarget = alive.FirstOrDefault();
            _events.Add(new(c, "ReceiveSpectateTargetDiedEvent",
                new SpectateTargetDiedEventPayload(p.Id, c.SpectateTarget?.Id, alive.Count, p.Stats(_tick)),
                ReplayFrameType.SpectateTargetDied));
        }
    }

    private void End(string? winnerPartyId, string reason)
    {
        Status = Constants.SessionStatuses.Ended;
        Broadcast("ReceiveSessionEndedEvent",
            new SessionEndedEventPayload(winnerPartyId, reason, _tick, _players.Select(m => m.Stats(_tick)).ToArray()),
            ReplayFrameType.SessionEndedEvent);
        Ended?.Invoke();
    }

    // ─── World ──────────────────────────────────────────────────────────────

    /// <summary>A depth gets its monster and its item the first time anyone needs it.</summary>
    private void EnsureLevel(int depth)
    {
        if (!_levelsMade.Add(depth)) return;
        _entities.Add(NewMonster(depth, DungeonMap.MonsterSpot.X, DungeonMap.MonsterSpot.Y));
        _entities.Add(new WorldEntity
        {
            Id = $"i{++_nextEntity}", Type = EntityType.Item, Depth = depth,
            X = DungeonMap.ItemSpot.X, Y = DungeonMap.ItemSpot.Y, Item = Items.FloorLoot(depth),
        });
    }

    private WorldEntity NewMonster(int depth, int x, int y) => new()
    {
        Id = $"m{++_nextEntity}", Type = EntityType.Monster, Depth = depth, X = x, Y = y, Hp = 8, EnemyConfigId = "goblin",
    };

    private WorldEntity? MonsterAt(int depth, int x, int y) =>
        _entities.Find(e => e.Type == EntityType.Monster && e.Hp > 0 && e.Depth == depth && e.X == x && e.Y == y);

    private void AddCombat(string attackerId, int depth, string type, int x, int y, string direction, int[] xs, int[] ys, bool isKill, string damageType = "physical") =>
        _combat.Add((depth, new CombatEventDto(type, attackerId, x, y, direction, xs, ys, damageType, isKill)));

    private sealed record Outgoing(PlayerConnection To, string Method, object Payload, ReplayFrameType? Frame);
}
