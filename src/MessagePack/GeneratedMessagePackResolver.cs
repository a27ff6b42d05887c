/*
 * Converts the game's save records to and from MessagePack arrays. A caller asks
 * GeneratedMessagePackResolver.Instance for the formatter of some T. The per-T cache asks the
 * helper once; the helper looks up the exact Type in a dictionary to get an integer key and builds
 * the matching formatter in a switch. Each object formatter writes an array header with its field
 * count and then its fields in a fixed order, and reads them back by position, skipping extra
 * items and leaving missing trailing fields at their constructor values. Fields of other types go
 * through options.Resolver, so serializing one SaveObject recurses through arrays, lists and
 * nested objects, and each object level counts against the options' depth limit.
 */
#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 414
#pragma warning disable 168

namespace MessagePack
{
    using System;
    using MessagePack;

    /// <summary>
    /// Implements IFormatterResolver for the 55 types in the helper's lookup and returns null for
    /// every other T, which MessagePack's resolver contract reads as "not handled here", so a
    /// composite resolver moves on to its next resolver. Inside this class, the bare names
    /// SaveManager, Beehive, FishingMinigame and Manager bind to the nested classes declared below,
    /// not to the game types of the same names. That is why every reference to a real game type
    /// carries the global:: prefix; dropping that prefix would point the code at the nested
    /// container instead.
    /// </summary>
    internal class GeneratedMessagePackResolver : global::MessagePack.IFormatterResolver
    {
        /// <summary>
        /// Single shared instance. The class keeps no per-instance state, because every cached
        /// formatter lives in static generic classes, so all callers holding this object get
        /// identical formatters for the same T.
        /// </summary>
        public static readonly global::MessagePack.IFormatterResolver Instance = new GeneratedMessagePackResolver();

        /// <summary>
        /// The private constructor leaves Instance as the only way for outside code to reach the
        /// resolver.
        /// </summary>
        GeneratedMessagePackResolver()
        {

        }

        /// <summary>
        /// Returns the cached formatter for T without locking or a dictionary lookup on repeat
        /// calls. The first call for a given T runs FormatterCache&lt;T&gt;'s static constructor,
        /// and every later call just reads the stored field. A null result means T is not one of
        /// the listed types. For example, GetFormatter&lt;List&lt;int&gt;&gt;() yields null, while
        /// GetFormatter&lt;List&lt;SaveTileInfo&gt;&gt;() yields a list formatter.
        /// </summary>
        public global::MessagePack.Formatters.IMessagePackFormatter<T> GetFormatter<T>()
        {
            return FormatterCache<T>.Formatter;
        }

        /// <summary>
        /// Acts as a per-type cache through the runtime's one-time static initialization of each
        /// closed generic type. FormatterCache&lt;SaveTileInfo&gt; and
        /// FormatterCache&lt;SaveTileInfo[]&gt; are separate classes with separate Formatter
        /// fields, and the runtime runs each static constructor at most once, even when several
        /// threads touch the same T first at the same time.
        /// </summary>
        static class FormatterCache<T>
        {
            /// <summary>
            /// Stays null for unsupported types, because the static constructor assigns it only
            /// when the helper returns a non-null formatter.
            /// </summary>
            internal static readonly global::MessagePack.Formatters.IMessagePackFormatter<T> Formatter;

            /// <summary>
            /// If this constructor throws, the runtime remembers the failure, and every later
            /// access for the same T throws TypeInitializationException instead of trying again. A
            /// mismatch between a lookup key and its switch case would cause this. So would a
            /// duplicate entry in the helper's dictionary, which fails inside the helper's own
            /// static constructor.
            /// </summary>
            static FormatterCache()
            {
                // The helper returns object because one non-generic switch serves every T. The
                // cast below recovers the typed interface once, so later calls need no cast.
                var f = GeneratedMessagePackResolverGetFormatterHelper.GetFormatter(typeof(T));
                if (f != null)
                {
                    // The cast succeeds only while the dictionary key for typeof(T) and the switch
                    // case with the same number agree on the type. For example, key 24 maps
                    // List<SaveTileInfo> to ListFormatter<SaveTileInfo>, which implements
                    // IMessagePackFormatter<List<SaveTileInfo>>. If keys 24 and 6 were swapped,
                    // this line would throw InvalidCastException inside the static constructor.
                    Formatter = (global::MessagePack.Formatters.IMessagePackFormatter<T>)f;
                }
            }
        }

        /// <summary>
        /// Two-step dispatch: a Type-to-int dictionary, then an int switch that constructs the
        /// formatter. Keys 0–6 are typed arrays, 7–26 are List&lt;T&gt; types, 27–33 are types
        /// written as a single int, and 34–54 are the positional object formatters nested further
        /// down.
        /// </summary>
        static class GeneratedMessagePackResolverGetFormatterHelper
        {
            /// <summary>
            /// Filled once in the static constructor and never written afterwards; the only later
            /// access is the TryGetValue in GetFormatter.
            /// </summary>
            static readonly global::System.Collections.Generic.Dictionary<Type, int> lookup;

