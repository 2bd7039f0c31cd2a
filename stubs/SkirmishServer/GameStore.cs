using Skirmish.Client.ClassSelection;
using Skirmish.Client.Network.Messages;
using Skirmish.Client.PartyLobby;
using Skirmish.Client.Shared;

namespace SkirmishServer;

/// <summary>
/// Stand-in for the game server: the sessions, lobbies and player tokens, in memory, and the
/// answers of the HTTP routes. Refusals are plain text.
/// </summary>
public sealed class GameStore
{
    private const int MaxLobbyMembers = 4;

    private readonly object _lock = new();
    private readonly string _replayRoot;
    private readonly List<GameSession> _sessions = new();
    private readonly Dictionary<string, LobbyDto> _lobbies = new();
    private readonly Dictionary<string, (GameSession Session, PlayerState Player)> _tokens = new();

    /// <summary>Starts with two open sessions and one that is closing.</summary>
    public GameStore(string replayRoot)
    {
        _replayRoot = replayRoot;
        AddSession(Constants.SessionStatuses.Open);
        AddSession(Constants.SessionStatuses.Open);
        AddSession(Constants.SessionStatuses.Closing);
    }

    public bool TryGetPlayer(string token, out GameSession session, out PlayerState player)
    {
        lock (_lock)
        {
            var found = _tokens.TryGetValue(token, out var entry);
            (session, player) = entry;
            return found;
        }
    }

    // ─── Sessions ───────────────────────────────────────────────────────────

    /// <summary>Every session but those that ended and have been left by everyone.</summary>
    public List<SessionListItem> ListSessions()
    {
        lock (_lock)
            return _sessions.Where(s => s.Status != Constants.SessionStatuses.Ended || s.PartyCount > 0)
                .Select(s => new SessionListItem(s.Id, s.PartyCount, GameSession.MaxParties, s.Status)).ToList();
    }

    public IResult JoinSession(string sessionId, JoinSessionRequest request)
    {
        var session = FindSession(sessionId);
        if (session is null) return Refuse(404, $"Session {sessionId} was not found.");
        if (request.ClassSelections is not { Count: > 0 }) return Refuse(400, "A party needs at least one player.");
        if (!session.TryAddParty(request.ClassSelections, out var players, out var refusal)) return Refuse(409, refusal);

        Register(session, players);
        return Results.Ok(new JoinSessionResponse(players[0].PartyId, players.Select(p => new PlayerTokenDto(p.Id, p.Token)).ToList()));
    }

    public IResult LeaveSession(string sessionId, string partyId)
    {
        var session = FindSession(sessionId);
        if (session is null) return Refuse(404, $"Session {sessionId} was not found.");
        session.RemoveParty(partyId);
        return Results.Ok();
    }

    // ─── Lobbies ────────────────────────────────────────────────────────────

    public IResult CreateLobby(LobbyRequest request)
    {
        lock (_lock)
        {
            string code;
            do code = new string(Enumerable.Range(0, 5).Select(_ => (char)('A' + Random.Shared.Next(26))).ToArray());
            while (_lobbies.ContainsKey(code));

            var lobby = new LobbyDto
            {
                Code = code,
                LeaderPlayerId = request.PlayerId,
                Members = [new LobbyMember(request.PlayerId, request.DisplayName ?? request.PlayerId, "")],
                Status = Constants.LobbyStatuses.Waiting,
            };
            _lobbies[code] = lobby;
            return Results.Ok(Copy(lobby));
        }
    }

    public IResult GetLobby(string code)
    {
        lock (_lock)
            return _lobbies.TryGetValue(code, out var lobby) ? Results.Ok(Copy(lobby)) : Refuse(404, $"Lobby {code} was not found.");
    }

    public IResult JoinLobby(string code, LobbyRequest request)
    {
        lock (_lock)
        {
            if (!_lobbies.TryGetValue(code, out var lobby)) return Refuse(404, $"Lobby {code} was not found.");
            var refusal = JoinRefusal(lobby, request.PlayerId);
            if (refusal is not null) return Refuse(409, refusal);
            AddMember(lobby, request);
            return Results.Ok(Copy(lobby));
        }
    }

    /// <summary>Joins the first open lobby that still waits and has room.</summary>
    public IResult JoinRandomLobby(LobbyRequest request)
    {
        lock (_lock)
        {
            var lobby = _lobbies.Values.FirstOrDefault(l => l.IsOpen && JoinRefusal(l, request.PlayerId) is null);
            if (lobby is null) return Refuse(404, "No open lobby is waiting for players.");
            AddMember(lobby, request);
            return Results.Ok(Copy(lobby));
        }
    }

    /// <summary>A member leaves; the leader leaving disbands the lobby.</summary>
    public IResult LeaveLobby(string code, LobbyRequest request) => WithMember(code, request.PlayerId, false, lobby =>
    {
        if (lobby.LeaderPlayerId == request.PlayerId)
            lobby.Status = Constants.LobbyStatuses.Disbanded;
        else
            lobby.Members.RemoveAll(m => m.PlayerId == request.PlayerId);
        return null;
    });

