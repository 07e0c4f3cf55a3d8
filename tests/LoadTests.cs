/*
 * Checks after one boot that the mod logged its success line, that each of four game methods
 * carries a patch owned by the mod's Harmony id, and that the host lists the mod's map component.
 */
using HarmonyLib;
using RimWorld;
using System.Reflection;
using Verse;
using Xunit;

namespace SortingMod.Tests
{
    public class LoadTests : ModTest
    {
        [Fact]
        public void LoadingTheModPatchesTheFourMethodsAndLogs()
        {
            Assert.Contains("[StorageSorting] All patches applied.", BootLog);
            foreach (MethodBase method in new MethodBase[] {
                AccessTools.Method(typeof(Listing_TreeThingFilter), "DoThingDef"),
                AccessTools.Method(typeof(Listing_TreeThingFilter), "DoCategory"),
                AccessTools.Method(typeof(ITab_Storage), "FillTab"),
                AccessTools.Method(typeof(StorageSettings), "AllowedToAccept") })
                Assert.Contains("Cysaria.SortingMod", Harmony.GetPatchInfo(method).Owners);
            Assert.Contains("component SortingMod.Components.SortingMapComponent", Run("list"));
        }
    }
}
