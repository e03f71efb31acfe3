/*
 * Each test starts a colony and opens the clothing window with OpenMainWindow, then drives it
 * through Screen. Screen finds entries by the text they currently draw, so a lookup must use a
 * widget's label as it reads after the last change. Each test then checks game state, posted
 * messages or the frame: def filtering by mod, the naked-policy button, preset fallback, removed
 * policies, and bulk unchecking under a search.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace DSOutfit.Tests
{
    /// <summary>
    /// The rules and branches that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void VanillaOptionHidesOnlyNonCorePackDefs_AndAllShowsEveryDef()
        {
            Screen.OpenMainWindow();
            Screen.Click("[模组筛选: 所有]");
            Screen.Click("[原版]");
            // The vanilla option leaves these four defs in drawn order, and the all option below
            // shows six, so two are hidden.
            Assert.Equal(new[] { "[ ] cape", "[ ] pants", "[ ] parka", "[ ] T-shirt" }, Screen.Defs());
            // The filter button now shows the chosen option, so it is looked up by that new label.
            Screen.Click("[模组筛选: 原版]");
            Screen.Click("[所有]");
            Assert.Equal(6, Screen.Defs().Count());
        }

        [Fact]
        public void NakedPolicyIsReusedAndDisallowedAgain_SkippingBabiesAndOtherFactions()
        {
            Screen.OpenMainWindow();
            Screen.Click("[改什么改？全部裸着]");
            Screen.Policy("这么爱穿就别穿了").filter.SetAllow(Screen.Def("pants"), true);
            // Policy uses Single, so a second policy with this label would fail the lookup below,
            // and pants must come back disallowed.
            Screen.Click("[改什么改？全部裸着]");
            Assert.False(Screen.Policy("这么爱穿就别穿了").filter.Allows(Screen.Def("pants")));
            foreach (Pawn pawn in new[] { "Eve", "Raider" }.Select(Screen.Pawn))
            {
                Assert.Equal("Anything", pawn.outfits.CurrentApparelPolicy.label);
                Assert.Empty(pawn.outfits.forcedHandler.ForcedApparel);
            }
        }

        [Fact]
        public void PresetFallsBackToFirstPolicy_OrToNoneWhenDatabaseIsEmpty()
        {
            Screen.OpenMainWindow();
            Screen.Click("[ ] pants");
            Screen.Click("[ ] T-shirt");
            Screen.Type("hit points % \"0-100\"", "20-90");
            Screen.Click("[将方案应用至殖民者]");
            // With no preset chosen yet, the preset button shows the first policy in the database.
            Assert.Contains("[一键预设: Anything]", Screen.Frame());
            Screen.Click("[取消]");
            Current.Game.outfitDatabase.AllOutfits.Clear();
            Screen.Click("[将方案应用至殖民者]");
            Screen.Click("[一键预设: 无可用方案]");
            // With an empty database, this entry closes the menu without a message or a policy
            // change.
            Screen.Click("[没有可用方案]");
            Assert.False(Screen.IsOpen<FloatMenu>());
            Assert.Empty(Messages.Sent);
            Assert.Equal("Worker", Screen.PolicyOf("alice"));
        }

        [Fact]
        public void RemovedPolicyIsRejected_FromPresetMenuAndFromDone()
        {
            Screen.OpenMainWindow();
            Screen.Click("[将方案应用至殖民者]");
            Screen.Click("[一键预设: Anything]");
            // The menu was built before this removal, so picking the stale entry must be rejected.
            Current.Game.outfitDatabase.AllOutfits.Remove(Screen.Policy("Soldier"));
            Screen.Click("[Soldier]");
            Assert.Equal("RejectInput: 该方案已不存在，请重新选择。", Messages.Sent.Last());
            Assert.Equal("Worker", Screen.PolicyOf("alice"));
            Current.Game.outfitDatabase.AllOutfits.Remove(Screen.Policy("Anything"));
            Screen.Click("[完事]");
            Assert.Equal("RejectInput: 一键预设方案已不存在，请重新选择。", Messages.Sent.Last());
            Assert.Equal("Worker", Screen.PolicyOf("alice"));
            Assert.False(Screen.IsOpen<Window_ApplyToColonists>());
        }

        [Fact]
        public void UncheckAllReachesColonistsHiddenBySearch()
        {
            Screen.OpenMainWindow();
            Screen.Click("[将方案应用至殖民者]");
            Screen.Type("text field \"\"", "bob");
            Screen.Click("[全不选]");
            // The search field now reads "bob", so it is found by that text.
            Screen.Type("text field \"bob\"", "");
            // Four empty boxes with the search cleared means colonists hidden by it were unchecked
            // too.
            Assert.Equal(4, Screen.Frame().Count(l => l == "[ ]"));
        }

        [Fact]
        public void DisallowAllReachesPoliciesHiddenBySearch_AndOverwriteThenReportsZero()
        {
            Screen.OpenMainWindow();
            Screen.Click("[将方案应用至服装方案]");
            Screen.Type("text field \"\"", "SOL");
            Screen.Click("[禁止全部]");
            Screen.Type("text field \"SOL\"", "");
            Assert.Equal(3, Screen.Frame().Count(l => l == "[ ]"));
            Screen.Click("[覆盖选中方案]");
            // Every policy was disallowed, so zero were overwritten and Worker keeps pants.
            Assert.Equal("PositiveEvent: 已将当前过滤条件覆盖到 0 个方案。", Messages.Sent.Single());
            Assert.True(Screen.Policy("Worker").filter.Allows(Screen.Def("pants")));
        }
    }
}
