/*
 * Drives the loaded mod through host commands and checks which things Stockpile1 accepts once
 * rules are set, either through panel clicks and drags or directly on the stored
 * ItemFilterSettings through Rule. Each verdict comes from making a thing and asking the selected
 * stockpile whether it accepts it, on a map made new for each test.
 */
using GameHost;
using RimWorld;
using SortingMod.Data;
using Verse;
using Xunit;

namespace SortingMod.Tests
{
    public class AcceptanceTests : ModTest
    {
        /// <summary>
        /// The cast throws if the map's first zone is not a stockpile.
        /// </summary>
        private static Zone_Stockpile Stockpile => (Zone_Stockpile)Host.CurrentMap.zoneManager.AllZones[0];

        /// <summary>
        /// Both GetOrCreate calls create on first use, so the returned entry is stored and later
        /// Accepts calls see changes made to it.
        /// </summary>
        private static ItemFilterSettings Rule(string defName, bool enabled = true)
        {
            ItemFilterSettings rule = StockpileFilterDataStore.GetOrCreate(Stockpile).GetOrCreate(defName);
            rule.Enabled = enabled;
            return rule;
        }

        /// <summary>
        /// Any output other than exactly "accepted\n", errors included, counts as a refusal.
        /// </summary>
        private static bool Accepts(string thing) => Run("select Stockpile1", "make " + thing, "accepts") == "accepted\n";

        [Fact]
        public void RuleSetInThePanelNarrowsWhatTheStockpileAccepts()
        {
            // Per the asserts, this sequence leaves a rule refusing hp=29 and accepting hp=30.
            Run("select Stockpile1", "click 265 50", "click 40 80", "drag 28 110 108 110");
            Assert.False(Accepts("RawPotatoes hp=29"));
            Assert.True(Accepts("RawPotatoes hp=30"));
        }

        [Fact]
        public void HitPointsQualityAndRotRulesRefuseWhatBreaksThem()
        {
            ItemFilterSettings rule = Rule("RawPotatoes");
            rule.MinHitPoints = 0.3f;
            rule.MaxHitPoints = 0.9f;
            rule.AllowRotten = false;
            rule.MinSpoilDays = 2f;
            // hp=29 falls under the 0.3 minimum and hp=91 over the 0.9 maximum.
            Assert.False(Accepts("RawPotatoes hp=29"));
            Assert.False(Accepts("RawPotatoes hp=91"));
            Assert.True(Accepts("RawPotatoes hp=50"));
            Assert.False(Accepts("RawPotatoes rot=Rotting"));
            Assert.False(Accepts("RawPotatoes rot=Dessicated"));
            // Two minimum spoil days at the game's 60000 ticks per day put the boundary at 120000.
            Assert.False(Accepts("RawPotatoes hp=50 ticks=119999"));
            Assert.True(Accepts("RawPotatoes hp=50 ticks=120000"));

            // Swapping the freshness flags flips the verdicts: fresh is now refused and rotting
            // accepted.
            rule.AllowRotten = true;
            rule.AllowFresh = false;
            Assert.False(Accepts("RawPotatoes hp=50"));
            Assert.True(Accepts("RawPotatoes hp=50 rot=Rotting ticks=1"));

            rule = Rule("Gun_Revolver");
            // Qualities are stored as ints and the range is inclusive, so Poor and Masterwork fall
            // outside and Good inside.
            rule.MinQuality = (int)QualityCategory.Normal;
            rule.MaxQuality = (int)QualityCategory.Excellent;
            Assert.False(Accepts("Gun_Revolver quality=poor"));
            Assert.False(Accepts("Gun_Revolver quality=masterwork"));
            Assert.True(Accepts("Gun_Revolver quality=good"));
        }

        [Fact]
        public void CapCountsOnlyThatDefHeldInThatStockpile()
        {
            Rule("RawPotatoes").MaxStackInStockpile = 100;
            // The 50 meat in the same stockpile does not count toward the potato cap.
            Run("select Stockpile1", "make RawPotatoes count=99", "store", "make Meat_Cow count=50", "store");
            Assert.True(Accepts("RawPotatoes"));
            // At the cap, a held stack re-checked does not count itself; a new one is refused.
            Assert.Equal("accepted\n", Run("make RawPotatoes count=1", "store", "accepts"));
            Assert.False(Accepts("RawPotatoes"));
            // Stockpile2 holds no potatoes, so the cap does not refuse there.
            Assert.True(Run("select Stockpile2", "make RawPotatoes", "accepts") == "accepted\n");
        }

        [Fact]
        public void OnlyEnabledRulesOfTheDefOrItsCategoriesApplyAndTheGameStaysInCharge()
        {
            // With no rule set, even a nearly broken thing is accepted.
            Assert.True(Accepts("RawPotatoes hp=1"));
            Rule("RawPotatoes", enabled: false).MinHitPoints = 0.5f;
            Assert.True(Accepts("RawPotatoes hp=1"));

            // A disabled entry of the def does not stop the search; the grandparent category's rule applies.
            Rule("Foods").MinHitPoints = 0.5f;
            Assert.False(Accepts("RawPotatoes hp=1"));
            // Steel lies outside Foods, so that rule does not reach it.
            Assert.True(Accepts("Steel hp=1"));

            // A thing that passes the rule but not the game's own filter stays refused.
            Assert.True(Accepts("RawPotatoes hp=60"));
            Stockpile.settings.filter.SetAllow(DefDatabase<ThingDef>.GetNamed("RawPotatoes"), false);
            Assert.False(Accepts("RawPotatoes hp=60"));
        }
    }
}
