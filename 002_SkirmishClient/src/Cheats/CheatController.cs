/*
 * Keeps the cheats offered by the server in a model, shows them in a paged panel of nine per page,
 * and sends the id of a picked cheat through the network client. Results coming back are folded
 * into the model and their message is logged, and the panel is redrawn only while it is visible.
 * _currentPage is shared by paging, selection and every render, so number-key picks always match
 * the page on screen.
 */
using MessagePack;
using Skirmish.Client.Network;
using Skirmish.Client.Shared.Logging;
using System.Collections.Generic;

namespace Skirmish.Client.Cheats;

/// <summary>
/// The MessagePack integer keys 0–2, not the property names, fix the serialized layout, so
/// renumbering or reordering them changes the encoding.
/// </summary>
[MessagePackObject]
public record CheatDefinition(
    [property: Key(0)] string CheatId,
    [property: Key(1)] string DisplayName,
    [property: Key(2)] bool IsToggle);

public class CheatController
{
    private const string CheatConsoleKey = "TAB";

    private readonly IGameLogger _logger;
    private readonly CheatModel _model;
    private readonly INetworkClient _networkClient;
    private readonly ICheatView _view;
    /// <summary>
    /// Zero-based page index; only NextPage and PrevPage change it, and both clamp it to the valid
    /// range.
    /// </summary>
    private int _currentPage;

    public CheatController(
        CheatModel model,
        ICheatView view,
        INetworkClient networkClient,
        IGameLogger logger)
    {
        _model = model;
        _view = view;
        _networkClient = networkClient;
        _logger = logger;
    }

    public bool IsPanelOpen => _view.IsVisible;

    public void SetAvailableCheats(List<CheatDefinition> cheats)
    {
        _model.SetAvailableCheats(cheats);
        _logger.Basic($"Cheats available ({cheats.Count}). Press {CheatConsoleKey} to open cheat panel.");
    }

    public void ApplyResult(CheatResult result)
    {
        _model.ApplyResult(result);

        if (result.Message is not null)
            _logger.Basic($"Cheat: {result.Message}");

        if (_view.IsVisible)
            _view.RenderCheatPanel(_model, _currentPage);
    }

    public void TogglePanel()
    {
        if (_view.IsVisible)
            _view.HideCheatPanel();
        else if (_model.CheatsEnabled)
            _view.RenderCheatPanel(_model, _currentPage);
    }

    public void SelectCheat(int index)
    {
        // Index is relative to the current page: page 1, index 3 gives 1 * 9 + 3 = 12, and an
        // index past the end of the list is silently ignored.
        var globalIndex = _currentPage * 9 + index;
        if (globalIndex >= _model.AvailableCheats.Count)
            return;

        var cheat = _model.AvailableCheats[globalIndex];
        // The send's task is discarded, so this returns at once without awaiting the request.
        _ = _networkClient.SendCheatAsync(cheat.CheatId);
    }

    public void NextPage()
    {
        // Ceiling division by nine: 10 cheats give (10 + 8) / 9 = 2 pages, and 0 cheats give 0,
        // where Max(0, -1) keeps the page at 0.
        var totalPages = (_model.AvailableCheats.Count + 8) / 9;
        _currentPage = Math.Min(_currentPage + 1, Math.Max(0, totalPages - 1));

        if (_view.IsVisible)
            _view.RenderCheatPanel(_model, _currentPage);
    }

    public void PrevPage()
    {
        _currentPage = Math.Max(0, _currentPage - 1);

        if (_view.IsVisible)
            _view.RenderCheatPanel(_model, _currentPage);
    }
}
