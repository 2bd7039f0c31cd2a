using System.Text.Json;
using Skirmish.Client.Shared.Logging;
using Skirmish.Client.Shared.Telemetry;
using Skirmish.Client.Terminal.Telemetry;

namespace Skirmish.Tests;

/// <summary>Telemetry as logs/client_config.json sets it, and the log file.</summary>
public class TelemetryLoggingTests
{
    [Fact]
    public void FactoryFallsBackToNoTelemetryUnlessTheFileAsksForAWorkingMode()
    {
        var directory = Directory.CreateTempSubdirectory("skirmish-").FullName;
        // No config file exists yet in the fresh directory.
        Assert.IsType<NullTelemetryService>(TelemetryServiceFactory.Create(directory));

        // Malformed JSON, an unknown mode, and posthog with no ApiKey or Host all fall back to the
        // no-op service.
        Assert.IsType<NullTelemetryService>(CreateWith(directory, "{ not json"));
        Assert.IsType<NullTelemetryService>(CreateWith(directory, """{ "Mode": "carrier_pigeon" }"""));
        Assert.IsType<NullTelemetryService>(CreateWith(directory, """{ "Mode": "posthog" }"""));
    }

    [Fact]
    public void LocalFileWritesOneJsonLinePerEvent()
    {
        var directory = Directory.CreateTempSubdirectory("skirmish-").FullName;
        var path = Path.Combine(directory, "out", "telemetry.jsonl");
        // The using block disposes the service before the file is read, so all lines are written.
        using (var telemetry = CreateWith(directory, JsonSerializer.Serialize(new { Mode = "localfile", LocalFilePath = path })))
        {
            telemetry.Identify("player-1", "Ada");
            telemetry.SetSuperProperties(new() { ["app_run_id"] = "run-1", ["renderer_type"] = "ascii" });
            telemetry.Track("client_menu_option", new() { ["option"] = "SoloPlay" });
            telemetry.SetSessionContext("session-1");
            telemetry.Track("client_session_joined");
            // Passing null clears the session context, so later events carry no session_id.
            telemetry.SetSessionContext(null!);
            telemetry.Track("client_app_exited");
        }

        var lines = File.ReadAllLines(path).Select(l => JsonDocument.Parse(l).RootElement).ToList();
        Assert.Equal(["client_menu_option", "client_session_joined", "client_app_exited"], lines.Select(l => l.GetProperty("event").GetString()));
        Assert.All(lines, l =>
        {
            Assert.Equal("player-1", l.GetProperty("distinct_id").GetString());
            Assert.True(l.GetProperty("timestamp").TryGetDateTime(out _));
            Assert.Equal("run-1", l.GetProperty("properties").GetProperty("app_run_id").GetString());
        });
        Assert.Equal("SoloPlay", lines[0].GetProperty("properties").GetProperty("option").GetString());
        // Only the second event was tracked while the session context was set: the first precedes
        // it and the third follows the clear, so exactly one session_id remains.
        Assert.Equal(["session-1"], lines.Select(l => l.GetProperty("properties").TryGetProperty("session_id", out var id) ? id.GetString() : null).OfType<string>());
    }

    [Fact]
    public async Task PostHogPostsFullBatchesAndTheRestOnDisposeAndNeverThrows()
    {
        var url = await StandInServer.StartAsync();
        var directory = Directory.CreateTempSubdirectory("skirmish-").FullName;
        var key = "key-" + Guid.NewGuid();
        // A unique key per run separates this test's batches from others in the shared received
        // file. With BatchSize 3, the $identify event plus two tracks make one full batch that is
        // posted without a flush.
        var telemetry = CreateWith(directory, JsonSerializer.Serialize(new { Mode = "posthog", ApiKey = key, Host = url, BatchSize = 3 }));
        telemetry.Identify("player-1", "Ada");
        telemetry.Track("client_app_started");
        telemetry.Track("client_menu_option");
        await ClientHarness.Until(() => Received(key).Count == 1, "the first batch");
        telemetry.Track("client_app_exited");
        // Dispose sends the remaining single event as a second, partial batch.
        telemetry.Dispose();

        var batches = Received(key);
        Assert.Equal([["$identify", "client_app_started", "client_menu_option"], ["client_app_exited"]],
            batches.Select(b => b.GetProperty("batch").EnumerateArray().Select(e => e.GetProperty("event").GetString()).ToArray()));
        var identify = batches[0].GetProperty("batch")[0].GetProperty("properties");
        Assert.Equal("player-1", identify.GetProperty("distinct_id").GetString());
        Assert.Equal("Ada", identify.GetProperty("$set").GetProperty("name").GetString());

        // Nothing answers at this host, and the test passes only if Track and Flush swallow the
        // failure instead of throwing.
        using var offline = CreateWith(directory, JsonSerializer.Serialize(new { Mode = "posthog", ApiKey = key, Host = "http://127.0.0.1:9", BatchSize = 1 }));
        offline.Track("client_app_started");
        offline.Flush();
    }

    [Fact]
    public void LoggerAppendsOneFormattedLinePerEntryAndRaisesIt()
    {
        var logger = new GameLogger(new LoggingConfig { Tier = LogTier.Player, ShowStackTrace = true });
        LogEntry? raised = null;
        logger.OnEntry += entry => raised = entry;
        var text = "entry-" + Guid.NewGuid();

        logger.Basic(text);

        // The log file may hold lines from other runs, so the GUID text selects this entry.
        var line = Assert.Single(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "logs", "client.log")), l => l.Contains(text));
        // In the interpolated pattern, {{3}} becomes {3}, meaning three millisecond digits. The
        // level is padded to "BASIC " and the caller is given as class.method.
        Assert.Matches($@"^\[\d\d:\d\d:\d\d\.\d{{3}}\] \[BASIC \] \[TelemetryLoggingTests\.{nameof(LoggerAppendsOneFormattedLinePerEntryAndRaisesIt)}\] {text}$", line);
        Assert.Equal(text, raised!.Message);
    }

    private static ITelemetryService CreateWith(string directory, string configJson)
    {
        // Each call overwrites the same config file, so one directory can be reused for several
        // services in turn.
        Directory.CreateDirectory(Path.Combine(directory, "logs"));
        File.WriteAllText(Path.Combine(directory, "logs", "client_config.json"), configJson);
        return TelemetryServiceFactory.Create(directory);
    }

    /// <summary>The batches the stand-in recorded for this API key.</summary>
    private static List<JsonElement> Received(string key)
    {
        var path = Path.Combine(Directory.GetCurrentDirectory(), "telemetry-received.jsonl");
        if (!File.Exists(path)) return new();
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(stream).ReadToEnd().Split('\n').Where(l => l.Contains(key))
            .Select(l => JsonDocument.Parse(l).RootElement).ToList();
    }
}
