/*
 * Maps a fixed set of Skirmish client types to MessagePack formatters and defines those
 * formatters. A caller asks GeneratedMessagePackResolver.Instance for a formatter, and the
 * per-type FormatterCache asks the helper once. The helper looks up the exact type in a dictionary
 * and builds the matching formatter, or yields null for any other type. Most formatters write an
 * object as a positional array whose element order is the wire contract, while InputMessage is
 * written as a map keyed by property names. Nested members go through options.Resolver, so the
 * resolver in the options must also cover strings, int arrays, nullable bools and the list element
 * types.
 */
#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 414
#pragma warning disable 168
#nullable enable

namespace MessagePack
{
    using global::System;
    using global::MessagePack;

    /// <summary>
    /// Implements IFormatterResolver for the types in
    /// GeneratedMessagePackResolverGetFormatterHelper's lookup. For any other type GetFormatter
    /// returns null, which lets a composite resolver placed around this one try its next resolver.
    /// </summary>
    internal class GeneratedMessagePackResolver : global::MessagePack.IFormatterResolver
    {
        /// <summary>
        /// Single shared instance; the private constructor below makes this field the only way to
        /// reach the resolver. It holds no per-instance state, since all caching lives in the
        /// static FormatterCache&lt;T&gt;.
        /// </summary>
        public static readonly global::MessagePack.IFormatterResolver Instance = new GeneratedMessagePackResolver();

        /// <summary>
        /// Private so no second instance can be made; callers go through Instance.
        /// </summary>
        GeneratedMessagePackResolver()
        {

        }

        /// <summary>
        /// Returns the cached formatter for T without locking. The first call for a given T runs
        /// FormatterCache&lt;T&gt;'s static constructor, which the runtime runs once per T, and
        /// later calls only read the stored field. A null result means T is not one of the sixteen
        /// types in lookup.
        /// </summary>
        public global::MessagePack.Formatters.IMessagePackFormatter<T>? GetFormatter<T>()
        {
            return FormatterCache<T>.Formatter;
        }

        /// <summary>
        /// One closed generic class exists per T, so each type gets its own static Formatter field.
        /// That field is filled once, under the runtime's thread-safety guarantee for static
        /// constructors.
        /// </summary>
        static class FormatterCache<T>
        {
            /// <summary>
            /// Stays null when the helper returns null, for example for typeof(int) or for a
            /// subclass of a listed type, since lookup matches exact types only.
            /// </summary>
            internal static readonly global::MessagePack.Formatters.IMessagePackFormatter<T>? Formatter;

            static FormatterCache()
            {
                // The helper returns object because its switch builds formatters for sixteen
                // different types; the cast below restores the typed interface.
                var f = GeneratedMessagePackResolverGetFormatterHelper.GetFormatter(typeof(T));
                if (f != null)
                {
                    // The cast holds because each lookup key is paired with a case whose formatter
                    // targets that same type. If an entry and its case number disagreed, the cast
                    // would throw InvalidCastException inside the static constructor, which
                    // surfaces as TypeInitializationException on every later use of that T.
                    Formatter = (global::MessagePack.Formatters.IMessagePackFormatter<T>)f;
                }
            }
        }
    }
}

#region Internal Specialized Resolver

namespace MessagePack
{
    using global::System;
    using global::MessagePack;

    /// <summary>
    /// Turns a runtime Type into a new formatter instance in two steps: lookup gives a small
    /// integer, and the switch in GetFormatter builds the formatter for that integer.
    /// </summary>
    internal static class GeneratedMessagePackResolverGetFormatterHelper
    {
        /// <summary>
        /// Keys are exact types and values are case numbers in GetFormatter's switch; the capacity
        /// of 16 matches the sixteen entries. Adding a type means adding an entry here and a case
        /// with the same number below, keeping the number unique in both places.
        /// </summary>
        static readonly global::System.Collections.Generic.Dictionary<Type, int> lookup = new global::System.Collections.Generic.Dictionary<Type, int>(16)
        {
            {typeof(global::System.Collections.Generic.List<global::Skirmish.Client.Network.Messages.EntityDelta>), 0 },
            {typeof(global::System.Collections.Generic.List<global::Skirmish.Client.Network.Messages.TileDelta>), 1 },
            {typeof(global::System.Collections.Generic.List<global::Skirmish.Shared.Events.CombatEventDto>), 2 },
            {typeof(global::Skirmish.Client.Cheats.CheatDefinition), 3 },
            {typeof(global::Skirmish.Client.Cheats.CheatResult), 4 },
            {typeof(global::Skirmish.Client.Inventory.InventoryDelta), 5 },
            {typeof(global::Skirmish.Client.Inventory.ItemSlotDelta), 6 },
            {typeof(global::Skirmish.Client.Network.Messages.EntityDelta), 7 },
            {typeof(global::Skirmish.Client.Network.Messages.FullSnapshot), 8 },
            {typeof(global::Skirmish.Client.Network.Messages.GameMessage), 9 },
            {typeof(global::Skirmish.Client.Network.Messages.InputMessage), 10 },
            {typeof(global::Skirmish.Client.Network.Messages.OwnPlayerDelta), 11 },
            {typeof(global::Skirmish.Client.Network.Messages.PositionDto), 12 },
            {typeof(global::Skirmish.Client.Network.Messages.TickDelta), 13 },
            {typeof(global::Skirmish.Client.Network.Messages.TileDelta), 14 },
            {typeof(global::Skirmish.Client.Replay.ReplayHeader), 15 },
        };

