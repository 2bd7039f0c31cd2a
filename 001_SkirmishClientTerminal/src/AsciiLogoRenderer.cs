namespace Skirmish.Client.Terminal;

/// <summary>
/// Draws the SKIRMISH banner at the top of the menu screens.
/// </summary>
public static class AsciiLogoRenderer
{
    private static readonly string[] Lines =
    [
        "",
        " ####  #   #  #####  ####   #   #  #####   ####  #   #",
        "#      #  #     #    #   #  ## ##    #    #      #   #",
        " ###   ###      #    ####   # # #    #     ###   #####",
        "    #  #  #     #    #  #   #   #    #        #  #   #",
        "####   #   #  #####  #   #  #   #  #####  ####   #   #",
    ];

    public const int BannerHeight = 6;

    /// <summary>
    /// Draws the banner from row 0, leaving out its first scrollUp lines, and returns the row just
    /// below it.
    /// </summary>
    public static int Render(int scrollUp)
    {
        int y = 0;
        Console.ForegroundColor = ConsoleColor.Yellow;
        for (int i = Math.Max(0, scrollUp); i < BannerHeight; i++)
        {
            if (AsciiScreenLayout.SafeSetCursor(6, y)) Console.Write(Lines[i]);
            y++;
        }
        Console.ResetColor();
        return y;
    }
}
