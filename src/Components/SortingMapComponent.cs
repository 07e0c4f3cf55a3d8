/*
 * Writes this map's filter data into the save and puts it back into StockpileFilterDataStore on
 * load. Stockpiles go into one list as references, with their data in a second list at the same
 * index. Saving first refills both lists from the store. Loading injects the pairs once references
 * have been resolved.
 */
#nullable enable
using RimWorld;
using SortingMod.Data;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace SortingMod.Components
{
    // Saves the per-stockpile filter data as two parallel lists:
    // stockpile references and their filter data.
    public class SortingMapComponent : MapComponent
    {
        private List<Zone_Stockpile> _stockpiles = new List<Zone_Stockpile>();
        private List<StockpileFilterData> _datalist = new List<StockpileFilterData>();

        public SortingMapComponent(Map map) : base(map) { }

        public override void ExposeData()
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                // Collect from store just before writing — data may have been
                // modified in UI since load.
                CollectFromStore();
            }

            base.ExposeData();

            // Stockpiles are already saved by the engine, so only references are written.
            Scribe_Collections.Look(ref _stockpiles, "stockpiles", LookMode.Reference);
            Scribe_Collections.Look(ref _datalist, "filterData", LookMode.Deep);

            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                // Restore to store immediately after load completes.
                RestoreToStore();
            }
        }

        private void RestoreToStore()
        {
            // Both lists must be populated and matching in length
            if (_stockpiles == null || _datalist == null) return;

            // Stops at the shorter list and skips any pair with a null side, such as a reference
            // that could not be resolved.
            for (int i = 0; i < _stockpiles.Count && i < _datalist.Count; i++)
            {
                if (_stockpiles[i] != null && _datalist[i] != null)
                {
                    StockpileFilterDataStore.Inject(_stockpiles[i], _datalist[i]);
                }
            }
        }

        public void CollectFromStore()
        {
            _stockpiles.Clear();
            _datalist.Clear();

            // Keeps only this map's Zone_Stockpile zones that have a store entry, adding each to
            // both lists together so the indices stay paired.
            foreach (Zone zone in map.zoneManager.AllZones)
            {
                if (zone is Zone_Stockpile sp &&
                    StockpileFilterDataStore.TryGet(sp, out StockpileFilterData data))
                {
                    _stockpiles.Add(sp);
                    _datalist.Add(data);
                }
            }
        }
    }
}