        /// <summary>
        /// Builds a fresh formatter on every call; repeated work is avoided only because
        /// FormatterCache&lt;T&gt; calls this once per type. For example, typeof(TickDelta) maps to
        /// 13 and yields a new TickDeltaFormatter, while typeof(string) is absent and yields null.
        /// </summary>
        internal static object? GetFormatter(Type t)
        {
            int key;
            // Types outside the table, including any type that merely derives from a listed one,
            // return null here without reaching the switch.
            if (!lookup.TryGetValue(t, out key)) return null;

            switch (key)
            {
                // The three list cases reuse the library's ListFormatter. Each element is then
                // handled through options.Resolver, which for EntityDelta and TileDelta resolves
                // back to formatters in this file.
                case 0: return new global::MessagePack.Formatters.ListFormatter<global::Skirmish.Client.Network.Messages.EntityDelta>();
                case 1: return new global::MessagePack.Formatters.ListFormatter<global::Skirmish.Client.Network.Messages.TileDelta>();
                // CombatEventDto itself has no entry in lookup, so the element formatter for this
                // list has to come from another resolver reachable through options.Resolver.
                case 2: return new global::MessagePack.Formatters.ListFormatter<global::Skirmish.Shared.Events.CombatEventDto>();
                case 3: return new Skirmish.Client.Cheats.CheatDefinitionFormatter();
                case 4: return new Skirmish.Client.Cheats.CheatResultFormatter();
                case 5: return new Skirmish.Client.Inventory.InventoryDeltaFormatter();
                case 6: return new Skirmish.Client.Inventory.ItemSlotDeltaFormatter();
                case 7: return new Skirmish.Client.Network.Messages.EntityDeltaFormatter();
                case 8: return new Skirmish.Client.Network.Messages.FullSnapshotFormatter();
                case 9: return new Skirmish.Client.Network.Messages.GameMessageFormatter();
                case 10: return new Skirmish.Client.Network.Messages.InputMessageFormatter();
                case 11: return new Skirmish.Client.Network.Messages.OwnPlayerDeltaFormatter();
                case 12: return new Skirmish.Client.Network.Messages.PositionDtoFormatter();
                case 13: return new Skirmish.Client.Network.Messages.TickDeltaFormatter();
                case 14: return new Skirmish.Client.Network.Messages.TileDeltaFormatter();
                case 15: return new Skirmish.Client.Replay.ReplayHeaderFormatter();
                // Not reached while every lookup value has a case. It keeps the method returning
                // null rather than throwing if a value without a case is added.
                default: return null;
            }
        }
    }
}

#endregion
namespace Skirmish.Client.Cheats
{
    using global::System;
    using global::MessagePack;

    /// <summary>
    /// Writes CheatDefinition as a three-element array: index 0 CheatId, 1 DisplayName, 2 IsToggle.
    /// Reading relies on the same positions, so reordering the writes or the reads changes the wire
    /// format.
    /// </summary>
    internal sealed class CheatDefinitionFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Skirmish.Client.Cheats.CheatDefinition>
    {

        /// <summary>
        /// A null value is written as a single nil, which Deserialize turns back into null.
        /// </summary>
        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::Skirmish.Client.Cheats.CheatDefinition? value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            // The header count must equal the number of values written after it, otherwise a
            // reader misaligns on the next value in the stream.
            writer.WriteArrayHeader(3);
            // Strings go through the resolver's string formatter, so a null CheatId or DisplayName
            // is written as nil instead of failing.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.CheatId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.DisplayName, options);
            writer.Write(value.IsToggle);
        }

