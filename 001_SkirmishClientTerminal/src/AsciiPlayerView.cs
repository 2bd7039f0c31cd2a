/*
 * Draws the two-line in-game HUD near the bottom of the console: an equipment row on the
 * third-to-last line and a stats row on the second-to-last, leaving the last line untouched. Item
 * names pass through SlotLabel, Hand2Label or PotionLabel, and all of them shorten names with
 * Abbreviate. Any console error while drawing is swallowed, and the HUD is simply not drawn that
 * frame.
 */
using Skirmish.Client.Inventory;
using Skirmish.Client.Player;

namespace Skirmish.Client.Terminal;

public sealed class AsciiPlayerView : IPlayerView
{
    public void RenderHUD(PlayerModel model)
    {
        try
        {
            int width = Console.WindowWidth;
            int height = Console.WindowHeight;
            // With fewer than four rows the HUD is skipped.
            if (height < 4 || width < 1) return;

            // Equipment row (third to last row)
            Console.SetCursorPosition(0, height - 3);
            Console.ForegroundColor = ConsoleColor.DarkYellow;
            var inv = model.Inventory;
            var eqRow = $"H1:{SlotLabel(inv.Hand1)}  H2:{Hand2Label(inv)}  ARM:{SlotLabel(inv.Armor)}  P1:{PotionLabel(inv.Potion1)}  P2:{PotionLabel(inv.Potion2)}  TRI:{SlotLabel(inv.Trinket)}  ART:{SlotLabel(inv.ArtifactSlot)}";
            Console.Write(eqRow.PadRight(width - 1));

            Console.SetCursorPosition(0, height - 2);
            Console.ForegroundColor = ConsoleColor.White;
            // Unknown bar types are labelled "BAR".
            var barLabel = model.ClassBarType switch
            {
                "stamina" => "STA",
                "energy"  => "NRG",
                "mana"    => "MANA",
                _         => "BAR",
            };
            // The remaining value is divided by 20 and printed as seconds with one decimal, so 30
            // shows "AoE: 1.5s"; zero or less shows "AoE: RDY".
            var aoeText = model.AoECooldownRemaining > 0
                ? $"AoE: {model.AoECooldownRemaining / 20.0:F1}s"
                : "AoE: RDY";
            var statsPart = $"HP: {model.Hp}/{model.MaxHp}  {barLabel}: {model.ClassBar}/{model.MaxClassBar}  LVL: {model.Level}  XP: {model.Xp}  DEPTH: {model.Depth}  {aoeText}";
            if (!string.IsNullOrEmpty(model.PartyCode))
            {
                // Right-aligned party code — overlays the empty right side of the stats
                // line when a party dungeon is active, so it doesn't eat combat-log rows.
                var codePart = "CODE: " + model.PartyCode;
                // The gap puts the code flush against the last usable column. With width 80, a
                // 60-character stats part and "CODE: ABCDE" (11 characters) get a gap of 8, for 79
                // characters in all.
                var gap = Math.Max(0, width - 1 - statsPart.Length - codePart.Length);
                Console.Write(statsPart + new string(' ', gap));
                Console.ForegroundColor = ConsoleColor.Cyan;
                Console.Write(codePart);
                Console.ForegroundColor = ConsoleColor.White;
            }
            else
            {
                Console.Write(statsPart.PadRight(width - 1));
            }
            Console.ResetColor();
        }
        catch { }
    }

    private static string SlotLabel(ItemSlotDelta? slot)
    {
        if (slot is null) return "---";
        // An item is named by its ItemName, else its ItemId, else "???"; an empty slot prints
        // "---".
        return Abbreviate(slot.ItemName ?? slot.ItemId ?? "???");
    }

    private static string Hand2Label(InventoryModel inv)
    {
        // A locked second hand shows "[2H]" whatever Hand2 holds.
        if (inv.Hand2Locked) return "[2H]";
        return SlotLabel(inv.Hand2);
    }

    private static string PotionLabel(ItemSlotDelta? slot)
    {
        if (slot is null) return "---";
        var label = Abbreviate(slot.ItemName ?? slot.ItemId ?? "???");
        // The charge count is appended only when it is above one, e.g. "Healthx3".
        return slot.Charges > 1 ? $"{label}x{slot.Charges}" : label;
    }

    /// <summary>
    /// Known item names get fixed short forms; any other name is cut to its first seven characters,
    /// so "Greatsword" becomes "Greatsw".
    /// </summary>
    private static string Abbreviate(string name) => name switch
    {
        "Short Sword"         => "ShrtSwd",
        "Long Sword"          => "LngSwd",
        "Battle Axe"          => "BtlAxe",
        "Dagger"              => "Dagger",
        "Bow"                 => "Bow",
        "Swift Bow"           => "SwftBow",
        "Venom Bow"           => "VnmBow",
        "Ember Bow"           => "EmbrBow",
        "Staff"               => "Staff",
        "Wooden Shield"       => "WdnShld",
        "Iron Shield"         => "IrnShld",
        "Leather Armor"       => "Leather",
        "Chain Mail"          => "Chain",
        "Plate Armor"         => "Plate",
        "Mystic Robes"        => "MystRbs",
        "Health Potion"       => "Health",
        "Energy Potion"       => "Energy",
        "Ring of Strength"    => "RngStr",
        "Amulet of Vitality"  => "AmlVit",
        "Cloak of Shadows"    => "ClkShd",
        "Chest"               => "Chest",
        "Ornate Chest"        => "OrnChst",
        "Artifact of Ascension" => "Artfct",
        _                     => name.Length > 7 ? name[..7] : name,
    };
}
