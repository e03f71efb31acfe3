/*
 * Loads the mod into the stand-in of the game and lets a person drive it: each turn prints the
 * numbered text screen and reads one command (see README).
 */
using System;
using System.Linq;
using RimWorld;
using Verse;

namespace DSOutfit.Example
{
    public static class Program
    {
        public static void Main()
        {
            Host.Start();
            bool worldView = false;
            while (true)
            {
                // Frame returns the shared TextScreen.Lines list, so each printed number N is the
                // entry that "click N" or "type N" aims at.
                var lines = TextScreen.Frame(worldView);
                for (int i = 0; i < lines.Count; i++)
                    Console.WriteLine($"{i + 1,3}. {lines[i]}");
                Console.Write("> ");
                // ReadLine gives null at the end of input, which ends the loop just as "quit"
                // does.
                string command = Console.ReadLine()?.Trim();
                if (command == null || command == "quit") return;
                Console.WriteLine();
                // The command is split into at most three parts so that typed text keeps its
                // spaces: "type 4 a b" gives "type", "4" and "a b".
                string[] words = command.Split(' ', 3);
                // A missing or non-numeric entry number falls through to the help line.
                if (words.Length >= 2 && int.TryParse(words[1], out int entry) && (words[0] == "click" || words[0] == "type"))
                {
                    if (words[0] == "click") TextScreen.Click(entry);
                    else TextScreen.Type(entry, words.Length == 3 ? words[2] : "");
                    // This frame takes the input; the next one, printed above, shows what it did.
                    TextScreen.Frame(worldView);
                }
                else if (command == "world" || command == "map")
                    worldView = command == "world";
                else if (command == "pawns")
                {
                    // A pawn with no policy prints an empty label.
                    foreach (Pawn pawn in PawnsFinder.AllMapsCaravansAndTravellingTransporters_Alive)
                        Console.WriteLine($"{pawn.Name.ToStringShort}: {pawn.outfits.CurrentApparelPolicy?.label}; forced: {string.Join(", ", pawn.outfits.forcedHandler.ForcedApparel.Select(a => a.def.label))}");
                }
                else if (command == "policies")
                {
                    foreach (ApparelPolicy policy in Current.Game.outfitDatabase.AllOutfits)
                        Console.WriteLine($"{policy.id} {policy.label}: {string.Join(", ", DefDatabase<ThingDef>.AllDefs.Where(policy.filter.Allows).Select(d => d.label))}; {policy.filter.AllowedHitPointsPercents}; {policy.filter.AllowedQualityLevels}");
                }
                else
                    Console.WriteLine("commands: click N, type N text, world, map, pawns, policies, quit");
            }
        }
    }
}
