/*
 * A stand-in of the game's defs, filters, apparel policies, pawns and messages, not the game:
 * plain in-memory data that a host fills, with the filter widget drawn on the text screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
    }

    public class ThingDef : Def
    {
        public bool IsApparel;
        public ModContentPack modContentPack;
    }

    public class ThingCategoryDef : Def
    {
    }

    public class MessageTypeDef : Def
    {
    }

    public class ModContentPack
    {
        public ModContentPack(string name, bool isCoreMod)
        {
            Name = name;
            IsCoreMod = isCoreMod;
        }

        public string Name { get; }
        public bool IsCoreMod { get; }
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();

        public static IEnumerable<T> AllDefs => defs;

        public static void Add(T def)
        {
            defs.Add(def);
        }

        public static void Clear()
        {
            defs.Clear();
        }
    }

    public record struct FloatRange(float min, float max);

    public class ThingFilter
    {
        private readonly HashSet<ThingDef> allowedDefs = new HashSet<ThingDef>();

        public FloatRange AllowedHitPointsPercents { get; set; } = new FloatRange(0f, 1f);
        public QualityRange AllowedQualityLevels { get; set; } = QualityRange.All;

        public bool Allows(ThingDef def)
        {
            return allowedDefs.Contains(def);
        }

        public void SetAllow(ThingDef def, bool allow)
        {
            if (allow) allowedDefs.Add(def);
            else allowedDefs.Remove(def);
        }

        /// <summary>
        /// The stand-in has one category, Apparel, which holds every apparel def.
        /// </summary>
        public void SetAllow(ThingCategoryDef category, bool allow)
        {
            // This stub ignores the category and sets every apparel def in the database. The game
            // sets only the defs under that category.
            foreach (ThingDef def in DefDatabase<ThingDef>.AllDefs.Where(d => d.IsApparel))
                SetAllow(def, allow);
        }

        public void SetDisallowAll(IEnumerable<ThingDef> exceptedDefs, IEnumerable<Def> exceptedFilters)
        {
            // This stub ignores both exception lists and disallows everything. The game leaves the
            // excepted defs and special filters as they were.
            allowedDefs.Clear();
        }
    }

    public static class ThingFilterUI
    {
        public class UIState
        {
        }

        /// <summary>
        /// Draws a text field per range that is not hidden, taking a typed "min-max", then a
        /// checkbox per def that the parent allows and the hidden list leaves out, by label.
        /// </summary>
        public static void DoThingFilterConfigWindow(Rect rect, UIState state, ThingFilter filter, ThingFilter parentFilter, int openMask, IEnumerable<ThingDef> forceHiddenDefs, IEnumerable<Def> forceHiddenFilters, bool forceHideHitPointsConfig, bool forceHideQualityConfig, bool showMentalBreakChanceRange, List<ThingDef> suppressSmallVolumeTags, object map)
        {
            if (!forceHideHitPointsConfig)
            {
                FloatRange hp = filter.AllowedHitPointsPercents;
                string[] typed = TextScreen.Field("hit points %", $"{hp.min * 100f:0}-{hp.max * 100f:0}").Split('-');
                if (typed.Length == 2 && float.TryParse(typed[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float min) && float.TryParse(typed[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float max))
                    filter.AllowedHitPointsPercents = new FloatRange(min / 100f, max / 100f);
            }
            if (!forceHideQualityConfig)
            {
                QualityRange quality = filter.AllowedQualityLevels;
                string[] typed = TextScreen.Field("quality", quality.min + "-" + quality.max).Split('-');
                if (typed.Length == 2 && Enum.TryParse(typed[0], out QualityCategory min) && Enum.TryParse(typed[1], out QualityCategory max))
                    filter.AllowedQualityLevels = new QualityRange(min, max);
            }
            var shown = DefDatabase<ThingDef>.AllDefs
                .Where(def => parentFilter.Allows(def) && (forceHiddenDefs == null || !forceHiddenDefs.Contains(def)))
                .OrderBy(def => def.label);
            foreach (ThingDef def in shown)
            {
                bool allowed = filter.Allows(def);
                if (TextScreen.Draw((allowed ? "[x] " : "[ ] ") + def.label))
                    filter.SetAllow(def, !allowed);
            }
        }
    }

    public class Name
    {
        public Name(string name)
        {
            ToStringShort = name;
        }

        public string ToStringShort { get; }
    }

    public enum DevelopmentalStage
    {
        Newborn,
        Baby,
        Child,
        Adult
    }

    public static class DevelopmentalStageExtensions
    {
        public static bool Baby(this DevelopmentalStage stage)
        {
            return stage <= DevelopmentalStage.Baby;
        }
    }

    public class Pawn
    {
        public Name Name;
        public Faction Faction;
        public DevelopmentalStage DevelopmentalStage = DevelopmentalStage.Adult;
        public Pawn_OutfitTracker outfits = new Pawn_OutfitTracker();
        public Pawn_ApparelTracker apparel = new Pawn_ApparelTracker();

        /// <summary>
        /// Every pawn of the stand-in is humanlike, so each one of the player's is a colonist.
        /// </summary>
        public bool IsColonist => Faction == Faction.OfPlayer;
    }

    public struct Rot4
    {
        /// <summary>
        /// In this stub South is the default value. In the game the default Rot4 is North.
        /// </summary>
        public static Rot4 South => default;
    }

    public class Game
    {
        public OutfitDatabase outfitDatabase = new OutfitDatabase();
    }

    public static class Current
    {
        public static Game Game { get; set; }
    }

    public static class Messages
    {
        /// <summary>
        /// Every message so far, as "type: text".
        /// </summary>
        public static readonly List<string> Sent = new List<string>();

        /// <summary>
        /// The historical flag is ignored here. The text goes to the console and to Sent instead of
        /// the game's screen.
        /// </summary>
        public static void Message(string text, MessageTypeDef type, bool historical)
        {
            string line = type.defName + ": " + text;
            Sent.Add(line);
            Console.WriteLine(line);
        }
    }
}

namespace RimWorld
{
    public class PlaySettings
    {
        /// <summary>
        /// Draws none of the game's own toggles; the mod's Harmony postfix adds its button.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DoPlaySettingsGlobalControls(WidgetRow row, bool worldView)
        {
        }
    }

    public static class ThingCategoryDefOf
    {
        public static ThingCategoryDef Apparel = new ThingCategoryDef { defName = "Apparel", label = "apparel" };
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef PositiveEvent = new MessageTypeDef { defName = "PositiveEvent" };
        public static MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };
    }

    public enum QualityCategory
    {
        Awful,
        Poor,
        Normal,
        Good,
        Excellent,
        Masterwork,
        Legendary
    }

    public record struct QualityRange(QualityCategory min, QualityCategory max)
    {
        public static QualityRange All => new QualityRange(QualityCategory.Awful, QualityCategory.Legendary);
    }

    public class ApparelPolicy
    {
        public int id;
        public string label;
        public ThingFilter filter = new ThingFilter();

        public ApparelPolicy(int id, string label)
        {
            this.id = id;
            this.label = label;
        }
    }

    public class OutfitDatabase
    {
        private int nextId = 1;

        public List<ApparelPolicy> AllOutfits { get; } = new List<ApparelPolicy>();

        /// <summary>
        /// Adds a policy with a new id that allows all apparel.
        /// </summary>
        public ApparelPolicy MakeNewOutfit()
        {
            int id = nextId++;
            var outfit = new ApparelPolicy(id, "Apparel policy " + id);
            outfit.filter.SetAllow(ThingCategoryDefOf.Apparel, true);
            AllOutfits.Add(outfit);
            return outfit;
        }
    }

    public class Faction
    {
        public static Faction OfPlayer { get; } = new Faction();
    }

    public static class PawnsFinder
    {
        public static List<Pawn> AllMapsCaravansAndTravellingTransporters_Alive { get; } = new List<Pawn>();
    }

    public class Apparel
    {
        public ThingDef def;
    }

    public class Pawn_ApparelTracker
    {
        public List<Apparel> WornApparel { get; } = new List<Apparel>();
    }

    public class OutfitForcedHandler
    {
        public List<Apparel> ForcedApparel { get; } = new List<Apparel>();

        public void SetForced(Apparel apparel, bool forced)
        {
            ForcedApparel.Remove(apparel);
            if (forced) ForcedApparel.Add(apparel);
        }
    }

    public class Pawn_OutfitTracker
    {
        public ApparelPolicy CurrentApparelPolicy { get; set; }
        public OutfitForcedHandler forcedHandler = new OutfitForcedHandler();
    }

    public static class PortraitsCache
    {
        public static Texture Get(Pawn pawn, Vector2 size, Rot4 rotation, Vector3 cameraOffset, float cameraZoom, bool supersample, bool compensateForUIScale, bool renderHeadgear, bool renderClothes, object overrideApparelColors, object overrideHairColor, bool stylingStation, object healthStateOverride)
        {
            // No portrait is rendered. This stub returns a texture named after the pawn, which
            // GUI.DrawTexture turns into a text line.
            return new Texture { name = "portrait of " + pawn.Name.ToStringShort };
        }
    }
}
