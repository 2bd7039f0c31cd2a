/*
 * Draws the end-of-game screen on a cleared console: a coloured result title, the message, the
 * session length when the model has one, then a row of stats for each party member and the key
 * hint. A running row counter places each line, so the optional duration line pushes the table
 * down by one row.
 */
using Skirmish.Client.Session;

namespace Skirmish.Client.Terminal;

public sealed class AsciiEndScreenView : IEndScreenView
{
    public void RenderEndScreen(EndScreenModel model)
    {
        Console.Clear();
        int y = 1;
        AsciiScreenLayout.SafeSetCursor(6, y++);
        // Only a victory is green; every other outcome, party wiped included, is red.
        Console.ForegroundColor = model.Scenario == EndScreenScenario.Victory ? ConsoleColor.Green : ConsoleColor.Red;
        // PartyWiped has no arm of its own and takes the default text.
        Console.Write(model.Scenario switch
        {
            EndScreenScenario.Victory => "VICTORY",
            EndScreenScenario.Defeat => "DEFEAT",
            EndScreenScenario.AllEliminated => "ALL ELIMINATED",
            _ => "PARTY WIPED",
        });
        y++;

        AsciiScreenLayout.SafeSetCursor(6, y++);
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write(model.Message);
        if (model.SessionDurationTicks is { } ticks)
        {
            // The server runs at 20 ticks a second.
            AsciiScreenLayout.SafeSetCursor(6, y++);
            Console.ForegroundColor = ConsoleColor.DarkGray;
            // Integer division drops partial seconds: 1250 ticks give 62 seconds, shown as 1m02s.
            Console.Write($"Duration: {FormatSeconds(ticks / 20)}");
        }
        y++;

        AsciiScreenLayout.SafeSetCursor(6, y++);
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.Write($"{"Player",-16} {"Class",-8} {"Lvl",3} {"Kills",5} {"Depth",5} {"Dealt",6} {"Taken",6} {"Survived",8}  Status");
        foreach (var s in model.PartyStats)
        {
            AsciiScreenLayout.SafeSetCursor(6, y++);
            Console.ForegroundColor = s.IsAlive ? ConsoleColor.Green : ConsoleColor.Gray;
            // Names longer than 16 characters are cut so the padded column keeps its width.
            var name = s.DisplayName.Length > 16 ? s.DisplayName[..16] : s.DisplayName;
            Console.Write($"{name,-16} {s.PlayerClass,-8} {s.FinalLevel,3} {s.MonstersKilled,5} {s.MaxDepthReached,5} " +
                          $"{s.TotalDamageDealt,6} {s.TotalDamageTaken,6} {FormatSeconds(s.SurvivalTicks / 20),8}  " +
                          (s.IsAlive ? "alive" : "dead") + (s.HeldArtifact ? "  artifact" : ""));
        }
        y++;

        Console.ResetColor();
        AsciiScreenLayout.RenderKeyHints("Enter: main menu", y);
    }

    public void Clear() => Console.Clear();

    /// <summary>
    /// 125 seconds give 2m05s; minutes never roll over into hours.
    /// </summary>
    private static string FormatSeconds(int totalSeconds) => $"{totalSeconds / 60}m{totalSeconds % 60:D2}s";
}
