namespace Skirmish.Client.Terminal;

/// <summary>
/// Shared screen header, key-hint row and safe cursor handling for the ASCII menu,
/// lobby and browser views.
/// </summary>
public static class AsciiScreenLayout
{
    /// <summary>
    /// Held while a thread draws: the input, network and session threads all move the one console
    /// cursor, so a draw from one must not land in the middle of another's.
    /// </summary>
    public static readonly object DrawLock = new();

    /// <summary>
    /// Clears the screen, ensures the output buffer is tall enough for the ASCII banner
    /// + identity line + content rows, then draws the fixed screen header
    /// (banner + playing-as line).
    /// </summary>
    public static int RenderHeader(string playerDisplayName, int contentRowsBelow = 0)
    {
        Console.Clear();
        // Clear can shrink the buffer to the window size, so the buffer is grown to at least 50
        // rows after clearing.
        EnsureBufferHeight(50);
        // The banner, the playing-as line and the gaps around it take BannerHeight + 3 rows.
        int totalContentRows = AsciiLogoRenderer.BannerHeight + 3 + contentRowsBelow;
        int windowHeight;
        try { windowHeight = Console.WindowHeight; }
        catch { windowHeight = 50; }
        // When content overflows the window, the banner starts higher by the overflow, capped at
        // BannerHeight. For example, 40 rows in a 30-row window gives 10.
        int y = AsciiLogoRenderer.Render(Math.Max(0, Math.Min((totalContentRows - windowHeight), AsciiLogoRenderer.BannerHeight)));
        y++;

        SafeSetCursor(6, y++);
        Console.ForegroundColor = ConsoleColor.DarkGray;
        Console.Write($"Playing as: {playerDisplayName}");
        Console.ResetColor();
        y++;
        return y;
    }

    /// <summary>Writes the bottom hint/key row.</summary>
    public static void RenderKeyHints(string hints, int row)
    {
        if (!SafeSetCursor(6, row)) return;
        Console.ForegroundColor = ConsoleColor.DarkGray;
        Console.Write(hints);
        Console.ResetColor();
    }

    /// <summary>
    /// <see cref="Console.SetCursorPosition"/> throws past the output buffer height, and a
    /// <see cref="Console.Clear">clear</see> shrinks the buffer back to the window — so row-by-row
    /// rendering fails on tall screens unless the buffer is grown first.
    /// </summary>
    public static bool SafeSetCursor(int left, int top)
    {
        try
        {
            // Negative rows are rejected rather than thrown.
            if (top < 0) return false;
            int bufferHeight = Console.BufferHeight;
            // Grows the buffer with 10 rows of headroom so the next few rows don't each trigger
            // another resize.
            if (top >= bufferHeight && !TryGrowBuffer(top + 10)) return false;
            Console.SetCursorPosition(left, top);
            return true;
        }
        catch { return false; }
    }

    private static void EnsureBufferHeight(int minHeight)
    {
        if (Console.BufferHeight < minHeight) TryGrowBuffer(minHeight);
    }

    private static bool TryGrowBuffer(int height)
    {
        try
        {
            // Only Windows lets the buffer be resized. On other platforms this still reports
            // success and leaves the buffer as it is.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                Console.BufferHeight = height;
            return true;
        }
        catch { return false; }
    }
}