            /// <summary>
            /// Keys are exact Type objects, so a lookup follows neither inheritance nor interfaces.
            /// SaveTileInfo[] (key 6), List&lt;SaveTileInfo&gt; (key 24) and SaveTileInfo (key 53)
            /// are three separate entries. A subclass of SaveTileInfo, or an
            /// IList&lt;SaveTileInfo&gt;, would find nothing here.
            /// </summary>
            static GeneratedMessagePackResolverGetFormatterHelper()
            {
                // The initial capacity of 55 equals the number of entries below, keys 0 through
                // 54, so filling the table never resizes it. To add a type, add an entry here with
                // the next free key, 55, plus a matching case 55 in GetFormatter, and raise the
                // capacity. A Type listed twice in this initializer makes Add throw
                // ArgumentException, and the whole helper then fails to initialize.
                lookup = new global::System.Collections.Generic.Dictionary<Type, int>(55)
                {
                    {typeof(global::SaveManager.SaveBuildingInfo[]), 0 },
                    {typeof(global::SaveManager.SaveCarryItems[]), 1 },
                    {typeof(global::SaveManager.SaveInventoryInfo[]), 2 },
                    {typeof(global::SaveManager.SaveLittleGuyInfo[]), 3 },
                    {typeof(global::SaveManager.SavePlantInfo[]), 4 },
                    {typeof(global::SaveManager.SaveShopInteractedWith[]), 5 },
                    {typeof(global::SaveManager.SaveTileInfo[]), 6 },
                    {typeof(System.Collections.Generic.List<global::Beehive.Pollen>), 7 },
                    {typeof(System.Collections.Generic.List<global::FishingMinigame.CaughtFish>), 8 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.AchieveStat>), 9 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.InternalPondObject>), 10 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.PondObDetails>), 11 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SaveAchievementsInfo>), 12 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SaveAnimalInfo>), 13 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SaveBuildingInfo>), 14 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SaveCarryItems>), 15 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SaveDeliveryInfo>), 16 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SaveFertilizerInfo>), 17 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SaveHoneyFrameData>), 18 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SaveInventoryInfo>), 19 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SaveLittleGuyInfo>), 20 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SavePlantInfo>), 21 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SavePondObjects>), 22 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SaveShopInteractedWith>), 23 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SaveTileInfo>), 24 },
                    {typeof(System.Collections.Generic.List<global::SaveManager.SavedFoundCreatures>), 25 },
                    {typeof(System.Collections.Generic.List<UnityEngine.Vector2Int>), 26 },
                    {typeof(global::AchievementStat), 27 },
                    {typeof(global::FishRating), 28 },
                    {typeof(global::GuyType), 29 },
                    {typeof(global::SpecialBuildingType), 30 },
                    {typeof(global::StripType), 31 },
                    {typeof(global::Manager.FertilizerType), 32 },
                    {typeof(global::Manager.PollenType), 33 },
                    {typeof(global::Beehive.Pollen), 34 },
                    {typeof(global::FishingMinigame.CaughtFish), 35 },
                    {typeof(global::FishingMinigame.FishingUpgrades), 36 },
                    {typeof(global::SaveManager.AchieveStat), 37 },
                    {typeof(global::SaveManager.InternalPondObject), 38 },
                    {typeof(global::SaveManager.PondObDetails), 39 },
                    {typeof(global::SaveManager.SaveAchievementsInfo), 40 },
                    {typeof(global::SaveManager.SaveAnimalInfo), 41 },
                    {typeof(global::SaveManager.SaveBuildingInfo), 42 },
                    {typeof(global::SaveManager.SaveCarryItems), 43 },
                    {typeof(global::SaveManager.SaveDeliveryInfo), 44 },
                    {typeof(global::SaveManager.SaveFertilizerInfo), 45 },
                    {typeof(global::SaveManager.SaveHoneyFrameData), 46 },
                    {typeof(global::SaveManager.SaveInventoryInfo), 47 },
                    {typeof(global::SaveManager.SaveLittleGuyInfo), 48 },
                    {typeof(global::SaveManager.SaveObject), 49 },
                    {typeof(global::SaveManager.SavePlantInfo), 50 },
                    {typeof(global::SaveManager.SavePondObjects), 51 },
                    {typeof(global::SaveManager.SaveShopInteractedWith), 52 },
                    {typeof(global::SaveManager.SaveTileInfo), 53 },
                    {typeof(global::SaveManager.SavedFoundCreatures), 54 },
                };
            }

            /// <summary>
            /// Returns a new formatter instance for t, or null when t has no entry. Each call
            /// allocates, but within this class the only caller is FormatterCache&lt;T&gt;'s static
            /// constructor, so each type's formatter is built once per process and then reused.
            /// </summary>
            internal static object GetFormatter(Type t)
            {
                int key;
                // Unknown types stop here with null before reaching the switch. The default case
                // further down is reached only when the dictionary holds a value that has no case.
                if (!lookup.TryGetValue(t, out key)) return null;

                // Case numbers must match the dictionary values one for one. The object formatters
                // are named by their full MessagePack.GeneratedMessagePackResolver path, because
                // the nested container classes repeat the names of the game types they serve.
                switch (key)
                {
                    // Cases 0–6 wrap the library's ArrayFormatter around the element type. That
                    // formatter asks options.Resolver for each element's formatter. When
                    // options.Resolver includes this resolver, the element formatters for these
                    // arrays are cases 42, 43, 47, 48, 50, 52 and 53.
                    case 0: return new global::MessagePack.Formatters.ArrayFormatter<global::SaveManager.SaveBuildingInfo>();
                    case 1: return new global::MessagePack.Formatters.ArrayFormatter<global::SaveManager.SaveCarryItems>();
                    case 2: return new global::MessagePack.Formatters.ArrayFormatter<global::SaveManager.SaveInventoryInfo>();
                    case 3: return new global::MessagePack.Formatters.ArrayFormatter<global::SaveManager.SaveLittleGuyInfo>();
                    case 4: return new global::MessagePack.Formatters.ArrayFormatter<global::SaveManager.SavePlantInfo>();
                    case 5: return new global::MessagePack.Formatters.ArrayFormatter<global::SaveManager.SaveShopInteractedWith>();
                    case 6: return new global::MessagePack.Formatters.ArrayFormatter<global::SaveManager.SaveTileInfo>();
                    // Cases 7–26 wrap ListFormatter in the same way, and their element formatters
                    // are among cases 34–54 when this resolver is in the chain. The exception is
                    // List<Vector2Int> at case 26: Vector2Int has no entry in this lookup, so its
                    // element formatter has to come from another resolver in options.Resolver, or
                    // GetFormatterWithVerify throws.
                    case 7: return new global::MessagePack.Formatters.ListFormatter<global::Beehive.Pollen>();
                    case 8: return new global::MessagePack.Formatters.ListFormatter<global::FishingMinigame.CaughtFish>();
                    case 9: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.AchieveStat>();
                    case 10: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.InternalPondObject>();
                    case 11: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.PondObDetails>();
                    case 12: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SaveAchievementsInfo>();
                    case 13: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SaveAnimalInfo>();
                    case 14: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SaveBuildingInfo>();
                    case 15: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SaveCarryItems>();
                    case 16: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SaveDeliveryInfo>();
                    case 17: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SaveFertilizerInfo>();
                    case 18: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SaveHoneyFrameData>();
                    case 19: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SaveInventoryInfo>();
                    case 20: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SaveLittleGuyInfo>();
                    case 21: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SavePlantInfo>();
                    case 22: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SavePondObjects>();
                    case 23: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SaveShopInteractedWith>();
                    case 24: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SaveTileInfo>();
                    case 25: return new global::MessagePack.Formatters.ListFormatter<global::SaveManager.SavedFoundCreatures>();
                    case 26: return new global::MessagePack.Formatters.ListFormatter<global::UnityEngine.Vector2Int>();
                    // Cases 27–33 build the formatters, declared at the end of this class, that
                    // store a value as one plain int instead of an array. None of them touches the
                    // depth counter or the resolver.
                    case 27: return new MessagePack.GeneratedMessagePackResolver.AchievementStatFormatter();
                    case 28: return new MessagePack.GeneratedMessagePackResolver.FishRatingFormatter();
                    case 29: return new MessagePack.GeneratedMessagePackResolver.GuyTypeFormatter();
                    case 30: return new MessagePack.GeneratedMessagePackResolver.SpecialBuildingTypeFormatter();
                    case 31: return new MessagePack.GeneratedMessagePackResolver.StripTypeFormatter();
                    case 32: return new MessagePack.GeneratedMessagePackResolver.Manager.FertilizerTypeFormatter();
                    case 33: return new MessagePack.GeneratedMessagePackResolver.Manager.PollenTypeFormatter();
                    // Cases 34–54 build the positional object formatters. Each one reads and
                    // writes an array whose item order is fixed by the index numbers in its
                    // Deserialize switch.
                    case 34: return new MessagePack.GeneratedMessagePackResolver.Beehive.PollenFormatter();
                    case 35: return new MessagePack.GeneratedMessagePackResolver.FishingMinigame.CaughtFishFormatter();
                    case 36: return new MessagePack.GeneratedMessagePackResolver.FishingMinigame.FishingUpgradesFormatter();
                    case 37: return new MessagePack.GeneratedMessagePackResolver.SaveManager.AchieveStatFormatter();
                    case 38: return new MessagePack.GeneratedMessagePackResolver.SaveManager.InternalPondObjectFormatter();
                    case 39: return new MessagePack.GeneratedMessagePackResolver.SaveManager.PondObDetailsFormatter();
                    case 40: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SaveAchievementsInfoFormatter();
                    case 41: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SaveAnimalInfoFormatter();
                    case 42: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SaveBuildingInfoFormatter();
                    case 43: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SaveCarryItemsFormatter();
                    case 44: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SaveDeliveryInfoFormatter();
                    case 45: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SaveFertilizerInfoFormatter();
                    case 46: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SaveHoneyFrameDataFormatter();
                    case 47: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SaveInventoryInfoFormatter();
                    case 48: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SaveLittleGuyInfoFormatter();
                    // No field formatted anywhere in this class has type SaveObject, so this
                    // formatter is used when a SaveObject is itself the value passed to the
                    // serializer. Everything else in the table is reached from it through its
                    // fields.
                    case 49: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SaveObjectFormatter();
                    case 50: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SavePlantInfoFormatter();
                    case 51: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SavePondObjectsFormatter();
                    case 52: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SaveShopInteractedWithFormatter();
                    case 53: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SaveTileInfoFormatter();
                    case 54: return new MessagePack.GeneratedMessagePackResolver.SaveManager.SavedFoundCreaturesFormatter();
                    // Reached only when a dictionary value has no case. With the current table,
                    // values 0–54 all have cases, so this returns null in the same way an
                    // unregistered type does.
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Container class with no members of its own. Its name makes the formatter below read as
        /// Beehive.PollenFormatter, matching global::Beehive.Pollen.
        /// </summary>
        internal class Beehive
        {
            /// <summary>
            /// Stores a Pollen as a two-item array: item 0 is the type through its int formatter,
            /// and item 1 is pollenCount as an integer. For example, a Pollen whose type casts to 2
            /// with a count of 15 becomes the array [2, 15]. It is reached through
            /// List&lt;Pollen&gt; (key 7) from SaveBuildingInfo index 19.
            /// </summary>
            internal sealed class PollenFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Beehive.Pollen>
            {

                /// <summary>
                /// A null Pollen is written as a single MessagePack nil instead of an array, and
                /// Deserialize turns that nil back into null. Otherwise the header count of 2 must
                /// equal the number of values written after it; any mismatch would make the reader
                /// treat the next list element as part of this Pollen.
                /// </summary>
                public void Serialize(ref MessagePackWriter writer, global::Beehive.Pollen value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    // The resolver is read once into a local and reused for every field that needs
                    // a formatter lookup.
                    IFormatterResolver formatterResolver = options.Resolver;
                    writer.WriteArrayHeader(2);
                    // The PollenType formatter is looked up through options.Resolver instead of
                    // being created directly, so a resolver placed earlier in the chain can supply
                    // its own PollenType encoding. GetFormatterWithVerify throws when no resolver
                    // in the chain has one.
                    formatterResolver.GetFormatterWithVerify<global::Manager.PollenType>().Serialize(ref writer, value.type, options);
                    // The int overload of Write picks the smallest MessagePack integer encoding,
                    // so a count of 15 takes one byte and 300 takes three.
                    writer.Write(value.pollenCount);
                }

                /// <summary>
                /// Reads nil as null. Otherwise it reads an array and assigns items by position.
                /// The loop runs to the header's length, not to a fixed 2: an array of 3 has its
                /// third item skipped, and an array of 1 fills type and leaves pollenCount at
                /// whatever new Pollen() gives it.
                /// </summary>
                public global::Beehive.Pollen Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    // DepthStep raises reader.Depth and throws once it passes the limit set in
                    // options.Security, which bounds recursion on deeply nested input. The
                    // matching decrement happens just before the return.
                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    // ReadArrayHeader throws when the next value is not an array, so data stored
                    // as a map keyed by field name cannot be read by this formatter.
                    var length = reader.ReadArrayHeader();
                    // Constructed before any item is read, so fields missing from a short array
                    // keep their constructor or initializer values instead of being zeroed.
                    var ____result = new global::Beehive.Pollen();

                    for (int i = 0; i < length; i++)
                    {
                        // Each case must consume exactly one MessagePack value. If a case read
                        // none, or read two, every later index would line up with the wrong field
                        // and the following reads would fail or load wrong values.
                        switch (i)
                        {
                            case 0:
                                ____result.type = formatterResolver.GetFormatterWithVerify<global::Manager.PollenType>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.pollenCount = reader.ReadInt32();
                                break;
                            default:
                                // Skip consumes one whole value of any shape, including a nested
                                // array or map, which keeps the loop aligned on items this layout
                                // does not know.
                                reader.Skip();
                                break;
                        }
                    }
                    // Undoes the DepthStep above, so the next sibling element in an enclosing list
                    // starts from the same depth as this one.
                    reader.Depth--;
                    return ____result;
                }
            }
        }

        /// <summary>
        /// Container for the two FishingMinigame formatters. Like the other containers it has no
        /// members and only mirrors the game type's name.
        /// </summary>
        internal class FishingMinigame
        {
            /// <summary>
            /// Four-item layout: item 0 is fishName as a string, item 1 is fishSize as a 32-bit
            /// float, item 2 is rating as an int through FishRatingFormatter (key 28), and item 3
            /// is sellValue as an int. It is reached through List&lt;CaughtFish&gt; (key 8) from
            /// SaveObject indices 125 and 126.
            /// </summary>
            internal sealed class CaughtFishFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::FishingMinigame.CaughtFish>
            {

                public void Serialize(ref MessagePackWriter writer, global::FishingMinigame.CaughtFish value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    // The null check runs before the resolver is read, so a nil element costs one
                    // byte and needs no formatter lookups.
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    writer.WriteArrayHeader(4);
                    // The string formatter from the resolver chain writes nil for a null fishName
                    // and reads nil back as null, so a fish with no name survives a round trip.
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.fishName, options);
                    // The float overload writes a 32-bit float, and ReadSingle reads it at index
                    // 1. Changing fishSize to a double means changing both this write and that
                    // read, or the value loses its extra precision on load.
                    writer.Write(value.fishSize);
                    formatterResolver.GetFormatterWithVerify<global::FishRating>().Serialize(ref writer, value.rating, options);
                    writer.Write(value.sellValue);
                }

                /// <summary>
                /// Reads into a new CaughtFish. With an array of 3 items, for example, fishName,
                /// fishSize and rating are filled, while sellValue keeps the value the CaughtFish
                /// constructor gives it.
                /// </summary>
                public global::FishingMinigame.CaughtFish Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::FishingMinigame.CaughtFish();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.fishName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                // Pairs with the float write at index 1 of Serialize. Each case's
                                // read must match the kind of value written at the same position,
                                // or the reader throws on a mismatched MessagePack type.
                                ____result.fishSize = reader.ReadSingle();
                                break;
                            case 2:
                                // The rating comes back as an int cast to FishRating with no range
                                // check, so any stored int loads even if FishRating has no member
                                // with that number.
                                ____result.rating = formatterResolver.GetFormatterWithVerify<global::FishRating>().Deserialize(ref reader, options);
                                break;
                            case 3:
                                ____result.sellValue = reader.ReadInt32();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Nine primitive fields and no nested types, so neither method fetches
            /// options.Resolver. Indices 0–3 and 6–8 are ints, and indices 4 and 5 are bools. It is
            /// reached directly from SaveObject index 127 through key 36.
            /// </summary>
            internal sealed class FishingUpgradesFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::FishingMinigame.FishingUpgrades>
            {

                public void Serialize(ref MessagePackWriter writer, global::FishingMinigame.FishingUpgrades value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    // A null upgrades object becomes nil. SaveObject writes it that way when
                    // saveFishingUpgrades is unset and reads it back as null.
                    if (value == null) { writer.WriteNil(); return; }

                    // The header of 9 matches the nine Write calls below. Adding a field means
                    // raising this to 10, appending the write last, and adding case 9 to
                    // Deserialize, so that older nine-item data still loads with the new field
                    // left at its default.
                    writer.WriteArrayHeader(9);
                    writer.Write(value.reelSpeed);
                    writer.Write(value.reelPower);
                    writer.Write(value.inventorySpace);
                    writer.Write(value.boostPower);
                    writer.Write(value.fishingFirstStarted);
                    writer.Write(value.autoFishing);
                    writer.Write(value.baitLevel);
                    writer.Write(value.fishingLevel);
                    writer.Write(value.fishingEXP);
                }

                /// <summary>
                /// An array of 7 items, for example, fills reelSpeed through baitLevel and leaves
                /// fishingLevel and fishingEXP at their new FishingUpgrades() values.
                /// </summary>
                public global::FishingMinigame.FishingUpgrades Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    // The depth is stepped even though nothing nested is read, so every object
                    // formatter counts as one level in the same way.
                    options.Security.DepthStep(ref reader);
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::FishingMinigame.FishingUpgrades();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.reelSpeed = reader.ReadInt32();
                                break;
                            case 1:
                                ____result.reelPower = reader.ReadInt32();
                                break;
                            case 2:
                                ____result.inventorySpace = reader.ReadInt32();
                                break;
                            case 3:
                                ____result.boostPower = reader.ReadInt32();
                                break;
                            case 4:
                                // ReadBoolean expects a MessagePack true or false and throws on an
                                // integer such as 1. Indices 4 and 5 must therefore stay bool on
                                // both sides.
                                ____result.fishingFirstStarted = reader.ReadBoolean();
                                break;
                            case 5:
                                ____result.autoFishing = reader.ReadBoolean();
                                break;
                            case 6:
                                ____result.baitLevel = reader.ReadInt32();
                                break;
                            case 7:
                                ____result.fishingLevel = reader.ReadInt32();
                                break;
                            case 8:
                                ____result.fishingEXP = reader.ReadInt32();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }
        }

        /// <summary>
        /// Groups the formatters for the SaveManager save types. SaveObject is the root record; the
        /// rest are its elements, or elements of those elements.
        /// </summary>
        internal class SaveManager
        {
            /// <summary>
            /// Two items: item 0 is statToTrack as an int through AchievementStatFormatter (key
            /// 27), and item 1 is currentStat as an int. It is reached through
            /// List&lt;AchieveStat&gt; (key 9) from SaveObject index 88.
            /// </summary>
            internal sealed class AchieveStatFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.AchieveStat>
            {

                /// <summary>
                /// Writes nil for a null entry, so a list containing null slots keeps those slots
                /// as nulls after loading.
                /// </summary>
                public void Serialize(ref MessagePackWriter writer, global::SaveManager.AchieveStat value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    writer.WriteArrayHeader(2);
                    // statToTrack is a value stored as an int; the resolver lookup lets the chain
                    // supply that conversion in one place for every user of AchievementStat.
                    formatterResolver.GetFormatterWithVerify<global::AchievementStat>().Serialize(ref writer, value.statToTrack, options);
                    writer.Write(value.currentStat);
                }

                /// <summary>
                /// Reads position by position into a new AchieveStat. Both items are single scalar
                /// values, so each case consumes exactly one value and the loop stays aligned.
                /// </summary>
                public global::SaveManager.AchieveStat Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.AchieveStat();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.statToTrack = formatterResolver.GetFormatterWithVerify<global::AchievementStat>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.currentStat = reader.ReadInt32();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Two items, both delegated: item 0 is tilePos as a Vector3Int, and item 1 is
            /// obDetails as a List&lt;PondObDetails&gt; (key 11). Vector3Int has no entry in this
            /// lookup, so another resolver in options.Resolver must provide it. This is the middle
            /// layer of SaveObject → List&lt;SavePondObjects&gt; → SavePondObjects →
            /// List&lt;InternalPondObject&gt; → InternalPondObject → List&lt;PondObDetails&gt; →
            /// PondObDetails.
            /// </summary>
            internal sealed class InternalPondObjectFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.InternalPondObject>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.InternalPondObject value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    writer.WriteArrayHeader(2);
                    formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector3Int>().Serialize(ref writer, value.tilePos, options);
                    // The list formatter writes a null obDetails as nil and reads it back as null,
                    // while an empty list stays an empty list; the two outcomes are different
                    // after loading.
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.PondObDetails>>().Serialize(ref writer, value.obDetails, options);
                }

                /// <summary>
                /// Nested lists are read completely inside case 1, so the loop index advances by
                /// one no matter how many details the list holds.
                /// </summary>
                public global::SaveManager.InternalPondObject Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    // Every object level in the pond chain steps the depth once. SaveObject,
                    // SavePondObjects, InternalPondObject and PondObDetails each add one, so a
                    // pond detail sits at least four object levels deep against the options'
                    // limit.
                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.InternalPondObject();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.tilePos = formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector3Int>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.obDetails = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.PondObDetails>>().Deserialize(ref reader, options);
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Two items: item 0 is obID as a string, and item 1 is obPlacement as a Vector3 taken
            /// from the resolver chain. This is the innermost object of the pond chain.
            /// </summary>
            internal sealed class PondObDetailsFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.PondObDetails>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.PondObDetails value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    writer.WriteArrayHeader(2);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.obID, options);
                    // Vector3 is not in this lookup. GetFormatterWithVerify finds it elsewhere in
                    // options.Resolver or throws, and that throw would abort the whole save at
                    // this element.
                    formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector3>().Serialize(ref writer, value.obPlacement, options);
                }

                /// <summary>
                /// Reads into a new PondObDetails. An array with only item 0 leaves obPlacement at
                /// the type's default.
                /// </summary>
                public global::SaveManager.PondObDetails Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.PondObDetails();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.obID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.obPlacement = formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector3>().Deserialize(ref reader, options);
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Three items: item 0 is ID as a string, and items 1 and 2 are the unlocked and
            /// finished bools. It is reached through List&lt;SaveAchievementsInfo&gt; (key 12) from
            /// SaveObject index 93.
            /// </summary>
            internal sealed class SaveAchievementsInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SaveAchievementsInfo>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SaveAchievementsInfo value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    // The header of 3 covers one resolver-written string and two raw bools; each
                    // bool takes one byte.
                    writer.WriteArrayHeader(3);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
                    writer.Write(value.unlocked);
                    writer.Write(value.finished);
                }

                /// <summary>
                /// A two-item array fills ID and unlocked and leaves finished at its constructor
                /// value.
                /// </summary>
                public global::SaveManager.SaveAchievementsInfo Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SaveAchievementsInfo();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.ID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.unlocked = reader.ReadBoolean();
                                break;
                            case 2:
                                ____result.finished = reader.ReadBoolean();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Five items: item 0 is animalName, item 1 is id as an int, item 2 is pos as a Vector3
            /// from the resolver chain, and items 3 and 4 are growth and hunger as 32-bit floats.
            /// It is reached through List&lt;SaveAnimalInfo&gt; (key 13) from SaveObject index 55.
            /// </summary>
            internal sealed class SaveAnimalInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SaveAnimalInfo>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SaveAnimalInfo value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    writer.WriteArrayHeader(5);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.animalName, options);
                    writer.Write(value.id);
                    formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector3>().Serialize(ref writer, value.pos, options);
                    // growth and hunger use the float overload here and ReadSingle in cases 3 and
                    // 4. Keeping them in this order matters, because swapping the writes without
                    // swapping the cases would load each value into the other field without any
                    // error.
                    writer.Write(value.growth);
                    writer.Write(value.hunger);
                }

                /// <summary>
                /// Reads into a new SaveAnimalInfo. A nil at the start of a list element yields
                /// null for that element instead of an empty animal.
                /// </summary>
                public global::SaveManager.SaveAnimalInfo Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SaveAnimalInfo();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.animalName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.id = reader.ReadInt32();
                                break;
                            case 2:
                                ____result.pos = formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector3>().Deserialize(ref reader, options);
                                break;
                            case 3:
                                ____result.growth = reader.ReadSingle();
                                break;
                            case 4:
                                ____result.hunger = reader.ReadSingle();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// The widest element type: 33 positional items, indices 0–32, mixing bools, 32-bit
            /// float timers, ints, strings and lists. Indices 18–20, 29 and 32 are collections
            /// fetched through options.Resolver. Index 19 maps to key 7 (List&lt;Pollen&gt;), 20 to
            /// key 18 (List&lt;SaveHoneyFrameData&gt;) and 29 to key 26 (List&lt;Vector2Int&gt;)
            /// here; the List&lt;string&gt; at 18 and 32 comes from another resolver.
            /// </summary>
            internal sealed class SaveBuildingInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SaveBuildingInfo>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SaveBuildingInfo value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    // The count of 33 covers tilePos at index 0 through
                    // special_ItemsStillNeededToBeSupplied at index 32. If a new field were
                    // appended without raising this to 34, the reader would take only 33 items and
                    // then read the extra value as the next element of the enclosing array or
                    // list.
                    writer.WriteArrayHeader(33);
                    formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector2Int>().Serialize(ref writer, value.tilePos, options);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.b_Name, options);
                    writer.Write(value.isHung);
                    writer.Write(value.isProducing);
                    writer.Write(value.p_ST);
                    // specialBuildingType sits at index 5 and is stored as an int through
                    // SpecialBuildingTypeFormatter (key 30).
                    formatterResolver.GetFormatterWithVerify<global::SpecialBuildingType>().Serialize(ref writer, value.specialBuildingType, options);
                    writer.Write(value.special_FillTimer);
                    writer.Write(value.special_Filled);
                    writer.Write(value.special_KegLockedForProduction);
                    writer.Write(value.special_ItemSelected);
                    writer.Write(value.special_PlayerSetProduceCount);
                    writer.Write(value.special_RemainingProduceCount);
                    writer.Write(value.special_WasProducing);
                    writer.Write(value.special_TargetFillTime);
                    writer.Write(value.special_BuildRefStartTime);
                    writer.Write(value.special_Lvl);
                    writer.Write(value.special_BoostPlantTimer);
                    writer.Write(value.special_HoneyFramesActive);
                    // Index 18. A null list is written as nil and comes back as null, while an
                    // empty list round-trips as an empty list.
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Serialize(ref writer, value.special_itemsWaitingForHarvest, options);
                    // Index 19 hands each Pollen to PollenFormatter when this resolver is in the
                    // chain, so each stored pollen entry adds one more depth level below this
                    // building.
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::Beehive.Pollen>>().Serialize(ref writer, value.special_StoredPollen, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveHoneyFrameData>>().Serialize(ref writer, value.special_SavedHoneyFrameData, options);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.internalItemID, options);
                    writer.Write(value.special_ItemProducing);
                    writer.Write(value.autoSeederSeedIndex);
                    writer.Write(value.autoSeederPaused);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.special_lockedItemHoldingRecipe, options);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.special_producingItemHoldingRecipe, options);
                    writer.Write(value.special_wassupplied);
                    writer.Write(value.special_tapWaitingForTree);
                    // Index 29. The list formatter is key 26, but its Vector2Int elements depend
                    // on another resolver; without one, GetFormatterWithVerify throws for the
                    // first building saved.
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::UnityEngine.Vector2Int>>().Serialize(ref writer, value.special_autoSeederSelectedTiles, options);
                    writer.Write(value.special_autoSeederTilesAvailable);
                    writer.Write(value.special_InfiniteProduce);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Serialize(ref writer, value.special_ItemsStillNeededToBeSupplied, options);
                }

                /// <summary>
                /// Older data with a shorter header, say 30 items, fills cases 0–29 and leaves
                /// special_autoSeederTilesAvailable, special_InfiniteProduce and
                /// special_ItemsStillNeededToBeSupplied at their new SaveBuildingInfo() values.
                /// </summary>
                public global::SaveManager.SaveBuildingInfo Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    // One depth level for the building. The nested pollen and honey-frame objects
                    // add their own levels inside cases 19 and 20.
                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SaveBuildingInfo();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.tilePos = formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector2Int>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.b_Name = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 2:
                                ____result.isHung = reader.ReadBoolean();
                                break;
                            case 3:
                                ____result.isProducing = reader.ReadBoolean();
                                break;
                            case 4:
                                // p_ST at index 4 is read as a 32-bit float to match the float
                                // write; reading it as an int would throw on the stored float.
                                ____result.p_ST = reader.ReadSingle();
                                break;
                            case 5:
                                ____result.specialBuildingType = formatterResolver.GetFormatterWithVerify<global::SpecialBuildingType>().Deserialize(ref reader, options);
                                break;
                            case 6:
                                ____result.special_FillTimer = reader.ReadSingle();
                                break;
                            case 7:
                                ____result.special_Filled = reader.ReadBoolean();
                                break;
                            case 8:
                                ____result.special_KegLockedForProduction = reader.ReadBoolean();
                                break;
                            case 9:
                                ____result.special_ItemSelected = reader.ReadInt32();
                                break;
                            case 10:
                                ____result.special_PlayerSetProduceCount = reader.ReadInt32();
                                break;
                            case 11:
                                ____result.special_RemainingProduceCount = reader.ReadInt32();
                                break;
                            case 12:
                                ____result.special_WasProducing = reader.ReadBoolean();
                                break;
                            case 13:
                                ____result.special_TargetFillTime = reader.ReadSingle();
                                break;
                            case 14:
                                ____result.special_BuildRefStartTime = reader.ReadSingle();
                                break;
                            case 15:
                                ____result.special_Lvl = reader.ReadInt32();
                                break;
                            case 16:
                                ____result.special_BoostPlantTimer = reader.ReadSingle();
                                break;
                            case 17:
                                ____result.special_HoneyFramesActive = reader.ReadInt32();
                                break;
                            case 18:
                                ____result.special_itemsWaitingForHarvest = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Deserialize(ref reader, options);
                                break;
                            case 19:
                                // Case 19 restores the pollen list with the same positional rules
                                // as PollenFormatter, element by element.
                                ____result.special_StoredPollen = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::Beehive.Pollen>>().Deserialize(ref reader, options);
                                break;
                            case 20:
                                ____result.special_SavedHoneyFrameData = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveHoneyFrameData>>().Deserialize(ref reader, options);
                                break;
                            case 21:
                                ____result.internalItemID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 22:
                                ____result.special_ItemProducing = reader.ReadInt32();
                                break;
                            case 23:
                                ____result.autoSeederSeedIndex = reader.ReadInt32();
                                break;
                            case 24:
                                ____result.autoSeederPaused = reader.ReadBoolean();
                                break;
                            case 25:
                                ____result.special_lockedItemHoldingRecipe = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 26:
                                ____result.special_producingItemHoldingRecipe = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 27:
                                ____result.special_wassupplied = reader.ReadBoolean();
                                break;
                            case 28:
                                ____result.special_tapWaitingForTree = reader.ReadBoolean();
                                break;
                            case 29:
                                // Case 29 consumes the whole tile list as one value, so the loop
                                // index moves on to 30 however many tiles were stored.
                                ____result.special_autoSeederSelectedTiles = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::UnityEngine.Vector2Int>>().Deserialize(ref reader, options);
                                break;
                            case 30:
                                ____result.special_autoSeederTilesAvailable = reader.ReadInt32();
                                break;
                            case 31:
                                ____result.special_InfiniteProduce = reader.ReadBoolean();
                                break;
                            case 32:
                                // Case 32 is the last known position. Any further items in newer
                                // data fall to the default case and are skipped.
                                ____result.special_ItemsStillNeededToBeSupplied = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Deserialize(ref reader, options);
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Two items: item 0 is id as a string, and item 1 is pos as a Vector3. The type is
            /// saved both as SaveCarryItems[] (key 1) at SaveObject index 36 and as
            /// List&lt;SaveCarryItems&gt; (key 15) at index 58, using this one formatter for the
            /// elements of both.
            /// </summary>
            internal sealed class SaveCarryItemsFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SaveCarryItems>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SaveCarryItems value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    writer.WriteArrayHeader(2);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.id, options);
                    formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector3>().Serialize(ref writer, value.pos, options);
                }

                /// <summary>
                /// Reads into a new SaveCarryItems. A one-item array leaves pos at the Vector3
                /// default.
                /// </summary>
                public global::SaveManager.SaveCarryItems Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SaveCarryItems();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.id = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.pos = formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector3>().Deserialize(ref reader, options);
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Two primitives: item 0 is deliveryTimeRemaining as a 32-bit float, and item 1 is
            /// animalIndex as an int. Neither method fetches the resolver. It is reached through
            /// List&lt;SaveDeliveryInfo&gt; (key 16) from SaveObject index 100.
            /// </summary>
            internal sealed class SaveDeliveryInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SaveDeliveryInfo>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SaveDeliveryInfo value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    // Example: a remaining time of 2.5 and an animal index of 3 are written as the
                    // two-item array [2.5, 3].
                    writer.WriteArrayHeader(2);
                    writer.Write(value.deliveryTimeRemaining);
                    writer.Write(value.animalIndex);
                }

                /// <summary>
                /// The float is read before the int to mirror the write order; swapping the cases
                /// would make ReadSingle meet the int and ReadInt32 meet the float.
                /// </summary>
                public global::SaveManager.SaveDeliveryInfo Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SaveDeliveryInfo();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.deliveryTimeRemaining = reader.ReadSingle();
                                break;
                            case 1:
                                ____result.animalIndex = reader.ReadInt32();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Three items: item 0 is tilePos as a Vector2Int, item 1 is type as an int through
            /// FertilizerTypeFormatter (key 32), and item 2 is fertilizerUseCount as an int. It is
            /// reached through List&lt;SaveFertilizerInfo&gt; (key 17) from SaveObject index 91.
            /// </summary>
            internal sealed class SaveFertilizerInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SaveFertilizerInfo>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SaveFertilizerInfo value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    writer.WriteArrayHeader(3);
                    formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector2Int>().Serialize(ref writer, value.tilePos, options);
                    // The fertilizer type goes through the resolver chain and is written as a
                    // plain int by the key 32 formatter.
                    formatterResolver.GetFormatterWithVerify<global::Manager.FertilizerType>().Serialize(ref writer, value.type, options);
                    writer.Write(value.fertilizerUseCount);
                }

                /// <summary>
                /// Reads into a new SaveFertilizerInfo. A two-item array leaves fertilizerUseCount
                /// at its constructor value.
                /// </summary>
                public global::SaveManager.SaveFertilizerInfo Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SaveFertilizerInfo();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.tilePos = formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector2Int>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.type = formatterResolver.GetFormatterWithVerify<global::Manager.FertilizerType>().Deserialize(ref reader, options);
                                break;
                            case 2:
                                ____result.fertilizerUseCount = reader.ReadInt32();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Three items: item 0 is progress as a 32-bit float, item 1 is currentlyInUse as a
            /// bool, and item 2 is pollenType as an int through PollenTypeFormatter (key 33). It is
            /// reached only through SaveBuildingInfo index 20, via List&lt;SaveHoneyFrameData&gt;
            /// (key 18).
            /// </summary>
            internal sealed class SaveHoneyFrameDataFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SaveHoneyFrameData>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SaveHoneyFrameData value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    writer.WriteArrayHeader(3);
                    writer.Write(value.progress);
                    writer.Write(value.currentlyInUse);
                    // The enum goes last here, while in PollenFormatter the same PollenType goes
                    // first. Each layout is independent and keeps its own order.
                    formatterResolver.GetFormatterWithVerify<global::Manager.PollenType>().Serialize(ref writer, value.pollenType, options);
                }

                /// <summary>
                /// Reads into a new SaveHoneyFrameData. Any item beyond index 2 is skipped.
                /// </summary>
                public global::SaveManager.SaveHoneyFrameData Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SaveHoneyFrameData();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.progress = reader.ReadSingle();
                                break;
                            case 1:
                                ____result.currentlyInUse = reader.ReadBoolean();
                                break;
                            case 2:
                                ____result.pollenType = formatterResolver.GetFormatterWithVerify<global::Manager.PollenType>().Deserialize(ref reader, options);
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Two items: item 0 is id as a string, and item 1 is amount as an int. SaveObject uses
            /// it for both the array at index 35 and the list at index 57.
            /// </summary>
            internal sealed class SaveInventoryInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SaveInventoryInfo>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SaveInventoryInfo value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    writer.WriteArrayHeader(2);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.id, options);
                    // amount is written with the compact int encoding: 0–127 take one byte and
                    // negative values take one to five bytes.
                    writer.Write(value.amount);
                }

                /// <summary>
                /// Reads into a new SaveInventoryInfo. An empty array, with header 0, yields an
                /// object with only constructor values.
                /// </summary>
                public global::SaveManager.SaveInventoryInfo Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SaveInventoryInfo();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.id = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.amount = reader.ReadInt32();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Nineteen items, indices 0–18: the name, the GuyType as an int (key 29), a Vector3
            /// position, five bools at 3–7, ints at 8–13, a bool at 14 and ints at 15–18. It is
            /// used as SaveLittleGuyInfo[] (key 3) at SaveObject index 34 and as
            /// List&lt;SaveLittleGuyInfo&gt; (key 20) at index 54.
            /// </summary>
            internal sealed class SaveLittleGuyInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SaveLittleGuyInfo>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SaveLittleGuyInfo value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    // Nineteen values follow. Given an array of 17, the reader stops after
                    // autoLevelCurrentAmount at index 16 and leaves fishingExp and fishingLevel at
                    // their defaults.
                    writer.WriteArrayHeader(19);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.guyName, options);
                    // type goes through the resolver chain as an int; the GuyType cast on load
                    // does not check the number against the declared members.
                    formatterResolver.GetFormatterWithVerify<global::GuyType>().Serialize(ref writer, value.type, options);
                    formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector3>().Serialize(ref writer, value.pos, options);
                    writer.Write(value.f_W);
                    writer.Write(value.f_P);
                    writer.Write(value.f_C);
                    writer.Write(value.f_H);
                    writer.Write(value.hasHat);
                    writer.Write(value.hatID);
                    writer.Write(value.lu_SpdUpLvl);
                    writer.Write(value.lu_CryUpLvl);
                    writer.Write(value.expVal);
                    writer.Write(value.CurLvl);
                    writer.Write(value.UsedLvl);
                    writer.Write(value.autoLevelEnabled);
                    writer.Write(value.autoLevelType);
                    writer.Write(value.autoLevelCurrentAmount);
                    writer.Write(value.fishingExp);
                    writer.Write(value.fishingLevel);
                }

                /// <summary>
                /// Reads into a new SaveLittleGuyInfo. The five bool cases 3–7 each call
                /// ReadBoolean, which throws if the stored item is not true or false.
                /// </summary>
                public global::SaveManager.SaveLittleGuyInfo Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SaveLittleGuyInfo();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.guyName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.type = formatterResolver.GetFormatterWithVerify<global::GuyType>().Deserialize(ref reader, options);
                                break;
                            case 2:
                                ____result.pos = formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector3>().Deserialize(ref reader, options);
                                break;
                            case 3:
                                ____result.f_W = reader.ReadBoolean();
                                break;
                            case 4:
                                ____result.f_P = reader.ReadBoolean();
                                break;
                            case 5:
                                ____result.f_C = reader.ReadBoolean();
                                break;
                            case 6:
                                ____result.f_H = reader.ReadBoolean();
                                break;
                            case 7:
                                ____result.hasHat = reader.ReadBoolean();
                                break;
                            case 8:
                                ____result.hatID = reader.ReadInt32();
                                break;
                            case 9:
                                ____result.lu_SpdUpLvl = reader.ReadInt32();
                                break;
                            case 10:
                                ____result.lu_CryUpLvl = reader.ReadInt32();
                                break;
                            case 11:
                                ____result.expVal = reader.ReadInt32();
                                break;
                            case 12:
                                ____result.CurLvl = reader.ReadInt32();
                                break;
                            case 13:
                                ____result.UsedLvl = reader.ReadInt32();
                                break;
                            case 14:
                                ____result.autoLevelEnabled = reader.ReadBoolean();
                                break;
                            case 15:
                                ____result.autoLevelType = reader.ReadInt32();
                                break;
                            case 16:
                                ____result.autoLevelCurrentAmount = reader.ReadInt32();
                                break;
                            case 17:
                                ____result.fishingExp = reader.ReadInt32();
                                break;
                            case 18:
                                ____result.fishingLevel = reader.ReadInt32();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// The root save record, written as one 132-item array with indices 0–131. It holds
            /// fixed arrays at indices 27 and 29–37, List counterparts for several of the same data
            /// sets at 48–59, and many flags, ints, floats and further lists. Each index is a wire
            /// position that existing save data depends on, so fields may be appended but not
            /// reordered or removed.
            /// </summary>
            internal sealed class SaveObjectFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SaveObject>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SaveObject value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    // A null SaveObject is written as a single nil, and Deserialize returns null
                    // for it.
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    // 132 must equal the number of values written below. The writes run from
                    // saveShowListTutorial at index 0 to saveAutoLevelDefault at index 131, and
                    // Deserialize's cases 0–131 follow the same order.
                    writer.WriteArrayHeader(132);
                    writer.Write(value.saveShowListTutorial);
                    writer.Write(value.saveRightClickTutorial);
                    writer.Write(value.savedFPS);
                    writer.Write(value.saveVsync);
                    writer.Write(value.saveFPSIndex);
                    writer.Write(value.saveSeedTutorialPart1);
                    writer.Write(value.saveSeedTutorialPart2);
                    writer.Write(value.saveWindowed);
                    writer.Write(value.saveFullscreen);
                    writer.Write(value.saveTopMost);
                    // Vector2Int and StripType are fetched per call through
                    // GetFormatterWithVerify. StripType resolves to key 31 here, while Vector2Int
                    // comes from another resolver in the chain.
                    formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector2Int>().Serialize(ref writer, value.saveWindowPos, options);
                    formatterResolver.GetFormatterWithVerify<global::StripType>().Serialize(ref writer, value.savePreviousStripType, options);
                    formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector2Int>().Serialize(ref writer, value.saveWindowSize, options);
                    writer.Write(value.saveInteractedWithFellaCreator);
                    writer.Write(value.saveStartedFellaCreatorProduction);
                    writer.Write(value.saveSeedIndex);
                    writer.Write(value.saveMuteMasterOnUnfocus);
                    writer.Write(value.saveMuteMusicOnUnfocus);
                    writer.Write(value.saveMuteSFXOnUnfocus);
                    writer.Write(value.saveMuteWeatherOnUnfocus);
                    writer.Write(value.saveAlreadyInteractedWithEgg);
                    writer.Write(value.earlyPopupHasBeenSeen);
                    writer.Write(value.saveFarmNameTouched);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.playerSetFarmName, options);
                    // savePlayTime is the only double in this record. The double overload writes a
                    // 64-bit float, and case 24 reads it back with ReadDouble.
                    writer.Write(value.savePlayTime);
                    formatterResolver.GetFormatterWithVerify<global::StripType>().Serialize(ref writer, value.saveWindowStripType, options);
                    writer.Write(value.saveCurrentProgressLvl);
                    // The bool[] at index 27 and the int[] values at 29 and 30 have no entries in
                    // this lookup and come from other resolvers. The typed arrays at 31–37 come
                    // from keys 0–6 here.
                    formatterResolver.GetFormatterWithVerify<bool[]>().Serialize(ref writer, value.saveTutorialsComplete, options);
                    writer.Write(value.saveGoldAmount);
                    formatterResolver.GetFormatterWithVerify<int[]>().Serialize(ref writer, value.saveFilledTiles, options);
                    formatterResolver.GetFormatterWithVerify<int[]>().Serialize(ref writer, value.saveCropTiles, options);
                    // Index 31. A SavePlantInfo[] is written as an array of eleven-item arrays,
                    // one per plant, and a null slot inside it is written as nil.
                    formatterResolver.GetFormatterWithVerify<global::SaveManager.SavePlantInfo[]>().Serialize(ref writer, value.savePlantDatas, options);
                    formatterResolver.GetFormatterWithVerify<global::SaveManager.SaveTileInfo[]>().Serialize(ref writer, value.saveTileDatas, options);
                    formatterResolver.GetFormatterWithVerify<global::SaveManager.SaveBuildingInfo[]>().Serialize(ref writer, value.saveBuildingInfoDatas, options);
                    formatterResolver.GetFormatterWithVerify<global::SaveManager.SaveLittleGuyInfo[]>().Serialize(ref writer, value.saveLittleGuys, options);
                    formatterResolver.GetFormatterWithVerify<global::SaveManager.SaveInventoryInfo[]>().Serialize(ref writer, value.saveInventoryInfo, options);
                    formatterResolver.GetFormatterWithVerify<global::SaveManager.SaveCarryItems[]>().Serialize(ref writer, value.saveCarryItems, options);
                    formatterResolver.GetFormatterWithVerify<global::SaveManager.SaveShopInteractedWith[]>().Serialize(ref writer, value.saveShopInteracteds, options);
                    // Four 32-bit volume floats at indices 38–41 are written with the float
                    // overload and read with ReadSingle.
                    writer.Write(value.saveMasterVol);
                    writer.Write(value.saveMusicVol);
                    writer.Write(value.saveSFXVol);
                    writer.Write(value.saveWeatherVol);
                    writer.Write(value.savePurchasedTileAmount);
                    formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector2>().Serialize(ref writer, value.saveAnchorPos, options);
                    writer.Write(value.saveWidth);
                    writer.Write(value.saveHeight);
                    writer.Write(value.saveSellAmount);
                    writer.Write(value.saveBuyAmount);
                    // The lists at 48–59 mirror several arrays at 27–37; for example,
                    // savePlantDatas is at 31 and savePlantDatasList at 51. Both are written on
                    // every save, so whichever one is left null is stored as nil and loads back as
                    // null.
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<bool>>().Serialize(ref writer, value.saveTutorialsCompleteList, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Serialize(ref writer, value.saveFilledTilesList, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Serialize(ref writer, value.saveCropTilesList, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SavePlantInfo>>().Serialize(ref writer, value.savePlantDatasList, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveTileInfo>>().Serialize(ref writer, value.saveTileDatasList, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveBuildingInfo>>().Serialize(ref writer, value.saveBuildingInfoDatasList, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveLittleGuyInfo>>().Serialize(ref writer, value.saveLittleGuysList, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveAnimalInfo>>().Serialize(ref writer, value.saveAnimalInfos, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Serialize(ref writer, value.saveDeliveryTimes, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveInventoryInfo>>().Serialize(ref writer, value.saveInventoryInfoList, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveCarryItems>>().Serialize(ref writer, value.saveCarryItemsList, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveShopInteractedWith>>().Serialize(ref writer, value.saveShopInteractedsList, options);
                    // Sixteen ints run from savekey_inventory at index 60 to savekey_adjustMode at
                    // index 75, and cases 60–75 read them in the same order.
                    writer.Write(value.savekey_inventory);
                    writer.Write(value.savekey_littleGuy);
                    writer.Write(value.savekey_shop);
                    writer.Write(value.savekey_plantingMethod);
                    writer.Write(value.savekey_buildingMode);
                    writer.Write(value.savekey_destructionMode);
                    writer.Write(value.savekey_sortVisibilityToggle);
                    writer.Write(value.savekey_progressGoal);
                    writer.Write(value.savekey_hideHud);
                    writer.Write(value.savekey_highlightGuys);
                    writer.Write(value.savekey_seedNext);
                    writer.Write(value.savekey_seedPrevious);
                    writer.Write(value.savekey_quickSort0);
                    writer.Write(value.savekey_quickSort1);
                    writer.Write(value.savekey_quickSort2);
                    writer.Write(value.savekey_adjustMode);
                    writer.Write(value.saveAreaPlantMode);
                    // saveMarkedTiles at index 77 sits between the bool at 76 and the float at 78.
                    // Inserting a field anywhere in this run would shift every later index and
                    // misalign all previously written data.
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Serialize(ref writer, value.saveMarkedTiles, options);
                    writer.Write(value.saveUIScale);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Serialize(ref writer, value.saveRegrowthDataTiles, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Serialize(ref writer, value.saveProducerCountTiles, options);
                    writer.Write(value.saveAP_buySeedsAltered);
                    writer.Write(value.saveAP_BuySeeds);
                    writer.Write(value.saveCurrentMonitor);
                    writer.Write(value.inventoryTabSelected);
                    writer.Write(value.savePanCameraByEdge);
                    writer.Write(value.saveShopTabSelected);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Serialize(ref writer, value.saveAvailableItemsInShop, options);
                    // Index 88 serializes each AchieveStat through key 37, so every stat adds one
                    // depth level below SaveObject while it is being read.
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.AchieveStat>>().Serialize(ref writer, value.saveAchievementStats, options);
                    writer.Write(value.hasSavedBounds);
                    // The BoundsInt at index 90 comes from outside this lookup. hasSavedBounds at
                    // 89 is written independently, so both are stored whatever their values.
                    formatterResolver.GetFormatterWithVerify<global::UnityEngine.BoundsInt>().Serialize(ref writer, value.saveCurrentBounds, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveFertilizerInfo>>().Serialize(ref writer, value.saveFertilizerInfo, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Serialize(ref writer, value.saveCosmeticsUnlockedList, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveAchievementsInfo>>().Serialize(ref writer, value.saveAchievementInfosList, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Serialize(ref writer, value.saveAllUnlockedItemsList, options);
                    writer.Write(value.saveTutorial_buildMoveDone);
                    writer.Write(value.saveTutorial_buildDestructionDone);
                    writer.Write(value.saveTutorial_axeExpandDone);
                    writer.Write(value.saveTutorial_sickleHarvestDone);
                    writer.Write(value.saveTutorial_markForHarvestDone);
                    // The delivery list at index 100 uses SaveDeliveryInfoFormatter for each
                    // element.
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveDeliveryInfo>>().Serialize(ref writer, value.saveDeliveryInfos, options);
                    // savePondObjects at index 101 starts the deepest chain in this file, which
                    // runs down through SavePondObjects, InternalPondObject and PondObDetails.
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SavePondObjects>>().Serialize(ref writer, value.savePondObjects, options);
                    writer.Write(value.savekey_animal);
                    writer.Write(value.savekey_axetool);
                    writer.Write(value.savekey_sickletool);
                    writer.Write(value.savekey_journal);
                    writer.Write(value.saveMenuPopupSize);
                    // The encoding of timeSavedForOffline at index 107 is decided by whichever
                    // DateTime formatter options.Resolver supplies; this class has none of its
                    // own.
                    formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.timeSavedForOffline, options);
                    writer.Write(value.timeWasSaved);
                    writer.Write(value.saveBellNotification);
                    writer.Write(value.saveTutorial_AutoSeederDone);
                    writer.Write(value.saveShimmer_Inventory);
                    writer.Write(value.saveShimmer_Progress);
                    writer.Write(value.saveWindSetting);
                    writer.Write(value.saveParticleSetting);
                    writer.Write(value.saveWaterQualitySetting);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Serialize(ref writer, value.saveUnlockedPies, options);
                    writer.Write(value.saveAutoLevel_Speed);
                    writer.Write(value.saveAutoLevel_Carry);
                    writer.Write(value.saveUpgradeLevelupAmount);
                    writer.Write(value.saveRenderResolution);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Serialize(ref writer, value.saveDragListIDOrder, options);
                    writer.Write(value.convertedProgressGoalToNewSaveType);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Serialize(ref writer, value.saveProgressIdsCompleted, options);
                    // Index 124. Each found creature is written as a one-item array through key
                    // 54.
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SavedFoundCreatures>>().Serialize(ref writer, value.savedFoundCreatures, options);
                    // The two CaughtFish lists at indices 125 and 126 both use key 8 with
                    // CaughtFishFormatter. A fish object held in both lists is written twice and
                    // read back as two separate objects.
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::FishingMinigame.CaughtFish>>().Serialize(ref writer, value.savedCaughtFishFullList, options);
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::FishingMinigame.CaughtFish>>().Serialize(ref writer, value.savedCaughtFishInventory, options);
                    // saveFishingUpgrades at index 127 is a single nested object through key 36
                    // and is written as nil when it is null.
                    formatterResolver.GetFormatterWithVerify<global::FishingMinigame.FishingUpgrades>().Serialize(ref writer, value.saveFishingUpgrades, options);
                    writer.Write(value.saveFishingMinigamePart1Tut);
                    writer.Write(value.saveFishingMinigamePart2Tut);
                    writer.Write(value.saveWaterPlantTut);
                    // saveAutoLevelDefault is index 131, the last. New fields go after it, with
                    // the header above raised to match.
                    writer.Write(value.saveAutoLevelDefault);
                }

                /// <summary>
                /// Reads by position into a new SaveObject. An array of 128 items fills indices
                /// 0–127, through saveFishingUpgrades, and leaves saveFishingMinigamePart1Tut,
                /// saveFishingMinigamePart2Tut, saveWaterPlantTut and saveAutoLevelDefault at their
                /// new SaveObject() values. An array of 135 fills all 132 fields and skips three
                /// items.
                /// </summary>
                public global::SaveManager.SaveObject Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    // One depth level for the root. Every nested element and object below adds
                    // more, so the options' depth limit must leave room for the pond chain under
                    // index 101.
                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SaveObject();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.saveShowListTutorial = reader.ReadBoolean();
                                break;
                            case 1:
                                ____result.saveRightClickTutorial = reader.ReadBoolean();
                                break;
                            case 2:
                                ____result.savedFPS = reader.ReadBoolean();
                                break;
                            case 3:
                                ____result.saveVsync = reader.ReadBoolean();
                                break;
                            case 4:
                                ____result.saveFPSIndex = reader.ReadInt32();
                                break;
                            case 5:
                                ____result.saveSeedTutorialPart1 = reader.ReadBoolean();
                                break;
                            case 6:
                                ____result.saveSeedTutorialPart2 = reader.ReadBoolean();
                                break;
                            case 7:
                                ____result.saveWindowed = reader.ReadBoolean();
                                break;
                            case 8:
                                ____result.saveFullscreen = reader.ReadBoolean();
                                break;
                            case 9:
                                ____result.saveTopMost = reader.ReadBoolean();
                                break;
                            case 10:
                                ____result.saveWindowPos = formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector2Int>().Deserialize(ref reader, options);
                                break;
                            case 11:
                                ____result.savePreviousStripType = formatterResolver.GetFormatterWithVerify<global::StripType>().Deserialize(ref reader, options);
                                break;
                            case 12:
                                ____result.saveWindowSize = formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector2Int>().Deserialize(ref reader, options);
                                break;
                            case 13:
                                ____result.saveInteractedWithFellaCreator = reader.ReadBoolean();
                                break;
                            case 14:
                                ____result.saveStartedFellaCreatorProduction = reader.ReadBoolean();
                                break;
                            case 15:
                                ____result.saveSeedIndex = reader.ReadInt32();
                                break;
                            case 16:
                                ____result.saveMuteMasterOnUnfocus = reader.ReadBoolean();
                                break;
                            case 17:
                                ____result.saveMuteMusicOnUnfocus = reader.ReadBoolean();
                                break;
                            case 18:
                                ____result.saveMuteSFXOnUnfocus = reader.ReadBoolean();
                                break;
                            case 19:
                                ____result.saveMuteWeatherOnUnfocus = reader.ReadBoolean();
                                break;
                            case 20:
                                ____result.saveAlreadyInteractedWithEgg = reader.ReadBoolean();
                                break;
                            case 21:
                                ____result.earlyPopupHasBeenSeen = reader.ReadBoolean();
                                break;
                            case 22:
                                ____result.saveFarmNameTouched = reader.ReadBoolean();
                                break;
                            case 23:
                                ____result.playerSetFarmName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 24:
                                // Case 24 pairs with the double write at index 24 of Serialize.
                                // This is the only ReadDouble in the record.
                                ____result.savePlayTime = reader.ReadDouble();
                                break;
                            case 25:
                                ____result.saveWindowStripType = formatterResolver.GetFormatterWithVerify<global::StripType>().Deserialize(ref reader, options);
                                break;
                            case 26:
                                ____result.saveCurrentProgressLvl = reader.ReadInt32();
                                break;
                            case 27:
                                // Arrays and lists are replaced outright by whatever the formatter
                                // returns. Any collection the SaveObject constructor set for index
                                // 27 is discarded when that item is present, and becomes null when
                                // the item is nil.
                                ____result.saveTutorialsComplete = formatterResolver.GetFormatterWithVerify<bool[]>().Deserialize(ref reader, options);
                                break;
                            case 28:
                                ____result.saveGoldAmount = reader.ReadInt32();
                                break;
                            case 29:
                                ____result.saveFilledTiles = formatterResolver.GetFormatterWithVerify<int[]>().Deserialize(ref reader, options);
                                break;
                            case 30:
                                ____result.saveCropTiles = formatterResolver.GetFormatterWithVerify<int[]>().Deserialize(ref reader, options);
                                break;
                            case 31:
                                // Cases 31–37 read the typed arrays through keys 0–6. Each array
                                // element is read by its own positional object formatter.
                                ____result.savePlantDatas = formatterResolver.GetFormatterWithVerify<global::SaveManager.SavePlantInfo[]>().Deserialize(ref reader, options);
                                break;
                            case 32:
                                ____result.saveTileDatas = formatterResolver.GetFormatterWithVerify<global::SaveManager.SaveTileInfo[]>().Deserialize(ref reader, options);
                                break;
                            case 33:
                                ____result.saveBuildingInfoDatas = formatterResolver.GetFormatterWithVerify<global::SaveManager.SaveBuildingInfo[]>().Deserialize(ref reader, options);
                                break;
                            case 34:
                                ____result.saveLittleGuys = formatterResolver.GetFormatterWithVerify<global::SaveManager.SaveLittleGuyInfo[]>().Deserialize(ref reader, options);
                                break;
                            case 35:
                                ____result.saveInventoryInfo = formatterResolver.GetFormatterWithVerify<global::SaveManager.SaveInventoryInfo[]>().Deserialize(ref reader, options);
                                break;
                            case 36:
                                ____result.saveCarryItems = formatterResolver.GetFormatterWithVerify<global::SaveManager.SaveCarryItems[]>().Deserialize(ref reader, options);
                                break;
                            case 37:
                                ____result.saveShopInteracteds = formatterResolver.GetFormatterWithVerify<global::SaveManager.SaveShopInteractedWith[]>().Deserialize(ref reader, options);
                                break;
                            case 38:
                                ____result.saveMasterVol = reader.ReadSingle();
                                break;
                            case 39:
                                ____result.saveMusicVol = reader.ReadSingle();
                                break;
                            case 40:
                                ____result.saveSFXVol = reader.ReadSingle();
                                break;
                            case 41:
                                ____result.saveWeatherVol = reader.ReadSingle();
                                break;
                            case 42:
                                ____result.savePurchasedTileAmount = reader.ReadInt32();
                                break;
                            case 43:
                                ____result.saveAnchorPos = formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector2>().Deserialize(ref reader, options);
                                break;
                            case 44:
                                ____result.saveWidth = reader.ReadSingle();
                                break;
                            case 45:
                                ____result.saveHeight = reader.ReadSingle();
                                break;
                            case 46:
                                ____result.saveSellAmount = reader.ReadInt32();
                                break;
                            case 47:
                                ____result.saveBuyAmount = reader.ReadInt32();
                                break;
                            case 48:
                                // Cases 48–59 read the List counterparts. They are independent of
                                // the arrays at 27–37, so after loading the two copies can differ
                                // if the saved data differed.
                                ____result.saveTutorialsCompleteList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<bool>>().Deserialize(ref reader, options);
                                break;
                            case 49:
                                ____result.saveFilledTilesList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Deserialize(ref reader, options);
                                break;
                            case 50:
                                ____result.saveCropTilesList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Deserialize(ref reader, options);
                                break;
                            case 51:
                                ____result.savePlantDatasList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SavePlantInfo>>().Deserialize(ref reader, options);
                                break;
                            case 52:
                                ____result.saveTileDatasList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveTileInfo>>().Deserialize(ref reader, options);
                                break;
                            case 53:
                                ____result.saveBuildingInfoDatasList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveBuildingInfo>>().Deserialize(ref reader, options);
                                break;
                            case 54:
                                ____result.saveLittleGuysList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveLittleGuyInfo>>().Deserialize(ref reader, options);
                                break;
                            case 55:
                                ____result.saveAnimalInfos = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveAnimalInfo>>().Deserialize(ref reader, options);
                                break;
                            case 56:
                                ____result.saveDeliveryTimes = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<float>>().Deserialize(ref reader, options);
                                break;
                            case 57:
                                ____result.saveInventoryInfoList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveInventoryInfo>>().Deserialize(ref reader, options);
                                break;
                            case 58:
                                ____result.saveCarryItemsList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveCarryItems>>().Deserialize(ref reader, options);
                                break;
                            case 59:
                                ____result.saveShopInteractedsList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveShopInteractedWith>>().Deserialize(ref reader, options);
                                break;
                            case 60:
                                ____result.savekey_inventory = reader.ReadInt32();
                                break;
                            case 61:
                                ____result.savekey_littleGuy = reader.ReadInt32();
                                break;
                            case 62:
                                ____result.savekey_shop = reader.ReadInt32();
                                break;
                            case 63:
                                ____result.savekey_plantingMethod = reader.ReadInt32();
                                break;
                            case 64:
                                ____result.savekey_buildingMode = reader.ReadInt32();
                                break;
                            case 65:
                                ____result.savekey_destructionMode = reader.ReadInt32();
                                break;
                            case 66:
                                ____result.savekey_sortVisibilityToggle = reader.ReadInt32();
                                break;
                            case 67:
                                ____result.savekey_progressGoal = reader.ReadInt32();
                                break;
                            case 68:
                                ____result.savekey_hideHud = reader.ReadInt32();
                                break;
                            case 69:
                                ____result.savekey_highlightGuys = reader.ReadInt32();
                                break;
                            case 70:
                                ____result.savekey_seedNext = reader.ReadInt32();
                                break;
                            case 71:
                                ____result.savekey_seedPrevious = reader.ReadInt32();
                                break;
                            case 72:
                                ____result.savekey_quickSort0 = reader.ReadInt32();
                                break;
                            case 73:
                                ____result.savekey_quickSort1 = reader.ReadInt32();
                                break;
                            case 74:
                                ____result.savekey_quickSort2 = reader.ReadInt32();
                                break;
                            case 75:
                                ____result.savekey_adjustMode = reader.ReadInt32();
                                break;
                            case 76:
                                // Case 76 is a bool between the int run ending at 75 and the list
                                // at 77; its read must stay ReadBoolean to match the bool write.
                                ____result.saveAreaPlantMode = reader.ReadBoolean();
                                break;
                            case 77:
                                ____result.saveMarkedTiles = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Deserialize(ref reader, options);
                                break;
                            case 78:
                                ____result.saveUIScale = reader.ReadSingle();
                                break;
                            case 79:
                                ____result.saveRegrowthDataTiles = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Deserialize(ref reader, options);
                                break;
                            case 80:
                                ____result.saveProducerCountTiles = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Deserialize(ref reader, options);
                                break;
                            case 81:
                                ____result.saveAP_buySeedsAltered = reader.ReadBoolean();
                                break;
                            case 82:
                                ____result.saveAP_BuySeeds = reader.ReadBoolean();
                                break;
                            case 83:
                                ____result.saveCurrentMonitor = reader.ReadInt32();
                                break;
                            case 84:
                                ____result.inventoryTabSelected = reader.ReadInt32();
                                break;
                            case 85:
                                ____result.savePanCameraByEdge = reader.ReadBoolean();
                                break;
                            case 86:
                                ____result.saveShopTabSelected = reader.ReadInt32();
                                break;
                            case 87:
                                ____result.saveAvailableItemsInShop = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Deserialize(ref reader, options);
                                break;
                            case 88:
                                ____result.saveAchievementStats = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.AchieveStat>>().Deserialize(ref reader, options);
                                break;
                            case 89:
                                ____result.hasSavedBounds = reader.ReadBoolean();
                                break;
                            case 90:
                                // Case 90 reads BoundsInt through the resolver chain and is set
                                // whether or not hasSavedBounds at 89 was true.
                                ____result.saveCurrentBounds = formatterResolver.GetFormatterWithVerify<global::UnityEngine.BoundsInt>().Deserialize(ref reader, options);
                                break;
                            case 91:
                                ____result.saveFertilizerInfo = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveFertilizerInfo>>().Deserialize(ref reader, options);
                                break;
                            case 92:
                                ____result.saveCosmeticsUnlockedList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Deserialize(ref reader, options);
                                break;
                            case 93:
                                ____result.saveAchievementInfosList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveAchievementsInfo>>().Deserialize(ref reader, options);
                                break;
                            case 94:
                                ____result.saveAllUnlockedItemsList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Deserialize(ref reader, options);
                                break;
                            case 95:
                                ____result.saveTutorial_buildMoveDone = reader.ReadBoolean();
                                break;
                            case 96:
                                ____result.saveTutorial_buildDestructionDone = reader.ReadBoolean();
                                break;
                            case 97:
                                ____result.saveTutorial_axeExpandDone = reader.ReadBoolean();
                                break;
                            case 98:
                                ____result.saveTutorial_sickleHarvestDone = reader.ReadBoolean();
                                break;
                            case 99:
                                ____result.saveTutorial_markForHarvestDone = reader.ReadBoolean();
                                break;
                            case 100:
                                ____result.saveDeliveryInfos = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SaveDeliveryInfo>>().Deserialize(ref reader, options);
                                break;
                            case 101:
                                // Case 101 reads the whole pond list in one value. The nested pond
                                // objects are fully consumed before the loop moves on to 102.
                                ____result.savePondObjects = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SavePondObjects>>().Deserialize(ref reader, options);
                                break;
                            case 102:
                                ____result.savekey_animal = reader.ReadInt32();
                                break;
                            case 103:
                                ____result.savekey_axetool = reader.ReadInt32();
                                break;
                            case 104:
                                ____result.savekey_sickletool = reader.ReadInt32();
                                break;
                            case 105:
                                ____result.savekey_journal = reader.ReadInt32();
                                break;
                            case 106:
                                ____result.saveMenuPopupSize = reader.ReadSingle();
                                break;
                            case 107:
                                // Case 107 hands the DateTime to the chain's formatter, so the
                                // stored form must match whatever that formatter reads.
                                ____result.timeSavedForOffline = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                                break;
                            case 108:
                                ____result.timeWasSaved = reader.ReadBoolean();
                                break;
                            case 109:
                                ____result.saveBellNotification = reader.ReadBoolean();
                                break;
                            case 110:
                                ____result.saveTutorial_AutoSeederDone = reader.ReadBoolean();
                                break;
                            case 111:
                                ____result.saveShimmer_Inventory = reader.ReadBoolean();
                                break;
                            case 112:
                                ____result.saveShimmer_Progress = reader.ReadBoolean();
                                break;
                            case 113:
                                ____result.saveWindSetting = reader.ReadBoolean();
                                break;
                            case 114:
                                ____result.saveParticleSetting = reader.ReadBoolean();
                                break;
                            case 115:
                                ____result.saveWaterQualitySetting = reader.ReadInt32();
                                break;
                            case 116:
                                ____result.saveUnlockedPies = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Deserialize(ref reader, options);
                                break;
                            case 117:
                                ____result.saveAutoLevel_Speed = reader.ReadInt32();
                                break;
                            case 118:
                                ____result.saveAutoLevel_Carry = reader.ReadInt32();
                                break;
                            case 119:
                                ____result.saveUpgradeLevelupAmount = reader.ReadInt32();
                                break;
                            case 120:
                                ____result.saveRenderResolution = reader.ReadSingle();
                                break;
                            case 121:
                                ____result.saveDragListIDOrder = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<int>>().Deserialize(ref reader, options);
                                break;
                            case 122:
                                ____result.convertedProgressGoalToNewSaveType = reader.ReadBoolean();
                                break;
                            case 123:
                                ____result.saveProgressIdsCompleted = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Deserialize(ref reader, options);
                                break;
                            case 124:
                                ____result.savedFoundCreatures = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.SavedFoundCreatures>>().Deserialize(ref reader, options);
                                break;
                            case 125:
                                ____result.savedCaughtFishFullList = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::FishingMinigame.CaughtFish>>().Deserialize(ref reader, options);
                                break;
                            case 126:
                                ____result.savedCaughtFishInventory = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::FishingMinigame.CaughtFish>>().Deserialize(ref reader, options);
                                break;
                            case 127:
                                // Case 127 reads the nine-item upgrades array through key 36, or
                                // null when a nil is stored.
                                ____result.saveFishingUpgrades = formatterResolver.GetFormatterWithVerify<global::FishingMinigame.FishingUpgrades>().Deserialize(ref reader, options);
                                break;
                            case 128:
                                ____result.saveFishingMinigamePart1Tut = reader.ReadBoolean();
                                break;
                            case 129:
                                ____result.saveFishingMinigamePart2Tut = reader.ReadBoolean();
                                break;
                            case 130:
                                ____result.saveWaterPlantTut = reader.ReadBoolean();
                                break;
                            case 131:
                                ____result.saveAutoLevelDefault = reader.ReadBoolean();
                                break;
                            default:
                                // Items at index 132 and beyond are skipped, so data with more
                                // fields than this layout still loads, and only the known 132
                                // fields are kept.
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Eleven items: p_Name at 0 and w_Name at 5 are strings, plntd at 1 is a bool, indices
            /// 2–4 and 6–8 are 32-bit floats, and regrowths at 9 and produces at 10 are ints. The
            /// two groups of three floats have the same shape, so swapping one pair would go
            /// unnoticed at runtime; each float must keep its index on both sides.
            /// </summary>
            internal sealed class SavePlantInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SavePlantInfo>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SavePlantInfo value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    // Example: a plant with both names null and all numbers zero still writes
                    // eleven items: nil, false, six zero floats, another nil and two zero ints in
                    // their positions.
                    writer.WriteArrayHeader(11);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.p_Name, options);
                    writer.Write(value.plntd);
                    writer.Write(value.p_G);
                    writer.Write(value.p_T);
                    writer.Write(value.p_S);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.w_Name, options);
                    writer.Write(value.w_G);
                    writer.Write(value.w_T);
                    writer.Write(value.w_S);
                    writer.Write(value.regrowths);
                    writer.Write(value.produces);
                }

                /// <summary>
                /// Reads into a new SavePlantInfo. A five-item array fills p_Name through p_S and
                /// leaves every w_ field and both counts at their constructor values.
                /// </summary>
                public global::SaveManager.SavePlantInfo Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SavePlantInfo();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.p_Name = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.plntd = reader.ReadBoolean();
                                break;
                            case 2:
                                ____result.p_G = reader.ReadSingle();
                                break;
                            case 3:
                                ____result.p_T = reader.ReadSingle();
                                break;
                            case 4:
                                ____result.p_S = reader.ReadSingle();
                                break;
                            case 5:
                                ____result.w_Name = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 6:
                                ____result.w_G = reader.ReadSingle();
                                break;
                            case 7:
                                ____result.w_T = reader.ReadSingle();
                                break;
                            case 8:
                                ____result.w_S = reader.ReadSingle();
                                break;
                            case 9:
                                ____result.regrowths = reader.ReadInt32();
                                break;
                            case 10:
                                ____result.produces = reader.ReadInt32();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// A one-item array that wraps pondObjects. Even with a single field it is stored as an
            /// array around the list, not as the bare list, so that extra header is part of the
            /// stored data.
            /// </summary>
            internal sealed class SavePondObjectsFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SavePondObjects>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SavePondObjects value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    writer.WriteArrayHeader(1);
                    // The list goes through key 10, and each InternalPondObject in turn holds its
                    // own detail list.
                    formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.InternalPondObject>>().Serialize(ref writer, value.pondObjects, options);
                }

                /// <summary>
                /// An empty array, with header 0, yields a SavePondObjects whose pondObjects keeps
                /// its constructor value.
                /// </summary>
                public global::SaveManager.SavePondObjects Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SavePondObjects();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.pondObjects = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::SaveManager.InternalPondObject>>().Deserialize(ref reader, options);
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Two items: item 0 is id as a string, and item 1 is item as a bool. It is used as
            /// SaveShopInteractedWith[] (key 5) at SaveObject index 37 and as
            /// List&lt;SaveShopInteractedWith&gt; (key 23) at index 59.
            /// </summary>
            internal sealed class SaveShopInteractedWithFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SaveShopInteractedWith>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SaveShopInteractedWith value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    writer.WriteArrayHeader(2);
                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.id, options);
                    writer.Write(value.item);
                }

                /// <summary>
                /// Reads into a new SaveShopInteractedWith. An item that is not a bool at position
                /// 1 makes ReadBoolean throw.
                /// </summary>
                public global::SaveManager.SaveShopInteractedWith Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SaveShopInteractedWith();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.id = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.item = reader.ReadBoolean();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// Seven items: item 0 is tilePos as a Vector2Int, items 1–3 are the ints fa_I, fl_I
            /// and bu_I, item 4 is wa_E as a 32-bit float, item 5 is wa_A as an int, and item 6 is
            /// locked as a bool. It is used as SaveTileInfo[] (key 6) at SaveObject index 32 and as
            /// List&lt;SaveTileInfo&gt; (key 24) at index 52.
            /// </summary>
            internal sealed class SaveTileInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SaveTileInfo>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SaveTileInfo value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    IFormatterResolver formatterResolver = options.Resolver;
                    writer.WriteArrayHeader(7);
                    formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector2Int>().Serialize(ref writer, value.tilePos, options);
                    writer.Write(value.fa_I);
                    writer.Write(value.fl_I);
                    writer.Write(value.bu_I);
                    // wa_E is the only float among the tile's numbers. Its float write at index 4
                    // must stay paired with ReadSingle in case 4.
                    writer.Write(value.wa_E);
                    writer.Write(value.wa_A);
                    writer.Write(value.locked);
                }

                /// <summary>
                /// Reads into a new SaveTileInfo. A six-item array leaves locked at its constructor
                /// value.
                /// </summary>
                public global::SaveManager.SaveTileInfo Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    IFormatterResolver formatterResolver = options.Resolver;
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SaveTileInfo();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.tilePos = formatterResolver.GetFormatterWithVerify<global::UnityEngine.Vector2Int>().Deserialize(ref reader, options);
                                break;
                            case 1:
                                ____result.fa_I = reader.ReadInt32();
                                break;
                            case 2:
                                ____result.fl_I = reader.ReadInt32();
                                break;
                            case 3:
                                ____result.bu_I = reader.ReadInt32();
                                break;
                            case 4:
                                ____result.wa_E = reader.ReadSingle();
                                break;
                            case 5:
                                ____result.wa_A = reader.ReadInt32();
                                break;
                            case 6:
                                ____result.locked = reader.ReadBoolean();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }

            /// <summary>
            /// A single int id wrapped in a one-item array, with no resolver needed. For example,
            /// id 7 is stored as the array [7], not as a bare 7.
            /// </summary>
            internal sealed class SavedFoundCreaturesFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SaveManager.SavedFoundCreatures>
            {

                public void Serialize(ref MessagePackWriter writer, global::SaveManager.SavedFoundCreatures value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (value == null) { writer.WriteNil(); return; }

                    writer.WriteArrayHeader(1);
                    writer.Write(value.id);
                }

                /// <summary>
                /// The array wrapper lets a later field be appended at index 1 while older one-item
                /// data still loads.
                /// </summary>
                public global::SaveManager.SavedFoundCreatures Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    if (reader.TryReadNil())
                    {
                        return null;
                    }

                    options.Security.DepthStep(ref reader);
                    var length = reader.ReadArrayHeader();
                    var ____result = new global::SaveManager.SavedFoundCreatures();

                    for (int i = 0; i < length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                ____result.id = reader.ReadInt32();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    reader.Depth--;
                    return ____result;
                }
            }
        }

        /// <summary>
        /// Writes the value as its int and reads it back with a cast that does not check the number
        /// against the declared members, so an int with no matching member loads as an unnamed
        /// AchievementStat value instead of failing. No nil branch is needed for this value type,
        /// and no depth step is taken because nothing is nested.
        /// </summary>
        internal sealed class AchievementStatFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::AchievementStat>
        {

            public void Serialize(ref MessagePackWriter writer, global::AchievementStat value, global::MessagePack.MessagePackSerializerOptions options)
            {
                // The int overload picks the smallest MessagePack integer encoding, so a member
                // numbered 3 takes one byte.
                writer.Write((int)value);
            }

            public global::AchievementStat Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
            {
                // ReadInt32 throws on a non-integer item and on an integer outside the Int32
                // range, which stops the enclosing object's read at this field.
                return (global::AchievementStat)reader.ReadInt32();
            }
        }

        /// <summary>
        /// Stores a FishRating as a plain int. Used at CaughtFish index 2, it must write exactly
        /// one value so the fish's four-item layout stays aligned.
        /// </summary>
        internal sealed class FishRatingFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::FishRating>
        {

            /// <summary>
            /// The (int) cast stores the member's number, not its name, so renaming a member keeps
            /// old data loadable but renumbering one changes what loads.
            /// </summary>
            public void Serialize(ref MessagePackWriter writer, global::FishRating value, global::MessagePack.MessagePackSerializerOptions options)
            {
                writer.Write((int)value);
            }

            public global::FishRating Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
            {
                return (global::FishRating)reader.ReadInt32();
            }
        }

        /// <summary>
        /// Stores a GuyType as a plain int, used at SaveLittleGuyInfo index 1. It reads and writes
        /// exactly one value.
        /// </summary>
        internal sealed class GuyTypeFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::GuyType>
        {

            public void Serialize(ref MessagePackWriter writer, global::GuyType value, global::MessagePack.MessagePackSerializerOptions options)
            {
                writer.Write((int)value);
            }

            /// <summary>
            /// The value comes back as whatever int was stored, cast straight to GuyType with no
            /// check against its members.
            /// </summary>
            public global::GuyType Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
            {
                return (global::GuyType)reader.ReadInt32();
            }
        }

        /// <summary>
        /// Stores a SpecialBuildingType as a plain int, used at SaveBuildingInfo index 5.
        /// </summary>
        internal sealed class SpecialBuildingTypeFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::SpecialBuildingType>
        {

            public void Serialize(ref MessagePackWriter writer, global::SpecialBuildingType value, global::MessagePack.MessagePackSerializerOptions options)
            {
                writer.Write((int)value);
            }

            /// <summary>
            /// Any stored int loads, including numbers with no declared SpecialBuildingType member.
            /// </summary>
            public global::SpecialBuildingType Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
            {
                return (global::SpecialBuildingType)reader.ReadInt32();
            }
        }

        /// <summary>
        /// Stores a StripType as a plain int. SaveObject uses it twice, at indices 11 and 25.
        /// </summary>
        internal sealed class StripTypeFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::StripType>
        {

            public void Serialize(ref MessagePackWriter writer, global::StripType value, global::MessagePack.MessagePackSerializerOptions options)
            {
                writer.Write((int)value);
            }

            /// <summary>
            /// Reads one integer item and casts it to StripType without checking it against the
            /// declared members.
            /// </summary>
            public global::StripType Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
            {
                return (global::StripType)reader.ReadInt32();
            }
        }

        /// <summary>
        /// Container mirroring the game's Manager type, so its formatters read as
        /// Manager.FertilizerTypeFormatter and Manager.PollenTypeFormatter.
        /// </summary>
        internal class Manager
        {
            /// <summary>
            /// Stores a FertilizerType as a plain int, used at SaveFertilizerInfo index 1 through
            /// key 32.
            /// </summary>
            internal sealed class FertilizerTypeFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Manager.FertilizerType>
            {

                public void Serialize(ref MessagePackWriter writer, global::Manager.FertilizerType value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    writer.Write((int)value);
                }

                /// <summary>
                /// Reads one integer and casts it to FertilizerType. Ints outside the declared
                /// members load without error.
                /// </summary>
                public global::Manager.FertilizerType Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    return (global::Manager.FertilizerType)reader.ReadInt32();
                }
            }

            /// <summary>
            /// Stores a PollenType as a plain int. It is shared by Pollen at index 0 and
            /// SaveHoneyFrameData at index 2, so changing this encoding changes both layouts at
            /// once.
            /// </summary>
            internal sealed class PollenTypeFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Manager.PollenType>
            {

                public void Serialize(ref MessagePackWriter writer, global::Manager.PollenType value, global::MessagePack.MessagePackSerializerOptions options)
                {
                    writer.Write((int)value);
                }

                /// <summary>
                /// Reads one integer and casts it to PollenType, accepting any value that fits in
                /// an Int32.
                /// </summary>
                public global::Manager.PollenType Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                {
                    return (global::Manager.PollenType)reader.ReadInt32();
                }
            }
        }
    }
}

#pragma warning restore 168
#pragma warning restore 414
#pragma warning restore 618
#pragma warning restore 612
