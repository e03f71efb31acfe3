/*
 * Lets the player assign apparel policies to living player colonists, one at a time or in bulk to
 * every checked colonist. The constructor picks a starting preset and builds a name-sorted
 * colonist list with every entry checked. ApplySearch derives the visible subset, which
 * DoWindowContents redraws each frame. Selecting from either menu changes policies right away, and
 * the final button applies the preset to the checked colonists again before closing.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace DSOutfit
{
    public class Window_ApplyToColonists : Window
    {
        private List<Pawn> colonists = new List<Pawn>();
        /// <summary>
        /// Holds a checked flag for every pawn in colonists, so lookups by any listed pawn find an
        /// entry.
        /// </summary>
        private Dictionary<Pawn, bool> selected = new Dictionary<Pawn, bool>();
        private string searchText = "";
        /// <summary>
        /// The pawns from colonists that match searchText, in the same order; rebuilt only when the
        /// search text changes.
        /// </summary>
        private List<Pawn> filteredColonists = new List<Pawn>();
        private Vector2 scrollPosition = Vector2.zero;
        /// <summary>
        /// Null when the outfit database has no policies.
        /// </summary>
        private ApparelPolicy presetPolicy;

        public override Vector2 InitialSize => new Vector2(680f, 500f);

        public Window_ApplyToColonists(ApparelPolicy suggestedPolicy)
        {
            doCloseButton = false;
            doCloseX = true;
            forcePause = true;
            absorbInputAroundWindow = true;
            closeOnClickedOutside = false;
            draggable = true;
            layer = WindowLayer.Dialog;

            var policies = Current.Game.outfitDatabase.AllOutfits;
            // Keeps the suggested policy only if the database still holds it; otherwise it falls
            // back to the first policy. For example, a removed suggestion with three policies left
            // gives policies[0].
            if (suggestedPolicy != null && policies.Contains(suggestedPolicy))
                presetPolicy = suggestedPolicy;
            else if (policies.Count > 0)
                presetPolicy = policies[0];
            else
                presetPolicy = null;

            BuildColonistList();
        }

        private void BuildColonistList()
        {
            // Gathers colonists across maps, caravans and travelling transporters, leaves out
            // babies, and sorts by short name.
            colonists = PawnsFinder.AllMapsCaravansAndTravellingTransporters_Alive
                .Where(p => p.Faction == Faction.OfPlayer && p.IsColonist && !p.DevelopmentalStage.Baby())
                .OrderBy(p => p.Name.ToStringShort)
                .ToList();

            // Every colonist starts checked, so the bulk preset reaches all of them unless the
            // player unchecks some.
            foreach (var pawn in colonists)
                selected[pawn] = true;

            ApplySearch();
        }

        private void ApplySearch()
        {
            // A blank or whitespace-only search shows everyone. The copy keeps filteredColonists a
            // separate list from colonists.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                filteredColonists = new List<Pawn>(colonists);
            }
            else
            {
                // Case-insensitive substring match: typing "AL" becomes "al", which matches
                // "Alice".
                filteredColonists = colonists
                    .Where(p => p.Name.ToStringShort.ToLowerInvariant().Contains(searchText.ToLowerInvariant()))
                    .ToList();
            }
        }

        public override void DoWindowContents(Rect inRect)
        {
            Rect contentRect = inRect.ContractedBy(10f);

            Rect topRect = new Rect(contentRect.x, contentRect.y, contentRect.width, 35f);
            Rect presetRect = new Rect(topRect.x, topRect.y, 220f, 30f);

            string presetLabel = presetPolicy != null ? presetPolicy.label : "无可用方案";
            // Clicking opens a menu whose choice becomes the preset and is applied at once to
            // checked colonists.
            if (Widgets.ButtonText(presetRect, "一键预设: " + presetLabel))
            {
                ShowPresetFloatMenu();
            }
            TooltipHandler.TipRegion(presetRect, "点击一键预设所有殖民者服装方案（仅对打√的生效）");

            Rect deselectAllRect = new Rect(topRect.xMax - 210f, topRect.y, 90f, 30f);
            if (Widgets.ButtonText(deselectAllRect, "全不选"))
            {
                // Walks colonists rather than filteredColonists, so pawns hidden by the search are
                // unchecked too.
                foreach (var pawn in colonists)
                    selected[pawn] = false;
            }

            Rect buttonSelectAllRect = new Rect(topRect.xMax - 110f, topRect.y, 90f, 30f);
            if (Widgets.ButtonText(buttonSelectAllRect, "全选"))
            {
                foreach (var pawn in colonists)
                    selected[pawn] = true;
            }

            Rect searchRect = new Rect(contentRect.x, topRect.yMax + 5f, contentRect.width, 30f);
            Rect searchFieldRect = new Rect(searchRect.x, searchRect.y, 180f, 30f);
            string newSearchText = Widgets.TextField(searchFieldRect, searchText);
            // TextField returns the edited text each frame. The list is rebuilt only when the text
            // changes, and scrolling is reset so a shorter list is not left scrolled past its end.
            if (newSearchText != searchText)
            {
                searchText = newSearchText;
                ApplySearch();
                scrollPosition = Vector2.zero;
            }
            // Draws a grey placeholder over the empty field, then restores white so later widgets
            // are not tinted.
            if (searchText == "")
            {
                GUI.color = Color.grey;
                Widgets.Label(searchFieldRect, "搜索殖民者...");
                GUI.color = Color.white;
            }

            float listY = searchRect.yMax + 10f;
            // Subtracting 125 leaves room for 80 units above the list (35 top row, 5 gap, 30
            // search, 10 gap) and the 40-unit button strip below, with 5 to spare.
            float listHeight = contentRect.height - 125f;
            Rect listRect = new Rect(contentRect.x, listY, contentRect.width, listHeight);

            float rowHeight = 50f;
            // Seven visible colonists give a 350-unit view. Each row is drawn 45 high, leaving a
            // 5-unit gap.
            float viewHeight = filteredColonists.Count * rowHeight;
            // The inner view is 20 units narrower than the list, leaving room for the vertical
            // scrollbar.
            Widgets.BeginScrollView(listRect, ref scrollPosition, new Rect(0, 0, listRect.width - 20, viewHeight));

            float curY = 0f;
            for (int i = 0; i < filteredColonists.Count; i++)
            {
                Pawn pawn = filteredColonists[i];
                Rect rowRect = new Rect(0f, curY, listRect.width - 20, rowHeight - 5f);

                if (i % 2 == 0) Widgets.DrawLightHighlight(rowRect);

                Rect portraitRect = new Rect(rowRect.x + 5f, rowRect.y + 5f, 40f, 40f);
                Texture portrait = PortraitsCache.Get(pawn, new Vector2(40f, 40f), Rot4.South, default(Vector3), 1f, true, true, true, true, null, null, false, null);
                GUI.DrawTexture(portraitRect, portrait);

                Rect nameRect = new Rect(portraitRect.xMax + 8f, rowRect.y, 160f, rowRect.height);
                Widgets.Label(nameRect, pawn.Name.ToStringShort);

                Rect policyRect = new Rect(nameRect.xMax + 5f, rowRect.y + 5f, 150f, rowRect.height - 10f);
                // A pawn without an outfit tracker or policy shows a placeholder label.
                string policyLabel = pawn.outfits?.CurrentApparelPolicy?.label ?? "无";
                if (Widgets.ButtonText(policyRect, policyLabel))
                {
                    ShowSingleFloatMenu(pawn);
                }

                Rect checkRect = new Rect(rowRect.xMax - 60f, rowRect.y + 10f, 24f, 24f);
                // A dictionary element cannot be passed by ref, so the flag is copied to a local,
                // toggled by the checkbox, and written back.
                bool isSelected = selected[pawn];
                Widgets.Checkbox(checkRect.position, ref isSelected, 24f, false, false, null, null);
                selected[pawn] = isSelected;

                curY += rowHeight;
            }

            Widgets.EndScrollView();

            Rect bottomRect = new Rect(contentRect.x, contentRect.yMax - 40f, contentRect.width, 35f);
            Rect cancelButtonRect = new Rect(bottomRect.x, bottomRect.y, 100f, 35f);
            if (Widgets.ButtonText(cancelButtonRect, "取消"))
            {
                Close();
            }

            Rect applyBtnRect = new Rect(bottomRect.xMax - 100f, bottomRect.y, 100f, 35f);
            // Applies the preset to checked colonists, then closes even if the preset check fails.
            if (Widgets.ButtonText(applyBtnRect, "完事"))
            {
                ApplyPresetToSelected();
                Close();
            }
        }

        private void ShowPresetFloatMenu()
        {
            List<FloatMenuOption> options = new List<FloatMenuOption>();
            foreach (var outfit in Current.Game.outfitDatabase.AllOutfits)
            {
                // Each option's closure captures its own loop variable, so every option holds its
                // own policy.
                options.Add(new FloatMenuOption(outfit.label, () =>
                {
                    // Checks again at click time, since the policy may have been removed after the
                    // menu opened.
                    if (!Current.Game.outfitDatabase.AllOutfits.Contains(outfit))
                    {
                        Messages.Message("该方案已不存在，请重新选择。", MessageTypeDefOf.RejectInput, false);
                        return;
                    }
                    presetPolicy = outfit;
                    // Applies the policy at once to checked colonists, including ones hidden by
                    // the search.
                    foreach (var pawn in colonists)
                    {
                        if (selected[pawn])
                            pawn.outfits.CurrentApparelPolicy = outfit;
                    }
                }));
            }
            // With an empty database, the menu shows a single option that has no action.
            if (options.Count == 0)
                options.Add(new FloatMenuOption("没有可用方案", null));
            Find.WindowStack.Add(new FloatMenu(options));
        }

        private void ShowSingleFloatMenu(Pawn pawn)
        {
            List<FloatMenuOption> options = new List<FloatMenuOption>();
            foreach (var outfit in Current.Game.outfitDatabase.AllOutfits)
            {
                options.Add(new FloatMenuOption(outfit.label, () =>
                {
                    // Changes only this pawn, whether or not it is checked.
                    pawn.outfits.CurrentApparelPolicy = outfit;
                }));
            }
            if (options.Count == 0)
                options.Add(new FloatMenuOption("没有可用方案", null));
            Find.WindowStack.Add(new FloatMenu(options));
        }

        private void ApplyPresetToSelected()
        {
            // Guards against a null preset and against one removed from the database since the
            // window opened.
            if (presetPolicy == null || !Current.Game.outfitDatabase.AllOutfits.Contains(presetPolicy))
            {
                Messages.Message("一键预设方案已不存在，请重新选择。", MessageTypeDefOf.RejectInput, false);
                return;
            }
            int count = 0;
            foreach (var pawn in colonists)
            {
                if (!selected[pawn]) continue;
                pawn.outfits.CurrentApparelPolicy = presetPolicy;
                count++;
            }
            // Reports only when at least one colonist was changed.
            if (count > 0)
                Messages.Message($"已将 {count} 名殖民者的方案设为：{presetPolicy.label}", MessageTypeDefOf.PositiveEvent, false);
        }
    }
}