    public IResult SetClass(string code, LobbyRequest request) => WithMember(code, request.PlayerId, false, lobby =>
    {
        var chosen = ClassSelectionModel.AvailableClasses.FirstOrDefault(c => c.Equals(request.ChosenClass, StringComparison.OrdinalIgnoreCase));
        if (chosen is null) return $"Unknown class: {request.ChosenClass}.";
        var index = lobby.Members.FindIndex(m => m.PlayerId == request.PlayerId);
        lobby.Members[index] = new LobbyMember(request.PlayerId, lobby.Members[index].DisplayName, chosen);
        return null;
    });

    public IResult SetOpen(string code, LobbyRequest request) => WithMember(code, request.PlayerId, true, lobby =>
    {
        lobby.IsOpen = request.IsOpen;
        return null;
    });

    /// <summary>
    /// Puts the whole party into the named session, or the first open one with room, once every
    /// member has a class.
    /// </summary>
    public IResult Launch(string code, LobbyRequest request) => WithMember(code, request.PlayerId, true, lobby =>
    {
        if (lobby.Members.Exists(m => string.IsNullOrEmpty(m.ChosenClass))) return "Every member must choose a class first.";
        var sessions = request.SessionId is null ? _sessions.ToList() : _sessions.Where(s => s.Id == request.SessionId).ToList();
        var members = lobby.Members.Select(m => new ClassSelection(m.PlayerId, m.ChosenClass, m.DisplayName)).ToList();
        foreach (var session in sessions)
        {
            if (!session.TryAddParty(members, out var players, out _)) continue;
            Register(session, players);
            lobby.Status = Constants.LobbyStatuses.Launched;
            lobby.SessionId = session.Id;
            lobby.PlayerTokens = players.ToDictionary(p => p.Id, p => p.Token);
            return null;
        }
        return "No open session has room for the party.";
    });

    // ─── Helpers ────────────────────────────────────────────────────────────

    private void AddSession(string status)
    {
        var session = new GameSession(status, _replayRoot);
        // An ended session is replaced, so there is always somewhere to play.
        session.Ended += () => AddSession(Constants.SessionStatuses.Open);
        lock (_lock) _sessions.Add(session);
    }

    private GameSession? FindSession(string id)
    {
        lock (_lock) return _sessions.Find(s => s.Id == id);
    }

    private void Register(GameSession session, List<PlayerState> players)
    {
        lock (_lock)
            foreach (var p in players)
                _tokens[p.Token] = (session, p);
    }

    private static string? JoinRefusal(LobbyDto lobby, string playerId) =>
        lobby.Status != Constants.LobbyStatuses.Waiting ? $"Lobby {lobby.Code} is {lobby.Status}."
        : lobby.Members.Count >= MaxLobbyMembers && !lobby.Members.Exists(m => m.PlayerId == playerId) ? $"Lobby {lobby.Code} is full."
        : null;

    private static void AddMember(LobbyDto lobby, LobbyRequest request)
    {
        if (!lobby.Members.Exists(m => m.PlayerId == request.PlayerId))
            lobby.Members.Add(new LobbyMember(request.PlayerId, request.DisplayName ?? request.PlayerId, ""));
    }

    /// <summary>
    /// Runs a change of a waiting lobby by one of its members (the leader, where leaderOnly); the
    /// change returns a refusal or null.
    /// </summary>
    private IResult WithMember(string code, string playerId, bool leaderOnly, Func<LobbyDto, string?> change)
    {
        lock (_lock)
        {
            if (!_lobbies.TryGetValue(code, out var lobby)) return Refuse(404, $"Lobby {code} was not found.");
            if (!lobby.Members.Exists(m => m.PlayerId == playerId)) return Refuse(403, "You are not in this lobby.");
            if (leaderOnly && lobby.LeaderPlayerId != playerId) return Refuse(403, "Only the leader can do that.");
            if (lobby.Status != Constants.LobbyStatuses.Waiting) return Refuse(409, $"Lobby {code} is {lobby.Status}.");
            var refusal = change(lobby);
            return refusal is null ? Results.Ok(Copy(lobby)) : Refuse(409, refusal);
        }
    }

    private static LobbyDto Copy(LobbyDto lobby) => new()
    {
        Code = lobby.Code,
        LeaderPlayerId = lobby.LeaderPlayerId,
        Members = new(lobby.Members),
        Status = lobby.Status,
        IsOpen = lobby.IsOpen,
        SessionId = lobby.SessionId,
        PlayerTokens = lobby.PlayerTokens is null ? null : new(lobby.PlayerTokens),
    };

    private static IResult Refuse(int status, string text) => Results.Text(text, "text/plain", statusCode: status);
}
