using System.Linq;
using DSOutfit.Example;
using RimWorld;
using Verse;
using Xunit;

namespace DSOutfit.Tests
{
    /// <summary>
    /// One test for each job of ../shared/jobs.md, driven through the text screen.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// These are the four adult player colonists that Host.Start makes, sorted without regard
        /// to case, so "alice" comes before "Bob". Eve is a baby and Raider is not of the player
        /// faction, so neither is listed.
        /// </summary>
        private static readonly string[] Adults = { "alice", "Bob", "Carol", "Dave" };

        [Fact]
        public void J1_StartUpPatchShowsIconOnMapViewOnly_AndOpensWindow()
        {
            Host.Start();
            // In world view, no frame line is the mod's icon button.
            Assert.DoesNotContain(TextScreen.Frame(true), l => l.StartsWith("[icon"));
            // Frame draws the play-settings row before any window, so in map view the icon is the
            // first line.
            Assert.Equal(Screen.Icon, Screen.Frame()[0]);
            Screen.Click(Screen.Icon);
            Assert.True(Screen.IsOpen<Window_DSOutfit>());
        }

        [Fact]
        public void J2_ModDropdownListsPacksByName_AndChosenPackHidesTheRest()
        {
            Screen.OpenMainWindow();
            Screen.Click("[模组筛选: 所有]");
            var lines = Screen.Frame();
            // The FloatMenu's options are the lines after its heading: two fixed entries, then the
            // pack names in order. The cape def has no pack and does not add an entry.
            Assert.Equal(new[] { "[所有]", "[原版]", "[Armor Pack]", "[Core]", "[Tailor Pack]" }, lines.Skip(lines.IndexOf("== FloatMenu ==") + 1));
            Screen.Click("[Tailor Pack]");
            Assert.Contains("[模组筛选: Tailor Pack]", Screen.Frame());
            // Only the silk robe comes from Tailor Pack.
            Assert.Equal(new[] { "[ ] silk robe" }, Screen.Defs());
        }

        [Fact]
        public void J3_FilterWidgetKeepsEditedDefsAndRanges()
        {
            Screen.OpenMainWindow();
            Screen.EditFilter();
            var lines = Screen.Frame();
            Assert.Contains("[x] pants", lines);
            // J11 depends on these same edited values. The typed "20-90" is read as percents and
            // stored as 0.2 to 0.9.
            Assert.Contains("hit points % \"20-90\"", lines);
            Assert.Contains("quality \"Good-Legendary\"", lines);
        }

        [Fact]
        public void J4_NakedButtonGivesAdultColonistsDisallowAllPolicy_AndForcesWornApparel()
        {
            Screen.OpenMainWindow();
            Screen.Click("[改什么改？全部裸着]");
            ApparelPolicy naked = Screen.Policy("这么爱穿就别穿了");
            // The naked policy allows none of the seven defs, steel included.
            Assert.DoesNotContain(DefDatabase<ThingDef>.AllDefs, naked.filter.Allows);
            foreach (Pawn pawn in Adults.Select(Screen.Pawn))
            {
                Assert.Same(naked, pawn.outfits.CurrentApparelPolicy);
                // Each worn item becomes forced, in the same order it is worn.
                Assert.Equal(pawn.apparel.WornApparel, pawn.outfits.forcedHandler.ForcedApparel);
            }
            // The count is 4 because Eve (a baby) and Raider (another faction) are not affected.
            Assert.Equal("PositiveEvent: 已让 4 名殖民者裸体并锁定装备。", Messages.Sent.Single());
            Screen.OpenMainWindow();
            // A fresh policy allows all apparel. A second press of the button must leave that
            // policy alone and must not give it the naked label.
            ApparelPolicy other = Current.Game.outfitDatabase.MakeNewOutfit();
            Screen.Click("[改什么改？全部裸着]");
            Assert.True(other.filter.Allows(Screen.Def("pants")));
            Assert.NotSame(other, Screen.Policy("这么爱穿就别穿了"));
        }

        [Fact]
        public void J5_ColonistsWindowPresetIsThePolicyMatchingTheFilter()
        {
            Screen.OpenMainWindow();
            Screen.Click("[ ] pants");
            Screen.Click("[ ] T-shirt");
            Screen.Click("[将方案应用至殖民者]");
            // The edited filter allows exactly pants and the T-shirt, which matches the Worker
            // policy's allowed defs, so Worker is shown as the preset.
            Assert.Contains("[一键预设: Worker]", Screen.Frame());
        }

        [Fact]
        public void J6_ColonistsWindowListsSortedAdults_AndSearchIgnoresCase()
        {
            Screen.OpenMainWindow();
            Screen.Click("[将方案应用至殖民者]");
            Assert.Equal(Adults, Screen.Portraits());
            var lines = Screen.Frame();
            // The line after a colonist's name is their policy button, which shows the policy they
            // currently have.
            Assert.Equal("[Soldier]", lines[lines.IndexOf("Dave") + 1]);
            // The upper-case "AL" still finds "alice". Searching for spaces alone shows everyone
            // again.
            Screen.Type("text field \"\"", "AL");
            Assert.Equal(new[] { "alice" }, Screen.Portraits());
            Screen.Type("text field \"AL\"", "  ");
            Assert.Equal(Adults, Screen.Portraits());
        }

