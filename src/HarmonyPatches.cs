/*
 * Registers every Harmony patch in the assembly when the game starts; one patch adds an icon
 * button to the play-settings row that opens the clothing-management window.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace DSOutfit
{
    [StaticConstructorOnStartup]
    public static class HarmonyPatches
    {
        static HarmonyPatches()
        {
            var harmony = new Harmony("DSOutfit.Mod");
            harmony.PatchAll();
        }
    }

    [HarmonyPatch(typeof(PlaySettings), "DoPlaySettingsGlobalControls")]
    public static class Patch_PlaySettings
    {
        private static void Postfix(WidgetRow row, bool worldView)
        {
            // The world map gets no button, so it appears only on the map view.
            if (worldView) return;

            Texture2D icon = ContentFinder<Texture2D>.Get("UI/Buttons/DSOutfit");

            if (row.ButtonIcon(icon, "DS方案: 打开服装管理界面"))
            {
                Find.WindowStack.Add(new Window_DSOutfit());
            }
        }
    }
}
