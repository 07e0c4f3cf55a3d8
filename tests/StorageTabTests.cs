using GameHost;
using RimWorld;
using SortingMod.Data;
using System.Collections;
using System.Linq;
using System.Reflection;
using Xunit;

namespace SortingMod.Tests
{
    public class StorageTabTests : ModTest
    {
        [Fact]
        public void GearOpensThePanelUnderTheRowAndItsEditsAreStored()
        {
            string tab = Run("select Stockpile1");
            Assert.Equal(9, tab.Split('\n').Count(l => l.StartsWith("image \"Info\" (258,")));
            Assert.Contains("image \"Info\" (258,2,16,16) a=0.4", tab);
            // Each frame's listing leaves no saved category state behind.
            Assert.Empty((IDictionary)typeof(Patches.Listing_TreeThingFilter_DoCategory_Patch)
                .GetField("SavedState", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

            // Foods' panel opens under its whole subtree and pushes the later rows down by 228.
            string open = Run("click 265 6");
            Assert.Contains("check \"Advanced mode\" off (6,116,288,24) a=1", open);
            Assert.Contains("image \"Info\" (258,2,16,16) a=1", open);
            Assert.Contains("check \"Steel\" on (280,404,20,20)", open);

            Run("click 40 126", "drag 6 150 150 150");
            StockpileFilterDataStore.TryGet((IStoreSettingsParent)Host.CurrentMap.zoneManager.AllZones[0], out StockpileFilterData data);
            Assert.True(data.Entries["Foods"].Enabled);
            Assert.Equal(0.5f, data.Entries["Foods"].MinHitPoints, 3);

            // Another gear closes the first panel; a second click on it closes its own.
            string other = Run("click 265 50");
            Assert.Contains("check \"Advanced mode\" off (28,72,266,24)", other);
            Assert.DoesNotContain("(6,116,288,24)", other);
            Assert.DoesNotContain("Advanced mode", Run("click 265 50"));
            Assert.Contains("check \"Steel\" on (280,176,20,20)", Run("tab"));
        }
    }
}