        /// <summary>
        /// Reads the array by position into locals, then calls the three-argument constructor, so
        /// the type needs no settable properties. A shorter array leaves later locals at their
        /// defaults; for example, a two-element array yields IsToggle false. Elements past index 2
        /// are read and discarded.
        /// </summary>
        public global::Skirmish.Client.Cheats.CheatDefinition Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                // Nil yields null even though the return type is declared non-nullable. The
                // null-forgiving operator only silences the compiler, so callers still receive
                // null here.
                return null!;
            }

            // DepthStep raises the reader's nesting depth and throws once it passes the limit set
            // in options.Security, which bounds recursion on deeply nested input. The matching
            // reader.Depth-- near the end brings the depth back down for the caller.
            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            // ReadArrayHeader throws if the next value is not an array, so a map-shaped payload is
            // rejected here.
            var length = reader.ReadArrayHeader();
            var __cheatId__ = default(string);
            var __displayName__ = default(string);
            var __isToggle__ = default(bool);

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        __cheatId__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        __displayName__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        // ReadBoolean throws if the element is not a boolean, and that includes
                        // nil.
                        __isToggle__ = reader.ReadBoolean();
                        break;
                    // Skip consumes one whole value however deeply nested, so extra trailing
                    // elements do not desynchronize the reader.
                    default:
                        reader.Skip();
                        break;
                }
            }

            var ____result = new global::Skirmish.Client.Cheats.CheatDefinition(__cheatId__, __displayName__, __isToggle__);
            // Undoes the DepthStep above, so the next sibling value at this level is measured from
            // the same depth.
            reader.Depth--;
            return ____result;
        }
    }

    /// <summary>
    /// Writes CheatResult as a four-element array: 0 CheatId, 1 Success, 2 NewToggleState, 3
    /// Message.
    /// </summary>
    internal sealed class CheatResultFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Skirmish.Client.Cheats.CheatResult>
    {

        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::Skirmish.Client.Cheats.CheatResult? value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteArrayHeader(4);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.CheatId, options);
            writer.Write(value.Success);
            // NewToggleState is a nullable bool, so it goes through the resolver's bool?
            // formatter. That formatter writes nil for null and a boolean otherwise, which a plain
            // writer.Write call could not express.
            formatterResolver.GetFormatterWithVerify<bool?>().Serialize(ref writer, value.NewToggleState, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Message, options);
        }

        /// <summary>
        /// A two-element array leaves NewToggleState and Message null, since default(bool?) is
        /// null. Success stays false if the array has only one element.
        /// </summary>
        public global::Skirmish.Client.Cheats.CheatResult Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null!;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var __cheatId__ = default(string);
            var __success__ = default(bool);
            var __newToggleState__ = default(bool?);
            var __message__ = default(string);

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        __cheatId__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        __success__ = reader.ReadBoolean();
                        break;
                    case 2:
                        // Reading through the bool? formatter accepts nil here, unlike ReadBoolean
                        // at index 1, which throws on nil.
                        __newToggleState__ = formatterResolver.GetFormatterWithVerify<bool?>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        __message__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            // If index 0 was absent from the stream, CheatId reaches the constructor as null.
            var ____result = new global::Skirmish.Client.Cheats.CheatResult(__cheatId__, __success__, __newToggleState__, __message__);
            reader.Depth--;
            return ____result;
        }
    }
}

namespace Skirmish.Client.Inventory
{
    using global::System;
    using global::MessagePack;

    /// <summary>
    /// Writes InventoryDelta as an eight-element array. The seven equipment slots Hand1, Hand2,
    /// Armor, Potion1, Potion2, Trinket and ArtifactSlot sit at indices 0 to 6, and Hand2Locked
    /// sits at 7. Each slot is a nested ItemSlotDelta array, or nil when the slot value is null.
    /// </summary>
    internal sealed class InventoryDeltaFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Skirmish.Client.Inventory.InventoryDelta>
    {

        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::Skirmish.Client.Inventory.InventoryDelta? value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteArrayHeader(8);
            // Each slot's formatter is fetched from options.Resolver on every call. With this
            // file's resolver in that chain, the result is ItemSlotDeltaFormatter.
            formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Serialize(ref writer, value.Hand1, options);
            formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Serialize(ref writer, value.Hand2, options);
            formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Serialize(ref writer, value.Armor, options);
            formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Serialize(ref writer, value.Potion1, options);
            formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Serialize(ref writer, value.Potion2, options);
            formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Serialize(ref writer, value.Trinket, options);
            formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Serialize(ref writer, value.ArtifactSlot, options);
            // Hand2Locked is written after all seven slots, so it sits at index 7.
            writer.Write(value.Hand2Locked);
        }