        [Fact]
        public void J7_PolicyButtonMenuSetsThatColonistOnly()
        {
            Screen.OpenMainWindow();
            Screen.Click("[将方案应用至殖民者]");
            // One line after Bob's name is his policy button. The menu that opens changes only
            // Bob's policy.
            Screen.Click("Bob", 1);
            Screen.Click("[Soldier]");
            Assert.Equal("Soldier", Screen.PolicyOf("Bob"));
            Assert.Equal("Worker", Screen.PolicyOf("alice"));
        }

        [Fact]
        public void J8_PresetMenuAppliesAtOnceToCheckedColonists_AndSelectAllButtons()
        {
            Screen.OpenMainWindow();
            Screen.Click("[将方案应用至殖民者]");
            // Two lines after Carol's name is her checkbox, so this unchecks her. The preset then
            // goes to alice, Bob and Dave, and Carol keeps Anything.
            Screen.Click("Carol", 2);
            Screen.Click("[一键预设: Anything]");
            Screen.Click("[Soldier]");
            Assert.Contains("[一键预设: Soldier]", Screen.Frame());
            Assert.Equal(new[] { "Soldier", "Soldier", "Anything", "Soldier" }, Adults.Select(Screen.PolicyOf));
            Screen.Click("[全不选]");
            Assert.Equal(4, Screen.Frame().Count(l => l == "[ ]"));
            Screen.Click("[全选]");
            Assert.Equal(4, Screen.Frame().Count(l => l == "[x]"));
        }

        [Fact]
        public void J9_DoneAppliesPresetToChecked_AndCancelCloses()
        {
            Screen.OpenMainWindow();
            Screen.Click("[将方案应用至殖民者]");
            Screen.Click("Dave", 2);
            Screen.Click("[完事]");
            // Dave is unchecked, so the preset Anything goes only to the other three. Dave keeps
            // Soldier, and the message counts 3.
            Assert.Equal(new[] { "Anything", "Anything", "Anything", "Soldier" }, Adults.Select(Screen.PolicyOf));
            Assert.Equal("PositiveEvent: 已将 3 名殖民者的方案设为：Anything", Messages.Sent.Single());
            Assert.False(Screen.IsOpen<Window_ApplyToColonists>());
            Screen.Click("[将方案应用至殖民者]");
            // After the window is reopened, cancelling applies nothing, so Dave still has Soldier.
            Screen.Click("[取消]");
            Assert.False(Screen.IsOpen<Window_ApplyToColonists>());
            Assert.Equal("Soldier", Screen.PolicyOf("Dave"));
        }

        [Fact]
        public void J10_PoliciesWindowListsSortedChecked_SearchesAndToggles()
        {
            Screen.OpenMainWindow();
            Screen.Click("[将方案应用至服装方案]");
            var lines = Screen.Frame();
            // Policies are sorted by label. Each one is followed by its row button and its
            // checkbox, and all start checked.
            Assert.Equal(new[] { "Anything", "[row button]", "[x]", "Soldier", "[row button]", "[x]", "Worker" }, lines.Skip(lines.IndexOf("Anything")).Take(7));
            Screen.Type("text field \"\"", "WORK");
            lines = Screen.Frame();
            Assert.Contains("Worker", lines);
            Assert.DoesNotContain("Soldier", lines);
            Screen.Type("text field \"WORK\"", "");
            // The row button, one line after the name, toggles the check. The checkbox, two lines
            // after, toggles it back.
            Screen.Click("Soldier", 1);
            lines = Screen.Frame();
            Assert.Equal("[ ]", lines[lines.IndexOf("Soldier") + 2]);
            Screen.Click("Soldier", 2);
            lines = Screen.Frame();
            Assert.Equal("[x]", lines[lines.IndexOf("Soldier") + 2]);
            Screen.Click("[禁止全部]");
            // There are three policies, so there are three boxes.
            Assert.Equal(3, Screen.Frame().Count(l => l == "[ ]"));
            Screen.Click("[允许全部]");
            Assert.Equal(3, Screen.Frame().Count(l => l == "[x]"));
            Screen.Click("[取消]");
            Assert.False(Screen.IsOpen<Window_ApplyToOutfits>());
        }

        [Fact]
        public void J11_OverwriteCopiesFilterToCheckedPolicies()
        {
            Screen.OpenMainWindow();
            Screen.EditFilter();
            Screen.Click("[将方案应用至服装方案]");
            Screen.Click("Anything", 1);
            // Anything is unchecked, so only Soldier and Worker take the edited filter and its
            // ranges.
            Screen.Click("[覆盖选中方案]");
            foreach (ApparelPolicy policy in new[] { "Soldier", "Worker" }.Select(Screen.Policy))
            {
                Assert.Equal(new[] { Screen.Def("pants") }, DefDatabase<ThingDef>.AllDefs.Where(policy.filter.Allows));
                Assert.Equal(new FloatRange(0.2f, 0.9f), policy.filter.AllowedHitPointsPercents);
                Assert.Equal(new QualityRange(QualityCategory.Good, QualityCategory.Legendary), policy.filter.AllowedQualityLevels);
            }
            ApparelPolicy anything = Screen.Policy("Anything");
            // Anything keeps all six apparel defs and the full hit-point range.
            Assert.Equal(6, DefDatabase<ThingDef>.AllDefs.Count(anything.filter.Allows));
            Assert.Equal(new FloatRange(0f, 1f), anything.filter.AllowedHitPointsPercents);
            Assert.Equal("PositiveEvent: 已将当前过滤条件覆盖到 2 个方案。", Messages.Sent.Single());
            Assert.False(Screen.IsOpen<Window_ApplyToOutfits>());
        }
    }
}
