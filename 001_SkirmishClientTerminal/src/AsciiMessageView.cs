/*
 * Draws the newest game messages into the top rows of the console, one message per row, each
 * coloured by its category. RenderMessages takes the model's display list and writes up to
 * ReservedRows entries. It blanks any reserved row left over, so text from an earlier frame is
 * overwritten.
 */
using Skirmish.Client.Messages;

namespace Skirmish.Client.Terminal;

public sealed class AsciiMessageView : IGameMessageView
{
    public int ReservedRows => 3;

    public void RenderMessages(GameMessageModel model)
    {
        int width;
        // If the console width can't be read, nothing is drawn at all.
        try { width = Console.WindowWidth; }
        catch { return; }

        var messages = model.GetDisplayMessages();

        for (int row = 0; row < ReservedRows; row++)
        {
            Console.SetCursorPosition(0, row);
            if (row < messages.Count)
            {
                var msg = messages[row];
                Console.ForegroundColor = CategoryColor((Skirmish.Client.Network.Messages.MessageCategory)msg.Category);
                var text = msg.Text;
                // Every row is brought to exactly width - 1 characters. With width 80, a
                // 10-character message is padded to 79 and a 100-character one is cut to its first
                // 79.
                if (text.Length < width) text = text.PadRight(width - 1);
                else if (text.Length >= width) text = text[..(width - 1)];
                Console.Write(text);
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Gray;
                Console.Write(new string(' ', width - 1));
            }
        }
        Console.ResetColor();
    }

    /// <summary>
    /// The message's category is cast to the network enum; any category without an entry here falls
    /// back to gray.
    /// </summary>
    private static ConsoleColor CategoryColor(Skirmish.Client.Network.Messages.MessageCategory category) => category switch
    {
        Skirmish.Client.Network.Messages.MessageCategory.System => ConsoleColor.White,
        Skirmish.Client.Network.Messages.MessageCategory.Combat => ConsoleColor.Red,
        Skirmish.Client.Network.Messages.MessageCategory.Pickup => ConsoleColor.Yellow,
        Skirmish.Client.Network.Messages.MessageCategory.Loot => ConsoleColor.Green,
        Skirmish.Client.Network.Messages.MessageCategory.Gold => ConsoleColor.Magenta,
        Skirmish.Client.Network.Messages.MessageCategory.LevelUp => ConsoleColor.Cyan,
        _ => ConsoleColor.Gray,
    };
}
