using Skirmish.Client.Dungeon;
using Skirmish.Client.Entities;
using Skirmish.Client.Shared;

namespace Skirmish.Client.Terminal;

/// <summary>
/// Draws the entities standing on visible cells over the map and puts the tile back where an
/// entity stood before.
/// </summary>
public sealed class AsciiEntityView : IEntityView
{
    private readonly DungeonModel _dungeon;
    private readonly ViewportState _viewport;
    /// <summary>
    /// The cell each entity was last drawn on.
    /// </summary>
    private readonly Dictionary<string, Position> _drawnAt = new();

    public AsciiEntityView(DungeonModel dungeon, ViewportState viewport)
    {
        _dungeon = dungeon;
        _viewport = viewport;
    }

    public void RenderEntities(IEnumerable<EntityState> entities, string? ownPlayerId, string? ownPartyId)
    {
        // The own player is always drawn; everyone else only on a cell the player can see.
        var shown = entities
            .Where(e => e.EntityId == ownPlayerId || _dungeon.GetCell(e.Position.X, e.Position.Y).IsVisible)
            .ToList();
        // Party flows pass no party id, so the own player's entity tells which party is ours.
        var partyId = string.IsNullOrEmpty(ownPartyId)
            ? shown.Find(e => e.EntityId == ownPlayerId)?.PartyId
            : ownPartyId;

        foreach (var (id, pos) in _drawnAt.ToList())
        {
            if (shown.Exists(e => e.EntityId == id && e.Position == pos)) continue;
            AsciiDungeonView.DrawTile(_dungeon, _viewport, pos.X, pos.Y);
            _drawnAt.Remove(id);
        }

        foreach (var entity in shown)
        {
            if (!_viewport.Contains(entity.Position.X, entity.Position.Y)) continue;
            var (glyph, color) = Look(entity, ownPlayerId, partyId);
            var (sx, sy) = _viewport.ToScreen(entity.Position.X, entity.Position.Y);
            try
            {
                Console.SetCursorPosition(sx, sy);
                Console.ForegroundColor = color;
                Console.Write(glyph);
            }
            catch { }
            _drawnAt[entity.EntityId] = entity.Position;
        }
        Console.ResetColor();
    }

    public void ClearEntity(string entityId)
    {
        if (!_drawnAt.Remove(entityId, out var pos)) return;
        AsciiDungeonView.DrawTile(_dungeon, _viewport, pos.X, pos.Y);
    }

    /// <summary>
    /// The own player, party members, other players, monsters, corpses and items each look
    /// different.
    /// </summary>
    private static (char Glyph, ConsoleColor Color) Look(EntityState e, string? ownPlayerId, string? partyId)
    {
        if (e.Type == EntityType.Item)
            return e.ItemId == Constants.ItemIds.ArtifactOfAscension ? ('*', ConsoleColor.Yellow) : ('!', ConsoleColor.Cyan);
        if (!e.IsAlive)
            return ('%', ConsoleColor.DarkRed);
        if (e.Type == EntityType.Monster)
            return (string.IsNullOrEmpty(e.EnemyConfigId) ? 'm' : e.EnemyConfigId[0], ConsoleColor.Red);
        if (e.EntityId == ownPlayerId)
            return ('@', ConsoleColor.White);
        return !string.IsNullOrEmpty(partyId) && e.PartyId == partyId
            ? ('@', ConsoleColor.Green)
            : ('@', ConsoleColor.Magenta);
    }
}