        /// <summary>
        /// Null slots round-trip as null. A payload with fewer than eight elements leaves the later
        /// slots null and Hand2Locked false; for example, a five-element array fills Hand1 through
        /// Potion2 only.
        /// </summary>
        public global::Skirmish.Client.Inventory.InventoryDelta Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null!;
            }

            // Each nested slot makes its own DepthStep. A slot reached through FullSnapshot,
            // OwnPlayerDelta and InventoryDelta therefore counts four levels toward the security
            // limit.
            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var __Hand1__ = default(global::Skirmish.Client.Inventory.ItemSlotDelta);
            var __Hand2__ = default(global::Skirmish.Client.Inventory.ItemSlotDelta);
            var __Armor__ = default(global::Skirmish.Client.Inventory.ItemSlotDelta);
            var __Potion1__ = default(global::Skirmish.Client.Inventory.ItemSlotDelta);
            var __Potion2__ = default(global::Skirmish.Client.Inventory.ItemSlotDelta);
            var __Trinket__ = default(global::Skirmish.Client.Inventory.ItemSlotDelta);
            var __ArtifactSlot__ = default(global::Skirmish.Client.Inventory.ItemSlotDelta);
            var __Hand2Locked__ = default(bool);

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        __Hand1__ = formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        __Hand2__ = formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        __Armor__ = formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        __Potion1__ = formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Deserialize(ref reader, options);
                        break;
                    case 4:
                        __Potion2__ = formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        __Trinket__ = formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        __ArtifactSlot__ = formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.ItemSlotDelta>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        __Hand2Locked__ = reader.ReadBoolean();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            var ____result = new global::Skirmish.Client.Inventory.InventoryDelta(__Hand1__, __Hand2__, __Armor__, __Potion1__, __Potion2__, __Trinket__, __ArtifactSlot__, __Hand2Locked__);
            reader.Depth--;
            return ____result;
        }
    }

    /// <summary>
    /// Writes ItemSlotDelta as an eleven-element array. ItemId and ItemName come first, then the
    /// eight integers ItemType, DamageMin, DamageMax, ArmorValue, ArmorBonus, Charges, MaxStack and
    /// EffectType at indices 2 to 9, then BonusDescription at 10.
    /// </summary>
    internal sealed class ItemSlotDeltaFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Skirmish.Client.Inventory.ItemSlotDelta>
    {

        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::Skirmish.Client.Inventory.ItemSlotDelta? value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteArrayHeader(11);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ItemId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ItemName, options);
            // writer.Write uses the most compact MessagePack integer form for each value, so small
            // numbers such as 0 or 5 take a single byte.
            writer.Write(value.ItemType);
            writer.Write(value.DamageMin);
            writer.Write(value.DamageMax);
            writer.Write(value.ArmorValue);
            writer.Write(value.ArmorBonus);
            writer.Write(value.Charges);
            writer.Write(value.MaxStack);
            writer.Write(value.EffectType);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.BonusDescription, options);
        }

        /// <summary>
        /// Reads the eleven positions into locals and passes them to the constructor in the same
        /// order. A missing integer reads as 0 and a missing string as null.
        /// </summary>
        public global::Skirmish.Client.Inventory.ItemSlotDelta Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null!;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var __ItemId__ = default(string);
            var __ItemName__ = default(string);
            var __ItemType__ = default(int);
            var __DamageMin__ = default(int);
            var __DamageMax__ = default(int);
            var __ArmorValue__ = default(int);
            var __ArmorBonus__ = default(int);
            var __Charges__ = default(int);
            var __MaxStack__ = default(int);
            var __EffectType__ = default(int);
            var __BonusDescription__ = default(string);

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        __ItemId__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        __ItemName__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        // ReadInt32 accepts any MessagePack integer encoding but throws if the
                        // element is not an integer or its value does not fit in an int.
                        __ItemType__ = reader.ReadInt32();
                        break;
                    case 3:
                        __DamageMin__ = reader.ReadInt32();
                        break;
                    case 4:
                        __DamageMax__ = reader.ReadInt32();
                        break;
                    case 5:
                        __ArmorValue__ = reader.ReadInt32();
                        break;
                    case 6:
                        __ArmorBonus__ = reader.ReadInt32();
                        break;
                    case 7:
                        __Charges__ = reader.ReadInt32();
                        break;
                    case 8:
                        __MaxStack__ = reader.ReadInt32();
                        break;
                    case 9:
                        __EffectType__ = reader.ReadInt32();
                        break;
                    case 10:
                        __BonusDescription__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Argument order here must match the constructor's parameter order. Swapping two
            // integer positions would still compile but would mix up, say, DamageMin and
            // DamageMax.
            var ____result = new global::Skirmish.Client.Inventory.ItemSlotDelta(__ItemId__, __ItemName__, __ItemType__, __DamageMin__, __DamageMax__, __ArmorValue__, __ArmorBonus__, __Charges__, __MaxStack__, __EffectType__, __BonusDescription__);
            reader.Depth--;
            return ____result;
        }
    }
}

namespace Skirmish.Client.Network.Messages
{
    using global::System;
    using global::MessagePack;

