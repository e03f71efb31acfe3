/*
 * The host's part of the game, on the stand-in in stubs/: a small colony, the mod folder for
 * textures, and the start-up that loads the mod and runs its static constructors.
 */
using System;
using System.IO;
using System.Reflection;
using RimWorld;
using UnityEngine;
using Verse;

namespace DSOutfit.Example
{
    public static class Host
    {
        /// <summary>
        /// Builds a new colony, leaving nothing of an earlier one in the stand-in, and starts the
        /// mod once per process.
        /// </summary>
        public static void Start()
        {
            DefDatabase<ThingDef>.Clear();
            PawnsFinder.AllMapsCaravansAndTravellingTransporters_Alive.Clear();
            Find.WindowStack.Windows.Clear();
            Messages.Sent.Clear();
            Current.Game = new Game();

            var core = new ModContentPack("Core", true);
            var tailor = new ModContentPack("Tailor Pack", false);
            var armor = new ModContentPack("Armor Pack", false);
            ThingDef shirt = Def("T-shirt", core), pants = Def("pants", core), parka = Def("parka", core);
            ThingDef robe = Def("silk robe", tailor), plate = Def("plate armor", armor), cape = Def("cape", null);
            DefDatabase<ThingDef>.Add(new ThingDef { defName = "steel", label = "steel" });

            ApparelPolicy anything = Policy("Anything", shirt, pants, parka, robe, plate, cape);
            ApparelPolicy worker = Policy("Worker", shirt, pants);
            ApparelPolicy soldier = Policy("Soldier", plate, pants);

            Colonist("Dave", Faction.OfPlayer, soldier, plate, pants);
            Colonist("alice", Faction.OfPlayer, worker, shirt, pants);
            Colonist("Carol", Faction.OfPlayer, anything, robe);
            Colonist("Bob", Faction.OfPlayer, worker, parka, cape);
            Colonist("Eve", Faction.OfPlayer, anything).DevelopmentalStage = DevelopmentalStage.Baby;
            Colonist("Raider", new Faction(), anything, plate);

            // The mod folder is the one that holds About/About.xml, above the program's own.
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "About", "About.xml")))
                folder = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(folder));
            ContentFinder<Texture2D>.ModFolder = folder;

            Assembly.Load("DSOutfit");
            StaticConstructorOnStartupUtility.CallAll();
        }

        private static ThingDef Def(string label, ModContentPack pack)
        {
            var def = new ThingDef { defName = label, label = label, IsApparel = true, modContentPack = pack };
            DefDatabase<ThingDef>.Add(def);
            return def;
        }

        private static ApparelPolicy Policy(string label, params ThingDef[] allowed)
        {
            ApparelPolicy policy = Current.Game.outfitDatabase.MakeNewOutfit();
            policy.label = label;
            policy.filter.SetDisallowAll(null, null);
            foreach (ThingDef def in allowed)
                policy.filter.SetAllow(def, true);
            return policy;
        }

        private static Pawn Colonist(string name, Faction faction, ApparelPolicy policy, params ThingDef[] worn)
        {
            var pawn = new Pawn { Name = new Name(name), Faction = faction };
            pawn.outfits.CurrentApparelPolicy = policy;
            foreach (ThingDef def in worn)
                pawn.apparel.WornApparel.Add(new Apparel { def = def });
            PawnsFinder.AllMapsCaravansAndTravellingTransporters_Alive.Add(pawn);
            return pawn;
        }
    }
}
