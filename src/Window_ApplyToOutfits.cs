/*
 * Copies one apparel filter onto chosen apparel policies. The caller passes the source filter and
 * the apparel defs to consider. The constructor lists the policies sorted by label, all checked.
 * DoWindowContents draws a searchable checklist, and the overwrite button rewrites each checked
 * policy's filter from the source and closes the window. The bulk buttons change every listed
 * policy, including ones hidden by the search.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace DSOutfit
{
    public class Window_ApplyToOutfits : Window
    {
        private List<ApparelPolicy> allPolicies = new List<ApparelPolicy>();
        /// <summary>
        /// Holds a flag for every policy in allPolicies.
        /// </summary>
        private Dictionary<ApparelPolicy, bool> selected = new Dictionary<ApparelPolicy, bool>();
        private string searchText = "";
        private List<ApparelPolicy> filteredPolicies = new List<ApparelPolicy>();
        private Vector2 scrollPosition = Vector2.zero;

        /// <summary>
        /// Source filter; it is only read here.
        /// </summary>
        private ThingFilter currentFilter;
        /// <summary>
        /// Only these defs can end up allowed in an overwritten policy.
        /// </summary>
        private List<ThingDef> allApparelDefs;

        public override Vector2 InitialSize => new Vector2(680f, 500f);

        public Window_ApplyToOutfits(ThingFilter filter, List<ThingDef> apparelDefs)
        {
            doCloseButton = false;
            doCloseX = true;
            forcePause = true;
            absorbInputAroundWindow = true;
            closeOnClickedOutside = false;
            draggable = true;
            layer = WindowLayer.Dialog;

            currentFilter = filter;
            allApparelDefs = apparelDefs;

            BuildPolicyList();
        }

        private void BuildPolicyList()
        {
            // Taken once at construction, so policies added while the window is open are not
            // listed.
            allPolicies = Current.Game.outfitDatabase.AllOutfits
                .OrderBy(p => p.label)
                .ToList();
            foreach (var policy in allPolicies)
                selected[policy] = true;
            ApplySearch();
        }

        private void ApplySearch()
        {
            if (string.IsNullOrWhiteSpace(searchText))
            {
                filteredPolicies = new List<ApparelPolicy>(allPolicies);
            }
            else
            {
                // Case-insensitive substring match on the policy label.
                filteredPolicies = allPolicies
                    .Where(p => p.label.ToLowerInvariant().Contains(searchText.ToLowerInvariant()))
                    .ToList();
            }
        }

        public override void DoWindowContents(Rect inRect)
        {
            Rect contentRect = inRect.ContractedBy(10f);

            Rect topRect = new Rect(contentRect.x, contentRect.y, contentRect.width, 35f);
            Rect searchFieldRect = new Rect(topRect.x, topRect.y, 180f, 30f);
            string newSearchText = Widgets.TextField(searchFieldRect, searchText);
            if (newSearchText != searchText)
            {
                searchText = newSearchText;
                ApplySearch();
                scrollPosition = Vector2.zero;
            }
            if (searchText == "")
            {
                GUI.color = Color.grey;
                Widgets.Label(searchFieldRect, "搜索方案...");
                GUI.color = Color.white;
            }

            Rect deselectAllRect = new Rect(topRect.xMax - 210f, topRect.y, 90f, 30f);
            // The button placed at deselectAllRect unchecks every policy, and the one at
            // selectAllRect checks every policy.
            if (Widgets.ButtonText(deselectAllRect, "禁止全部"))
            {
                foreach (var policy in allPolicies)
                    selected[policy] = false;
            }

            Rect selectAllRect = new Rect(topRect.xMax - 110f, topRect.y, 90f, 30f);
            if (Widgets.ButtonText(selectAllRect, "允许全部"))
            {
                foreach (var policy in allPolicies)
                    selected[policy] = true;
            }

            float listY = topRect.yMax + 10f;
            // Subtracting 90 leaves room for the 35-unit top row and 10-unit gap above the list
            // and the 40-unit bottom strip below, with 5 to spare.
            float listHeight = contentRect.height - 90f;
            Rect listRect = new Rect(contentRect.x, listY, contentRect.width, listHeight);

            float rowHeight = 40f;
            float viewHeight = filteredPolicies.Count * rowHeight;
            Widgets.BeginScrollView(listRect, ref scrollPosition, new Rect(0, 0, listRect.width - 20, viewHeight));

            float curY = 0f;
            for (int i = 0; i < filteredPolicies.Count; i++)
            {
                ApparelPolicy policy = filteredPolicies[i];
                Rect rowRect = new Rect(0f, curY, listRect.width - 20, rowHeight - 5f);

                if (i % 2 == 0) Widgets.DrawLightHighlight(rowRect);

                Rect labelRect = new Rect(rowRect.x + 10f, rowRect.y, rowRect.width - 80f, rowRect.height);
                Widgets.Label(labelRect, policy.label);

                // The whole row is an invisible button, so a click anywhere on it flips the
                // policy's flag.
                if (Widgets.ButtonInvisible(rowRect))
                {
                    selected[policy] = !selected[policy];
                }

                Rect checkRect = new Rect(rowRect.xMax - 60f, rowRect.y + 8f, 24f, 24f);
                // The flag is copied to a local for the checkbox and written back, because a
                // dictionary element cannot be passed by ref.
                bool isSelected = selected[policy];
                Widgets.Checkbox(checkRect.position, ref isSelected, 24f, false, false, null, null);
                selected[policy] = isSelected;

                curY += rowHeight;
            }

            Widgets.EndScrollView();

            Rect bottomRect = new Rect(contentRect.x, contentRect.yMax - 40f, contentRect.width, 35f);
            Rect cancelButtonRect = new Rect(bottomRect.x, bottomRect.y, 100f, 35f);
            if (Widgets.ButtonText(cancelButtonRect, "取消"))
            {
                Close();
            }

            Rect overwriteButtonRect = new Rect(bottomRect.xMax - 140f, bottomRect.y, 140f, 35f);
            if (Widgets.ButtonText(overwriteButtonRect, "覆盖选中方案"))
            {
                OverwriteSelectedPolicies();
                Close();
            }
        }

        private void OverwriteSelectedPolicies()
        {
            int count = 0;
            foreach (var policy in allPolicies)
            {
                // Unchecked policies are left untouched.
                if (!selected[policy]) continue;

                // Every policy filter is cleared first, so defs the source disallows end up
                // disallowed. Defs outside allApparelDefs also stay disallowed, whatever the
                // source allows.
                policy.filter.SetDisallowAll(null, null);
                foreach (var def in allApparelDefs)
                {
                    if (currentFilter.Allows(def))
                        policy.filter.SetAllow(def, true);
                }
                // Hit-point and quality ranges are taken from the source filter as well.
                policy.filter.AllowedHitPointsPercents = currentFilter.AllowedHitPointsPercents;
                policy.filter.AllowedQualityLevels = currentFilter.AllowedQualityLevels;

                count++;
            }
            // Shown even when no policy was checked, reporting 0.
            Messages.Message($"已将当前过滤条件覆盖到 {count} 个方案。", MessageTypeDefOf.PositiveEvent, false);
        }
    }
}
