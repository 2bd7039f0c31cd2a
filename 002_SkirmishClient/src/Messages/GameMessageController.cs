using Skirmish.Client.Network.Messages;

namespace Skirmish.Client.Messages;

/// <summary>
/// Each public method changes the model first and then renders it, so the view always draws the
/// state that includes the change.
/// </summary>
public class GameMessageController(GameMessageModel model, IGameMessageView view)
{
    private readonly GameMessageModel _model = model;
    private readonly IGameMessageView _view = view;

    public void HandleMessages(List<GameMessage> messages)
    {
        _model.AddMessages(messages);
        _view.RenderMessages(_model);
    }

    /// <summary>
    /// Adds a local system message (not from the server) to the panel and redraws.
    /// Used primarily for surfacing player-resolvable action errors.
    /// </summary>
    public void AddSystemMessage(string text)
    {
        // Local messages use 0 as the second argument, which is the value this client passes for
        // messages it creates itself.
        _model.AddMessages([new GameMessage(text, 0)]);
        _view.RenderMessages(_model);
    }

    public void Clear()
    {
        _model.Clear();
        _view.RenderMessages(_model);
    }
}
