using Skirmish.Shared.Events;

namespace Skirmish.Client.CombatEffects;

/// <summary>
/// Per tick, existing effects age first and new events are added afterwards. New effects therefore
/// keep their full lifetime for the frame that follows.
/// </summary>
public class CombatEffectController
{
    private readonly CombatEffectModel _model;
    private readonly ICombatEffectView _view;

    public CombatEffectController(CombatEffectModel model, ICombatEffectView view)
    {
        _model = model;
        _view = view;
    }

    /// <summary>
    /// Processes combat events — maps them to cell effects and tick-downs existing ones.
    /// Called once per game tick.
    /// </summary>
    public void ApplyCombatEvents(List<CombatEventDto>? events)
    {
        // 1. Tick down all existing effects
        _model.TickDown();

        // 2. Map new events to cell effects and place them
        if (events is null) return;

        // Later events overwrite earlier ones on the same cell unless an earlier effect has
        // strictly higher priority.
        foreach (var evt in events)
        {
            var mappedEffects = EffectMapper.Map(evt);
            foreach (var (x, y, effect) in mappedEffects)
            {
                _model.SetEffect(x, y, effect);
            }
        }
    }

    public void Render() => _view.RenderEffects(_model);

    public void Clear() => _model.Clear();
}