    /// <summary>
    /// Writes EntityDelta as an eight-element array: 0 EntityId, 1 Type, 2 Position, 3 Hp, 4
    /// Removed, 5 EnemyConfigId, 6 ItemId, 7 PartyId. Position is a nested two-element array, or
    /// nil when it is null.
    /// </summary>
    internal sealed class EntityDeltaFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Skirmish.Client.Network.Messages.EntityDelta>
    {

        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::Skirmish.Client.Network.Messages.EntityDelta? value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteArrayHeader(8);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.EntityId, options);
            writer.Write(value.Type);
            formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Network.Messages.PositionDto>().Serialize(ref writer, value.Position, options);
            writer.Write(value.Hp);
            writer.Write(value.Removed);
            // The three trailing ids are strings, and each can be nil on the wire independently of
            // the others.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.EnemyConfigId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ItemId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.PartyId, options);
        }

        /// <summary>
        /// A payload shorter than eight elements leaves the missing trailing ids null. For example,
        /// a five-element array yields EnemyConfigId, ItemId and PartyId all null, with Removed
        /// taken from index 4.
        /// </summary>
        public global::Skirmish.Client.Network.Messages.EntityDelta Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null!;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var __EntityId__ = default(string);
            var __Type__ = default(int);
            var __Position__ = default(global::Skirmish.Client.Network.Messages.PositionDto);
            var __Hp__ = default(int);
            var __Removed__ = default(bool);
            var __EnemyConfigId__ = default(string);
            var __ItemId__ = default(string);
            var __PartyId__ = default(string);

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        __EntityId__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        __Type__ = reader.ReadInt32();
                        break;
                    case 2:
                        // Position goes through the resolver so that nil is accepted and becomes a
                        // null PositionDto instead of an error.
                        __Position__ = formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Network.Messages.PositionDto>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        __Hp__ = reader.ReadInt32();
                        break;
                    case 4:
                        __Removed__ = reader.ReadBoolean();
                        break;
                    case 5:
                        __EnemyConfigId__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        __ItemId__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        __PartyId__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            var ____result = new global::Skirmish.Client.Network.Messages.EntityDelta(__EntityId__, __Type__, __Position__, __Hp__, __Removed__, __EnemyConfigId__, __ItemId__, __PartyId__);
            reader.Depth--;
            return ____result;
        }
    }

    /// <summary>
    /// Writes FullSnapshot as a five-element array: 0 Width, 1 Height, 2 Tiles as an int array, 3
    /// PlayerState as a nested OwnPlayerDelta, 4 Depth.
    /// </summary>
    internal sealed class FullSnapshotFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Skirmish.Client.Network.Messages.FullSnapshot>
    {

        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::Skirmish.Client.Network.Messages.FullSnapshot? value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteArrayHeader(5);
            writer.Write(value.Width);
            writer.Write(value.Height);
            // Tiles uses the resolver's int[] formatter, which writes nil for a null array and
            // otherwise an array header followed by each element.
            formatterResolver.GetFormatterWithVerify<int[]>().Serialize(ref writer, value.Tiles, options);
            formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Network.Messages.OwnPlayerDelta>().Serialize(ref writer, value.PlayerState, options);
            writer.Write(value.Depth);
        }

        /// <summary>
        /// Width, Height and the length of Tiles are not checked against each other here; all three
        /// go to the constructor as read.
        /// </summary>
        public global::Skirmish.Client.Network.Messages.FullSnapshot Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null!;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var __Width__ = default(int);
            var __Height__ = default(int);
            var __Tiles__ = default(int[]);
            var __PlayerState__ = default(global::Skirmish.Client.Network.Messages.OwnPlayerDelta);
            var __Depth__ = default(int);

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        __Width__ = reader.ReadInt32();
                        break;
                    case 1:
                        __Height__ = reader.ReadInt32();
                        break;
                    case 2:
                        // A nil element here leaves Tiles null.
                        __Tiles__ = formatterResolver.GetFormatterWithVerify<int[]>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        __PlayerState__ = formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Network.Messages.OwnPlayerDelta>().Deserialize(ref reader, options);
                        break;
                    case 4:
                        __Depth__ = reader.ReadInt32();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            var ____result = new global::Skirmish.Client.Network.Messages.FullSnapshot(__Width__, __Height__, __Tiles__, __PlayerState__, __Depth__);
            reader.Depth--;
            return ____result;
        }
    }

    /// <summary>
    /// Writes GameMessage as a two-element array: 0 Text, 1 Category.
    /// </summary>
    internal sealed class GameMessageFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Skirmish.Client.Network.Messages.GameMessage>
    {

        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::Skirmish.Client.Network.Messages.GameMessage? value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteArrayHeader(2);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Text, options);
            writer.Write(value.Category);
        }

        /// <summary>
        /// A one-element array yields Category 0, and an empty array yields null Text with Category
        /// 0.
        /// </summary>
        public global::Skirmish.Client.Network.Messages.GameMessage Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null!;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var __Text__ = default(string);
            var __Category__ = default(int);

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        __Text__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        __Category__ = reader.ReadInt32();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            var ____result = new global::Skirmish.Client.Network.Messages.GameMessage(__Text__, __Category__);
            reader.Depth--;
            return ____result;
        }
    }

    /// <summary>
    /// Unlike the other formatters here, this one writes InputMessage as a map keyed by property
    /// names, so fields are matched by name rather than position and can arrive in any order. Each
    /// GetSpan_ helper returns a fixed byte sequence. That sequence is written raw as the key on
    /// output and, minus its first byte, serves as the comparison value on input.
    /// </summary>
    internal sealed class InputMessageFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Skirmish.Client.Network.Messages.InputMessage>
    {
        // InputType
        private static global::System.ReadOnlySpan<byte> GetSpan_InputType() => new byte[1 + 9] { 169, 73, 110, 112, 117, 116, 84, 121, 112, 101 };
        // Direction
        private static global::System.ReadOnlySpan<byte> GetSpan_Direction() => new byte[1 + 9] { 169, 68, 105, 114, 101, 99, 116, 105, 111, 110 };
        // TargetEntityId
        private static global::System.ReadOnlySpan<byte> GetSpan_TargetEntityId() => new byte[1 + 14] { 174, 84, 97, 114, 103, 101, 116, 69, 110, 116, 105, 116, 121, 73, 100 };
        // TickNumber
        private static global::System.ReadOnlySpan<byte> GetSpan_TickNumber() => new byte[1 + 10] { 170, 84, 105, 99, 107, 78, 117, 109, 98, 101, 114 };

        /// <summary>
        /// Writes four key/value pairs. Each key is copied with WriteRaw, so the span's bytes must
        /// already form a complete encoded key, and the value follows immediately after it.
        /// </summary>
        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::Skirmish.Client.Network.Messages.InputMessage? value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            // The map count must equal the four pairs written below.
            writer.WriteMapHeader(4);
            writer.WriteRaw(GetSpan_InputType());
            // Null strings for InputType, Direction or TargetEntityId are written as nil values
            // under their keys, so the output always carries all four keys.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.InputType, options);
            writer.WriteRaw(GetSpan_Direction());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Direction, options);
            writer.WriteRaw(GetSpan_TargetEntityId());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.TargetEntityId, options);
            writer.WriteRaw(GetSpan_TickNumber());
            writer.Write(value.TickNumber);
        }

        /// <summary>
        /// Reads key/value pairs in stream order. Each key is matched first by length and then by
        /// content, and its value is read into the matching local. Keys absent from the map leave
        /// their locals at null or 0.
        /// </summary>
        public global::Skirmish.Client.Network.Messages.InputMessage Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null!;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            // ReadMapHeader throws on an array, so this formatter cannot read the positional
            // layout the other formatters use.
            var length = reader.ReadMapHeader();
            var __InputType__ = default(string);
            var __Direction__ = default(string);
            var __TargetEntityId__ = default(string);
            var __TickNumber__ = default(int);

            for (int i = 0; i < length; i++)
            {
                // ReadStringSpan returns the key's raw UTF-8 bytes without building a string.
                var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                var keyLength = stringKey.Length;

                // Switching on length first narrows the candidates cheaply. InputType and
                // Direction both have nine characters, TargetEntityId has fourteen and TickNumber
                // has ten.
                switch (keyLength)
                {
                    case 9:
                        // GetKey folds the first eight bytes of the key into a number and advances
                        // stringKey past them. For a nine-byte key, the check below then looks at
                        // the one remaining byte to finish telling the two nine-character names
                        // apart.
                        switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey))
                        {
                            case 8028075781017200964uL: 
                                if(stringKey[0] == 110 /*n*/)
                                {
                                    __Direction__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                    // continue skips the reader.Skip at the bottom of the loop,
                                    // because this value has already been consumed.
                                    continue;
                                }

                                // Reaching break means the key matched a known prefix but not the
                                // whole name, so control falls through to Skip and the value is
                                // discarded.
                                break;
                            case 8104601863593160265uL: 
                                if(stringKey[0] == 101 /*e*/)
                                {
                                    __InputType__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                    continue;
                                }

                                break;

                        }

                        break;
                    case 14:
                        // Slice(1) drops the first byte of the stored span so that it lines up
                        // with the key bytes returned by ReadStringSpan.
                        if(global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_TargetEntityId().Slice(1)))
                        {
                            __TargetEntityId__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                            continue;
                        }

                        break;
                    case 10:
                        if(global::System.MemoryExtensions.SequenceEqual(stringKey, GetSpan_TickNumber().Slice(1)))
                        {
                            // TickNumber is read as an int, so a non-integer value under this key
                            // throws.
                            __TickNumber__ = reader.ReadInt32();
                            continue;
                        }

                        break;

                }

                // Reached for unknown keys and for near-misses that broke out of the switch;
                // skipping the value leaves the reader on the next key. A repeated known key never
                // gets here: it is read again, and the later value overwrites the earlier one.
                reader.Skip();
            }

            // An empty map yields an InputMessage with null strings and TickNumber 0.
            var ____result = new global::Skirmish.Client.Network.Messages.InputMessage(__InputType__, __Direction__, __TargetEntityId__, __TickNumber__);
            reader.Depth--;
            return ____result;
        }
    }

    /// <summary>
    /// Writes OwnPlayerDelta as an eleven-element array. The six integers Hp, MaxHp, ClassBar,
    /// MaxClassBar, Xp and Level sit at indices 0 to 5, then Position at 6, Inventory at 7,
    /// EntityId at 8, Depth at 9 and ClassBarType at 10.
    /// </summary>
    internal sealed class OwnPlayerDeltaFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Skirmish.Client.Network.Messages.OwnPlayerDelta>
    {
        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::Skirmish.Client.Network.Messages.OwnPlayerDelta? value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteArrayHeader(11);
            writer.Write(value.Hp);
            writer.Write(value.MaxHp);
            writer.Write(value.ClassBar);
            writer.Write(value.MaxClassBar);
            writer.Write(value.Xp);
            writer.Write(value.Level);
            formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Network.Messages.PositionDto>().Serialize(ref writer, value.Position, options);
            // Inventory nests a full InventoryDelta array, which in turn nests up to seven
            // ItemSlotDelta arrays, so one player state can be several levels deep on the wire.
            formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.InventoryDelta>().Serialize(ref writer, value.Inventory, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.EntityId, options);
            writer.Write(value.Depth);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ClassBarType, options);
        }

        /// <summary>
        /// Uses the same positional scheme as the other array formatters. A short array leaves
        /// later fields at their defaults; for example, a nine-element array yields Depth 0 and
        /// ClassBarType null.
        /// </summary>
        public global::Skirmish.Client.Network.Messages.OwnPlayerDelta Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null!;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var __Hp__ = default(int);
            var __MaxHp__ = default(int);
            var __ClassBar__ = default(int);
            var __MaxClassBar__ = default(int);
            var __Xp__ = default(int);
            var __Level__ = default(int);
            var __Position__ = default(global::Skirmish.Client.Network.Messages.PositionDto);
            var __Inventory__ = default(global::Skirmish.Client.Inventory.InventoryDelta);
            var __EntityId__ = default(string);
            var __Depth__ = default(int);
            var __ClassBarType__ = default(string);

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        __Hp__ = reader.ReadInt32();
                        break;
                    case 1:
                        __MaxHp__ = reader.ReadInt32();
                        break;
                    case 2:
                        __ClassBar__ = reader.ReadInt32();
                        break;
                    case 3:
                        __MaxClassBar__ = reader.ReadInt32();
                        break;
                    case 4:
                        __Xp__ = reader.ReadInt32();
                        break;
                    case 5:
                        __Level__ = reader.ReadInt32();
                        break;
                    case 6:
                        __Position__ = formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Network.Messages.PositionDto>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        __Inventory__ = formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Inventory.InventoryDelta>().Deserialize(ref reader, options);
                        break;
                    case 8:
                        __EntityId__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 9:
                        __Depth__ = reader.ReadInt32();
                        break;
                    case 10:
                        __ClassBarType__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            var ____result = new global::Skirmish.Client.Network.Messages.OwnPlayerDelta(__Hp__, __MaxHp__, __ClassBar__, __MaxClassBar__, __Xp__, __Level__, __Position__, __Inventory__, __EntityId__, __Depth__, __ClassBarType__);
            reader.Depth--;
            return ____result;
        }
    }

    /// <summary>
    /// Writes PositionDto as a two-element array of X then Y. Only plain integers are involved, so
    /// no resolver lookup is needed.
    /// </summary>
    internal sealed class PositionDtoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Skirmish.Client.Network.Messages.PositionDto>
    {

        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::Skirmish.Client.Network.Messages.PositionDto? value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            // Example: X 3 and Y -2 are written as a two-element array header followed by the
            // integers 3 and -2.
            writer.WriteArrayHeader(2);
            writer.Write(value.X);
            writer.Write(value.Y);
        }

        /// <summary>
        /// Reads X and Y by position. An empty array yields a PositionDto at 0,0 rather than null,
        /// which only a nil value produces.
        /// </summary>
        public global::Skirmish.Client.Network.Messages.PositionDto Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null!;
            }

            options.Security.DepthStep(ref reader);
            // The resolver is not fetched here because both elements are read directly as ints.
            var length = reader.ReadArrayHeader();
            var __X__ = default(int);
            var __Y__ = default(int);

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        __X__ = reader.ReadInt32();
                        break;
                    case 1:
                        __Y__ = reader.ReadInt32();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            var ____result = new global::Skirmish.Client.Network.Messages.PositionDto(__X__, __Y__);
            reader.Depth--;
            return ____result;
        }
    }

    /// <summary>
    /// Writes TickDelta as a five-element array: 0 TickNumber, 1 EntityDeltas, 2 TileDeltas, 3
    /// OwnPlayerDelta, 4 CombatEvents. Each list is written through the ListFormatter entries
    /// registered in lookup.
    /// </summary>
    internal sealed class TickDeltaFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Skirmish.Client.Network.Messages.TickDelta>
    {
        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::Skirmish.Client.Network.Messages.TickDelta? value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteArrayHeader(5);
            writer.Write(value.TickNumber);
            // A null list is written as nil and an empty list as a zero-length array, so a reader
            // can tell the two apart.
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::Skirmish.Client.Network.Messages.EntityDelta>>().Serialize(ref writer, value.EntityDeltas, options);
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::Skirmish.Client.Network.Messages.TileDelta>>().Serialize(ref writer, value.TileDeltas, options);
            // The nested OwnPlayerDelta may be null, in which case it is written as nil and comes
            // back as null.
            formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Network.Messages.OwnPlayerDelta>().Serialize(ref writer, value.OwnPlayerDelta, options);
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::Skirmish.Shared.Events.CombatEventDto>>().Serialize(ref writer, value.CombatEvents, options);
        }

        /// <summary>
        /// Each list and the player delta comes back null when its element was nil or absent. For
        /// example, a two-element array fills only TickNumber and EntityDeltas.
        /// </summary>
        public global::Skirmish.Client.Network.Messages.TickDelta Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null!;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var __TickNumber__ = default(int);
            var __EntityDeltas__ = default(global::System.Collections.Generic.List<global::Skirmish.Client.Network.Messages.EntityDelta>);
            var __TileDeltas__ = default(global::System.Collections.Generic.List<global::Skirmish.Client.Network.Messages.TileDelta>);
            var __OwnPlayerDelta__ = default(global::Skirmish.Client.Network.Messages.OwnPlayerDelta);
            var __CombatEvents__ = default(global::System.Collections.Generic.List<global::Skirmish.Shared.Events.CombatEventDto>);

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        __TickNumber__ = reader.ReadInt32();
                        break;
                    case 1:
                        __EntityDeltas__ = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::Skirmish.Client.Network.Messages.EntityDelta>>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        __TileDeltas__ = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::Skirmish.Client.Network.Messages.TileDelta>>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        __OwnPlayerDelta__ = formatterResolver.GetFormatterWithVerify<global::Skirmish.Client.Network.Messages.OwnPlayerDelta>().Deserialize(ref reader, options);
                        break;
                    case 4:
                        __CombatEvents__ = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::Skirmish.Shared.Events.CombatEventDto>>().Deserialize(ref reader, options);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            var ____result = new global::Skirmish.Client.Network.Messages.TickDelta(__TickNumber__, __EntityDeltas__, __TileDeltas__, __OwnPlayerDelta__, __CombatEvents__);
            reader.Depth--;
            return ____result;
        }
    }

    /// <summary>
    /// Writes TileDelta as a three-element array: X, Y, Visible.
    /// </summary>
    internal sealed class TileDeltaFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Skirmish.Client.Network.Messages.TileDelta>
    {

        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::Skirmish.Client.Network.Messages.TileDelta? value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            writer.WriteArrayHeader(3);
            writer.Write(value.X);
            writer.Write(value.Y);
            writer.Write(value.Visible);
        }

        /// <summary>
        /// An array holding only X and Y yields Visible false.
        /// </summary>
        public global::Skirmish.Client.Network.Messages.TileDelta Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null!;
            }

            options.Security.DepthStep(ref reader);
            var length = reader.ReadArrayHeader();
            var __X__ = default(int);
            var __Y__ = default(int);
            var __Visible__ = default(bool);

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        __X__ = reader.ReadInt32();
                        break;
                    case 1:
                        __Y__ = reader.ReadInt32();
                        break;
                    case 2:
                        __Visible__ = reader.ReadBoolean();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            var ____result = new global::Skirmish.Client.Network.Messages.TileDelta(__X__, __Y__, __Visible__);
            reader.Depth--;
            return ____result;
        }
    }
}

