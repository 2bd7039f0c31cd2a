/*
 * Draws the replay controls from a ReplayControlModel.
 */
namespace Skirmish.Client.Replay;

public interface IReplayControlView
{
    void Render(ReplayControlModel model);
}
