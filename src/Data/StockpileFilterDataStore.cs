/*
 * Keeps filter data for each storage in a static dictionary keyed by its settings owner. The UI
 * creates entries through GetOrCreate and loading puts them back through Inject. The acceptance
 * patch reads with TryGet, which never adds an entry. Inject overwrites any data already held for
 * that owner.
 */
#nullable enable
using RimWorld;
using System.Collections.Generic;
using Verse;

namespace SortingMod.Data
{
    /// <summary>Static store. Key = IStoreSettingsParent, not Map.</summary>
    public static class StockpileFilterDataStore
    {
        private static readonly Dictionary<IStoreSettingsParent, StockpileFilterData> Store
            = new Dictionary<IStoreSettingsParent, StockpileFilterData>();

        public static StockpileFilterData GetOrCreate(IStoreSettingsParent parent)
        {
            if (!Store.TryGetValue(parent, out StockpileFilterData? data))
            {
                data = new StockpileFilterData();
                Store[parent] = data;
            }
            return data;
        }

        public static bool TryGet(IStoreSettingsParent parent, out StockpileFilterData data) =>
            Store.TryGetValue(parent, out data);

        // Used by SortingMapComponent.ExposeData to restore from save
        public static void Inject(IStoreSettingsParent parent, StockpileFilterData data)
        {
            Store[parent] = data;
        }

        /// <summary>
        /// Removing an owner that has no entry does nothing.
        /// </summary>
        public static void Remove(IStoreSettingsParent parent)
        {
            Store.Remove(parent);
        }
    }
}
