/*
 * Keeps a display name and a GUID player id in player_profile.json, stored as a two-key JSON
 * object under a given directory. Load scans the text by hand. It falls back to a generated name
 * and a fresh id when the file is absent, unreadable or has no name. SetDisplayName saves at once,
 * so the file follows each rename.
 */
using System;
using System.IO;
using System.Text;

namespace Skirmish.Client.Shared;

public class PlayerProfile
{
    private const string FileName = "player_profile.json";
    private const string DisplayNameKey = "DisplayName";
    private const string PlayerIdKey = "PlayerId";

    public string DisplayName { get; private set; }
    public string PlayerId { get; private set; }

    public PlayerProfile(string displayName, string? playerId = null)
    {
        DisplayName = displayName;
        PlayerId = playerId ?? Guid.NewGuid().ToString();
    }

    public static PlayerProfile Load(string baseDirectory)
    {
        var path = Path.Combine(baseDirectory, FileName);
        // A missing file gives a new profile that is not written here; it reaches disk only
        // through Save or SetDisplayName.
        if (!File.Exists(path))
            return new PlayerProfile(GenerateName());

        try
        {
            var json = File.ReadAllText(path);
            var name = ExtractValue(json, DisplayNameKey);
            if (string.IsNullOrWhiteSpace(name))
                return new PlayerProfile(GenerateName());

            var idString = ExtractValue(json, PlayerIdKey);
            // A name without an id gets a new GUID, which is saved now so that later loads read
            // the same id.
            if (string.IsNullOrWhiteSpace(idString))
            {
                var result = new PlayerProfile(name);
                result.Save(baseDirectory);
                return result;
            }

            return new PlayerProfile(name, idString);
        }
        catch
        {
            // Any exception while reading or parsing yields a generated name and id, which are not
            // saved.
            return new PlayerProfile(GenerateName());
        }
    }

    public void Save(string baseDirectory)
    {
        var path = Path.Combine(baseDirectory, FileName);
        // Backslashes are doubled before quotes are escaped; the reverse order would double the
        // backslash just added before each quote.
        var escapedName = DisplayName.Replace("\\", "\\\\").Replace("\"", "\\\"");
        var escapedId = PlayerId.Replace("\\", "\\\\").Replace("\"", "\\\"");
        var json = "{\"" + DisplayNameKey + "\":\"" + escapedName + "\",\"" + PlayerIdKey + "\":\"" + escapedId + "\"}";
        File.WriteAllText(path, json);
    }

    public void SetDisplayName(string name, string baseDirectory)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("Display name cannot be empty.");

        DisplayName = name.Trim();
        Save(baseDirectory);
    }

    /// <summary>
    /// Finds the quoted key, then the next colon, the opening quote and the unescaped closing
    /// quote, and returns the unescaped text between the quotes; returns null if any step fails.
    /// </summary>
    private static string? ExtractValue(string json, string key)
    {
        var target = "\"" + key + "\"";
        var keyIndex = json.IndexOf(target, StringComparison.Ordinal);
        if (keyIndex < 0)
            return null;

        var colonIndex = json.IndexOf(':', keyIndex + target.Length);
        if (colonIndex < 0)
            return null;

        var quoteStart = json.IndexOf('"', colonIndex + 1);
        if (quoteStart < 0)
            return null;

        var quoteEnd = FindClosingQuote(json, quoteStart + 1);
        if (quoteEnd < 0)
            return null;

        return Unescape(json.Substring(quoteStart + 1, quoteEnd - quoteStart - 1));
    }

    /// <summary>
    /// Drops each backslash and keeps the next character as is, so a\"b becomes a"b.
    /// </summary>
    private static string Unescape(string value)
    {
        var builder = new StringBuilder(value.Length);
        for (var index = 0; index < value.Length; index++)
        {
            if (value[index] == '\\' && index + 1 < value.Length)
                index++;

            builder.Append(value[index]);
        }

        return builder.ToString();
    }

    private static int FindClosingQuote(string json, int startIndex)
    {
        for (var index = startIndex; index < json.Length; index++)
        {
            // Skips the character after a backslash so that an escaped quote cannot end the value;
            // -1 means the value never closes.
            if (json[index] == '\\')
            {
                index++;
                continue;
            }

            if (json[index] == '"')
                return index;
        }

        return -1;
    }

    private static string GenerateName()
    {
        // Uses the first four hex digits of a GUID, upper-cased, giving names such as Player-3FA9.
        var suffix = Guid.NewGuid().ToString("N").Substring(0, 4).ToUpperInvariant();
        return "Player-" + suffix;
    }
}
