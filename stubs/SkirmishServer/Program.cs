// Stand-in for the game server, which is another program: the HTTP routes for sessions and
// lobbies, the game hub at /hubs/game (MessagePack), nine cheats, a .skrm recording of every
// connection under replays/ and a telemetry sink at POST /batch/, all in memory.
using SkirmishServer;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR().AddMessagePackProtocol();
builder.Services.AddSingleton(new GameStore(Path.Combine(Directory.GetCurrentDirectory(), "replays")));

var app = builder.Build();
var store = app.Services.GetRequiredService<GameStore>();

app.MapGet("/api/sessions", () => store.ListSessions());
app.MapPost("/api/sessions/{id}/join", (string id, JoinSessionRequest request) => store.JoinSession(id, request));
app.MapPost("/api/sessions/{id}/leave", (string id, LeaveSessionRequest request) => store.LeaveSession(id, request.PartyId));

app.MapPost("/api/lobbies", (LobbyRequest request) => store.CreateLobby(request));
app.MapPost("/api/lobbies/random", (LobbyRequest request) => store.JoinRandomLobby(request));
app.MapGet("/api/lobbies/{code}", (string code) => store.GetLobby(code));
app.MapPost("/api/lobbies/{code}/join", (string code, LobbyRequest request) => store.JoinLobby(code, request));
app.MapPost("/api/lobbies/{code}/leave", (string code, LobbyRequest request) => store.LeaveLobby(code, request));
app.MapPost("/api/lobbies/{code}/class", (string code, LobbyRequest request) => store.SetClass(code, request));
app.MapPost("/api/lobbies/{code}/open", (string code, LobbyRequest request) => store.SetOpen(code, request));
app.MapPost("/api/lobbies/{code}/launch", (string code, LobbyRequest request) => store.Launch(code, request));

app.MapHub<GameHub>("/hubs/game");

// Each batch the client's telemetry posts becomes one line of telemetry-received.jsonl.
var telemetryLock = new SemaphoreSlim(1, 1);
app.MapPost("/batch/", async (HttpRequest request) =>
{
    var body = await new StreamReader(request.Body).ReadToEndAsync();
    await telemetryLock.WaitAsync();
    try { await File.AppendAllTextAsync("telemetry-received.jsonl", body.ReplaceLineEndings(" ") + "\n"); }
    finally { telemetryLock.Release(); }
    return Results.Ok();
});

app.Run();

public partial class Program;
