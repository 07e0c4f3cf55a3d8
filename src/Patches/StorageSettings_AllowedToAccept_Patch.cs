/*
 * Narrows the game's storage acceptance check. After the original method runs, a Thing it accepted
 * can still be refused here. The postfix finds the storage's filter data, picks the entry that
 * applies to the Thing and replaces the result with PassesFilter's verdict. If no data or no
 * enabled entry applies, the original result stands.
 */
#nullable enable
using HarmonyLib;
using RimWorld;
using SortingMod.Data;
using System.Linq;
using Verse;

namespace SortingMod.Patches
{
    /// <summary>
    /// Harmony postfix on StorageSettings.AllowedToAccept(Thing).
    /// Removes items that do not meet per-item filter criteria.
    /// </summary>
    [HarmonyPatch(typeof(StorageSettings), "AllowedToAccept", typeof(Thing))]
    public static class StorageSettings_AllowedToAccept_Patch
    {
        private const float TicksPerDay = 60000f;

        private static void Postfix(StorageSettings __instance, Thing t, ref bool __result)
        {
            // A refusal from the game is never overturned; this hook can only turn true into
            // false.
            if (!__result) return;

            IStoreSettingsParent? storeParent = __instance?.owner;
            if (storeParent == null) return;

            if (!StockpileFilterDataStore.TryGet(storeParent, out StockpileFilterData data)) return;

            ItemFilterSettings? settings;
            if (!TryGetActiveSettings(data, t, out settings)) return;

            __result = PassesFilter(t, settings!, storeParent);
        }

        /// <summary>
        /// Checks the Thing's own def name first, then each of its categories and every ancestor of
        /// each, and returns the first enabled entry. A disabled entry for the def does not stop
        /// the category search; if only a grandparent category is enabled, its settings apply.
        /// </summary>
        private static bool TryGetActiveSettings(
            StockpileFilterData data, Thing t, out ItemFilterSettings? settings)
        {
            if (data.TryGet(t.def.defName, out settings) && settings!.Enabled)
                return true;

            if (t.def.thingCategories != null)
            {
                foreach (ThingCategoryDef cat in t.def.thingCategories)
                {
                    for (ThingCategoryDef? current = cat; current != null; current = current.parent)
                    {
                        if (data.TryGet(current.defName, out settings) && settings!.Enabled)
                            return true;
                    }
                }
            }

            settings = null;
            return false;
        }

        private static bool PassesFilter(Thing t, ItemFilterSettings s, IStoreSettingsParent storeParent)
        {
            // HP
            float fraction = (float)t.HitPoints / t.MaxHitPoints;
            if (fraction < s.MinHitPoints || fraction > s.MaxHitPoints)
                return false;

            // Quality
            CompQuality? qComp = t.TryGetComp<CompQuality>();
            if (qComp != null)
            {
                int q = (int)qComp.Quality;
                if (q < s.MinQuality || q > s.MaxQuality)
                    return false;
            }

            // Rot stage + spoil days
            CompRottable? rot = t.TryGetComp<CompRottable>();
            if (rot != null)
            {
                // Rotting and desiccated count as rotten; every other stage counts as not rotten.
                bool isRotten = rot.Stage == RotStage.Rotting
                             || rot.Stage == RotStage.Dessicated;

                if (!isRotten && !s.AllowFresh)  return false;
                if (isRotten  && !s.AllowRotten) return false;

                if (!isRotten)
                {
                    // Ticks until rot at the current ambient temperature, divided by 60000 ticks
                    // per day. For example, 90000 ticks is 1.5 days, which is refused under a
                    // 2-day minimum.
                    float daysUntilRot = rot.TicksUntilRotAtTemp(t.AmbientTemperature) / TicksPerDay;
                    if (s.MinSpoilDays > 0f && daysUntilRot < s.MinSpoilDays)
                        return false;
                }
            }

            // Max stack in stockpile
            if (s.MaxStackInStockpile > 0 && storeParent is ISlotGroupParent slotParent)
            {
                SlotGroup? sg = slotParent.GetSlotGroup();
                if (sg != null)
                {
                    // Sums the stack counts of same-def things already in the slot group, leaving
                    // out the Thing itself when it is held there. With a cap of 100, 100 held
                    // refuses a new stack and 99 held accepts; a held stack counts only the others.
                    int existingStack = sg.HeldThings
                        .Where(th => th.def == t.def && th != t)
                        .Sum(th => th.stackCount);

                    if (existingStack >= s.MaxStackInStockpile)
                        return false;
                }
            }

            return true;
        }
    }
}