namespace Skirmish.Client.Replay
{
    using global::System;
    using global::MessagePack;

    /// <summary>
    /// Writes ReplayHeader as a seven-element array. The five strings SessionId, PlayerId,
    /// PlayerClass, DisplayName and StartedAtUtc sit at indices 0 to 4, then ServerTickRate at 5
    /// and FormatVersion at 6. StartedAtUtc travels as a plain string, so its text is passed
    /// through exactly as set.
    /// </summary>
    internal sealed class ReplayHeaderFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Skirmish.Client.Replay.ReplayHeader>
    {

        public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::Skirmish.Client.Replay.ReplayHeader? value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteArrayHeader(7);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.SessionId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.PlayerId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.PlayerClass, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.DisplayName, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.StartedAtUtc, options);
            writer.Write(value.ServerTickRate);
            writer.Write(value.FormatVersion);
        }

        /// <summary>
        /// Unlike the other formatters here, this one creates the object first with the
        /// parameterless constructor and assigns properties as elements are read, so the type needs
        /// settable properties. Positions missing from a short array keep whatever that constructor
        /// set, which is not necessarily null or 0.
        /// </summary>
        public global::Skirmish.Client.Replay.ReplayHeader Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null!;
            }
            
            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // Created before the loop so each case can assign straight into it, with no locals
            // needed.
            var ____result = new global::Skirmish.Client.Replay.ReplayHeader();

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.SessionId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        ____result.PlayerId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        ____result.PlayerClass = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        ____result.DisplayName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 4:
                        ____result.StartedAtUtc = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.ServerTickRate = reader.ReadInt32();
                        break;
                    case 6:
                        // FormatVersion is the last element, so a six-element array leaves it at
                        // the constructor's value.
                        ____result.FormatVersion = reader.ReadInt32();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            // Brings the depth raised by DepthStep back down before the result is returned.
            reader.Depth--;
            return ____result;
        }
    }

}

#pragma warning restore 168
#pragma warning restore 414
#pragma warning restore 618
#pragma warning restore 612

#nullable restore
