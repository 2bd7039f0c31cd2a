/*
 * Renders the message log; ReservedRows reports how many screen rows the log occupies.
 */
namespace Skirmish.Client.Messages;

public interface IGameMessageView
{
    int ReservedRows { get; }
    void RenderMessages(GameMessageModel model);
}
