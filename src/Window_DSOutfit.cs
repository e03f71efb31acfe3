/*
 * Builds an apparel filter in a dialog and passes it to two other windows, or assigns a
 * disallow-all apparel policy to colonists. The constructor fills the mod-pack options and the
 * sorted apparel list, then calls ApplyFilters, which turns the selected option into the
 * hidden-def list that DoWindowContents gives to the filter widget. The option index is shared
 * between the dropdown and ApplyFilters. FindMatchingPolicy and the outfit button both read
 * currentFilter and allApparelDefs. ExecuteNakedPolicy reuses or creates one labelled policy
 * through a static id cache.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;

namespace DSOutfit
{
	public class Window_DSOutfit : Window
	{
		public override Vector2 InitialSize => new Vector2(750f, 550f);

		private string[] modFilterOptions;
		private List<ModContentPack> modFilters;
		/// <summary>
		/// Index into modFilterOptions; from 2 upward it maps to modFilters[index - 2] because two
		/// fixed entries come first, so option 3 selects modFilters[1].
		/// </summary>
		private int selectedModFilter = 0; // 0: All, 1: Vanilla, 2+: Mods

		private ThingFilter currentFilter = new ThingFilter();
		/// <summary>
		/// Allows only the Apparel category, so the filter widget offers apparel alone.
		/// </summary>
		private ThingFilter parentFilter;
		private ThingFilterUI.UIState uiState = new ThingFilterUI.UIState();
		private List<ThingDef> allApparelDefs = new List<ThingDef>();
		private List<ThingDef> hiddenDefs = null;

		public Window_DSOutfit()
		{
			this.doCloseButton = false;
			this.doCloseX = true;
			this.forcePause = true;
			this.absorbInputAroundWindow = true;
			this.closeOnClickedOutside = false;
			this.draggable = true;
			this.resizeable = true;
			this.layer = WindowLayer.Dialog;

			this.parentFilter = new ThingFilter();
			this.parentFilter.SetAllow(ThingCategoryDefOf.Apparel, true);

			// Order matters: ApplyFilters reads modFilters and allApparelDefs, so both must exist
			// first.
			BuildModFilterOptions();
			BuildApparelList();
			ApplyFilters();
		}

		private void BuildModFilterOptions()
		{
			// The set drops duplicates, so each pack that adds apparel is listed once and only
			// such packs are listed.
			HashSet<ModContentPack> packs = new HashSet<ModContentPack>();
			foreach (ThingDef def in DefDatabase<ThingDef>.AllDefs)
			{
				if (def.IsApparel && def.modContentPack != null)
				{
					packs.Add(def.modContentPack);
				}
			}
			modFilters = packs.OrderBy(m => m.Name).ToList();
			
			List<string> options = new List<string> { "所有" };
			options.Add("原版");
			foreach(var pack in modFilters) options.Add(pack.Name);
			modFilterOptions = options.ToArray();
		}

		private void BuildApparelList()
		{
			this.allApparelDefs = DefDatabase<ThingDef>.AllDefs
				.Where(def => def.IsApparel)
				.OrderBy(def => def.label)
				.ToList();
		}

		private void ApplyFilters()
		{
			if (selectedModFilter == 1) // 仅原版
			{
				// Hides defs from non-core packs; defs with a null pack stay visible.
				this.hiddenDefs = allApparelDefs.Where(def => def.modContentPack != null && !def.modContentPack.IsCoreMod).ToList();
			}
			else if (selectedModFilter >= 2) // 特定模组
			{
				var targetPack = modFilters[selectedModFilter - 2];
				// Hides everything not from the chosen pack, including core defs and defs with a
				// null pack.
				this.hiddenDefs = allApparelDefs.Where(def => def.modContentPack != targetPack).ToList();
			}
			else
			{
				this.hiddenDefs = null;
			}
			// A new UI state drops scroll and search state that belonged to the previous list.
			this.uiState = new ThingFilterUI.UIState();
		}

		public override void DoWindowContents(Rect inRect)
		{
			Rect contentRect = inRect.ContractedBy(10f);
			
			// --- 顶部控制栏 ---
			Rect topBarRect = new Rect(contentRect.x, contentRect.y, contentRect.width, 35f);
			
			// 模组筛选下拉
			Rect dropdownRect = new Rect(topBarRect.x, topBarRect.y, 180f, 30f);
			if (Widgets.ButtonText(dropdownRect, "模组筛选: " + modFilterOptions[selectedModFilter]))
			{
				List<FloatMenuOption> options = new List<FloatMenuOption>();
				for (int i = 0; i < modFilterOptions.Length; i++)
				{
					// Copies the loop variable so each delegate captures its own index instead of
					// the final value.
					int index = i;
					options.Add(new FloatMenuOption(modFilterOptions[i], delegate 
					{ 
						this.selectedModFilter = index; 
						ApplyFilters(); 
					}));
				}
				Find.WindowStack.Add(new FloatMenu(options));
			}

			// 右上角：改什么改？全部裸着
			Rect nakedButtonRect = new Rect(topBarRect.xMax - 150f, topBarRect.y, 150f, 30f);
			if (Widgets.ButtonText(nakedButtonRect, "改什么改？全部裸着"))
			{
				ExecuteNakedPolicy();
			}
			TooltipHandler.TipRegion(nakedButtonRect, "将所有殖民者服装方案设为全裸，并强制锁定当前装备。");

			// --- 筛选区域 ---
			float filterY = topBarRect.yMax + 10f;
			// Leaves 100 px for the 45 px top bar with its gap and the 45 px bottom strip.
			float filterHeight = contentRect.height - 100f;
			Rect filterRect = new Rect(contentRect.x, filterY, contentRect.width, filterHeight);
			
			ThingFilterUI.DoThingFilterConfigWindow(
				filterRect, 
				uiState, 
				currentFilter, 
				parentFilter, 
				1, 
				this.hiddenDefs, 
				null, 
				false, 
				false, 
				false, 
				null, 
				null  // map
			);

			// --- 底部操作按钮 ---
			Rect bottomRect = new Rect(contentRect.x, contentRect.yMax - 45f, contentRect.width, 35f);
			
			Rect btnToColonistsRect = new Rect(bottomRect.x, bottomRect.y, 180f, 35f);
			if (Widgets.ButtonText(btnToColonistsRect, "将方案应用至殖民者"))
			{
				// 查找匹配当前配置的方案
				ApparelPolicy existingPolicy = FindMatchingPolicy();
				// The policy is null when no outfit matches.
				Find.WindowStack.Add(new Window_ApplyToColonists(existingPolicy));
			}

			Rect btnToPoliciesRect = new Rect(bottomRect.xMax - 180f, bottomRect.y, 180f, 35f);
			if (Widgets.ButtonText(btnToPoliciesRect, "将方案应用至服装方案"))
			{
				Find.WindowStack.Add(new Window_ApplyToOutfits(currentFilter, allApparelDefs));
			}
		}

		/// <summary>
		/// Returns the first outfit that agrees with currentFilter on every apparel def and has
		/// equal hit-point and quality ranges, else null; defs outside allApparelDefs are not
		/// compared.
		/// </summary>
		private ApparelPolicy FindMatchingPolicy()
		{
			foreach (var policy in Current.Game.outfitDatabase.AllOutfits)
			{
				bool matches = true;
				foreach (var def in allApparelDefs)
				{
					if (currentFilter.Allows(def) != policy.filter.Allows(def))
					{
						matches = false;
						break;
					}
				}
				if (matches && currentFilter.AllowedHitPointsPercents == policy.filter.AllowedHitPointsPercents && currentFilter.AllowedQualityLevels == policy.filter.AllowedQualityLevels)
					return policy;
			}
			return null;
		}

		private void ExecuteNakedPolicy()
		{
			ApparelPolicy policy = GetOrCreateNakedPolicy();
			// Disallows everything again even on a reused policy, in case it was edited.
			policy.filter.SetDisallowAll(null, null);
			
			int count = 0;
			foreach (Pawn pawn in PawnsFinder.AllMapsCaravansAndTravellingTransporters_Alive)
			{
				// Skips pawns outside the player faction, non-colonists and babies.
				if (pawn.Faction != Faction.OfPlayer || !pawn.IsColonist) continue;
				if (pawn.DevelopmentalStage.Baby()) continue;

				pawn.outfits.CurrentApparelPolicy = policy;

				if (pawn.apparel?.WornApparel != null)
				{
					foreach (Apparel item in pawn.apparel.WornApparel)
					{
						// Marks each worn item as forced so the empty policy does not make the
						// pawn take it off.
						pawn.outfits.forcedHandler.SetForced(item, true);
					}
				}
				count++;
			}
			Messages.Message($"已让 {count} 名殖民者裸体并锁定装备。", MessageTypeDefOf.PositiveEvent, false);
		}

		/// <summary>
		/// Static, so it outlives this window; -1 means no id is cached yet. The id holds only for the game it was taken in.
		/// </summary>
		private static int lastNakedPolicyId = -1;

		private static Game lastNakedPolicyGame;

		private ApparelPolicy GetOrCreateNakedPolicy()
		{
			OutfitDatabase db = Current.Game.outfitDatabase;
			
			// Tries the cached id, then the fixed label, and only then makes a new outfit, so
			// repeated clicks reuse one policy.
			if (lastNakedPolicyId != -1 && lastNakedPolicyGame == Current.Game)
			{
				var cached = db.AllOutfits.FirstOrDefault(p => p.id == lastNakedPolicyId);
				if (cached != null) return cached;
			}

			var existing = db.AllOutfits.FirstOrDefault(p => p.label == "这么爱穿就别穿了");
			if (existing != null) 
			{
				lastNakedPolicyId = existing.id;
				lastNakedPolicyGame = Current.Game;
				return existing;
			}

			ApparelPolicy newPolicy = db.MakeNewOutfit();
			newPolicy.label = "这么爱穿就别穿了";
			newPolicy.filter.SetDisallowAll(null, null);
			
			lastNakedPolicyId = newPolicy.id;
			lastNakedPolicyGame = Current.Game;
			return newPolicy;
		}
	}
}
