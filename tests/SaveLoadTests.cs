/*
 * Sets a different rule on each of two stockpiles, saves and reloads the map, and checks that each
 * stockpile's verdicts and panel come back.
 */
using System.IO;
using Xunit;

namespace SortingMod.Tests
{
    public class SaveLoadTests : ModTest
    {
        [Fact]
        public void RulesOfEachStockpileComeBackWithTheLoadedMap()
        {
            string file = Path.GetTempFileName();
            Run("select Stockpile1", "click 265 50", "click 40 80", "drag 28 110 108 110");
            Run("select Stockpile2", "click 265 140", "click 40 170", "drag 293 236 202 236");
            // Save and load go through one temp file in a single run.
            Run("save " + file, "load " + file);

            Assert.Equal("refused\n", Run("select Stockpile1", "make RawPotatoes hp=29", "accepts"));
            Assert.Equal("accepted\n", Run("make RawPotatoes hp=30", "accepts"));
            Assert.Equal("refused\n", Run("select Stockpile2", "make Gun_Revolver quality=masterwork", "accepts"));
            // Stockpile2 has no potato rule, so the stockpiles' rules stay separate.
            Assert.Equal("accepted\n", Run("make RawPotatoes hp=29", "accepts"));
            Assert.Contains("range \"Quality\" awful - excellent", Run("click 265 140"));
        }
    }
}
