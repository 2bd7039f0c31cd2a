/*
 * Shows the end screen built from an EndScreenModel, or clears it.
 */
namespace Skirmish.Client.Session;

public interface IEndScreenView
{
    void RenderEndScreen(EndScreenModel model);
    void Clear();
}
