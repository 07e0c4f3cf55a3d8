/*
 * Opens the rule window from a right-clicked gear and checks that its sliders move the bounds only
 * while fine tuning is on. Bounds set in the window show up in acceptance and in the storage
 * panel, and turning fine tuning off shows every bound back at its widest.
 */
using Xunit;

namespace SortingMod.Tests
{
    public class FilterWindowTests : ModTest
    {
        [Fact]
        public void RightClickedGearOpensTheWindowThatEditsTheRuleOnlyWithFineTuning()
        {
            // The window's title label names the def under the clicked gear.
            string screen = Run("select Stockpile1", "rclick 265 46");
            Assert.Contains("window \"ItemFilterWindow\" (460,120,360,480)", screen);
            Assert.Contains("label \"RawPotatoes\"", screen);
            Assert.DoesNotContain("Advanced mode", screen);
            // With fine tuning off, this drag leaves durability at its full range.
            Assert.Contains("label \"Durability: 0% - 100%\"", Run("drag 478 233 517 233"));

            // Fine tuning on: durability from 25%, quality from normal, cap 100, spoil 7.3 days in half-day steps.
            screen = Run("click 480 180", "drag 478 233 517 233", "drag 478 283 530 283", "drag 478 479 543 479", "drag 478 527 557 527");
            Assert.Contains("label \"Durability: 25% - 100%\"", screen);
            Assert.Contains("label \"Quality: Normal - Legendary\"", screen);
            Assert.Contains("label \"Min count: no limit\"", screen);
            Assert.Contains("label \"Max stack in stockpile: 100\"", screen);
            Assert.Contains("label \"Min spoil days: 7.5\"", screen);
            // The 25% bound reaches acceptance: 24 is refused and 26 accepted.
            Assert.Equal("refused\n", Run("make RawPotatoes hp=24", "accepts"));
            Assert.Equal("accepted\n", Run("make RawPotatoes hp=26", "accepts"));
            // The panel shows the spoil bound set in the window.
            Assert.Contains("range \"Min spoil days: 7.5 - 30.0\"", Run("click 265 50"));

            // Reopening the window and turning fine tuning off shows no bound left.
            screen = Run("rclick 265 46", "click 480 560");
            Assert.Contains("check \"Enable fine tuning\" off", screen);
            Assert.Contains("label \"Durability: 0% - 100%\"", screen);
            Assert.Contains("label \"Quality: Awful - Legendary\"", screen);
            Assert.Contains("label \"Max stack in stockpile: no limit\"", screen);
            Assert.Contains("label \"Min spoil days: no limit\"", screen);
        }
    }
}
