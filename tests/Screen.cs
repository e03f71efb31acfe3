using System.Collections.Generic;
using System.Linq;
using DSOutfit.Example;
using RimWorld;
using Verse;
using Xunit;

// The stand-in of the game keeps static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DSOutfit.Tests
{
    /// <summary>
    /// Drives the stand-in's text screen on the map view, finding entries by their lines.
    /// </summary>
    internal static class Screen
    {
        public const string Icon = "[icon UI/Buttons/DSOutfit] DS方案: 打开服装管理界面";

        public static List<string> Frame()
        {
            return TextScreen.Frame(false);
        }

        /// <summary>
        /// The entry number of the last line equal to line, so the top window's, moved on by
        /// offset.
        /// </summary>
        public static int Entry(string line, int offset = 0)
        {
            int index = Frame().LastIndexOf(line);
            Assert.True(index >= 0, "no entry: " + line);
            return index + 1 + offset;
        }

        public static void Click(string line, int offset = 0)
        {
            TextScreen.Click(Entry(line, offset));
            Frame();
        }

        public static void Type(string line, string text)
        {
            TextScreen.Type(Entry(line), text);
            Frame();
        }

        /// <summary>
        /// A new colony, with the clothing-management window opened by the mod's icon.
        /// </summary>
        public static void OpenMainWindow()
        {
            Host.Start();
            Click(Icon);
        }

        /// <summary>
        /// Allows pants and narrows hit points to 20-90 % and quality to Good-Legendary.
        /// </summary>
        public static void EditFilter()
        {
            Click("[ ] pants");
            Type("hit points % \"0-100\"", "20-90");
            Type("quality \"Awful-Legendary\"", "Good-Legendary");
        }

        /// <summary>
        /// The filter widget's def checkboxes, in the order drawn.
        /// </summary>
        public static IEnumerable<string> Defs()
        {
            return Frame().Where(l => l.StartsWith("[ ] ") || l.StartsWith("[x] ")).ToList();
        }

        public static IEnumerable<string> Portraits()
        {
            return Frame().Where(l => l.StartsWith("texture portrait of ")).Select(l => l.Substring(20)).ToList();
        }

        public static Pawn Pawn(string name)
        {
            return PawnsFinder.AllMapsCaravansAndTravellingTransporters_Alive.Single(p => p.Name.ToStringShort == name);
        }

        public static string PolicyOf(string name)
        {
            return Pawn(name).outfits.CurrentApparelPolicy.label;
        }

        public static ApparelPolicy Policy(string label)
        {
            return Current.Game.outfitDatabase.AllOutfits.Single(p => p.label == label);
        }

        public static ThingDef Def(string label)
        {
            return DefDatabase<ThingDef>.AllDefs.Single(d => d.label == label);
        }

        public static bool IsOpen<T>()
        {
            return Find.WindowStack.Windows.OfType<T>().Any();
        }
    }
}
