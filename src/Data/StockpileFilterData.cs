/*
 * Maps names to filter entries for one storage. Item defs and categories share the same
 * dictionary. GetOrCreate adds a default entry on first use, while TryGet only looks one up.
 */
#nullable enable
using System.Collections.Generic;
using Verse;

namespace SortingMod.Data
{
    /// <summary>
    /// Filter settings for one stockpile instance, keyed by def name.
    /// </summary>
    public class StockpileFilterData : IExposable
    {
        public Dictionary<string, ItemFilterSettings> Entries = new Dictionary<string, ItemFilterSettings>();

        public ItemFilterSettings GetOrCreate(string defName)
        {
            if (!Entries.TryGetValue(defName, out ItemFilterSettings? s))
            {
                s = new ItemFilterSettings();
                Entries[defName] = s;
            }
            return s;
        }

        public bool TryGet(string defName, out ItemFilterSettings? settings) =>
            Entries.TryGetValue(defName, out settings);

        public void ExposeData()
        {
            // Names are saved as plain values, and entries in full through their own ExposeData.
            Scribe_Collections.Look(ref Entries, "entries", LookMode.Value, LookMode.Deep);
        }
    }
}
