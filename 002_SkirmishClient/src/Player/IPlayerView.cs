/*
 * Draws the player's heads-up display from a PlayerModel.
 */
namespace Skirmish.Client.Player;

public interface IPlayerView
{
    void RenderHUD(PlayerModel model);
}
