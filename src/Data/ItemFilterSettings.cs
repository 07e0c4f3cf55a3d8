/*
 * Holds one filter entry, for a single item def or category, and saves it with the game through
 * IExposable. The defaults accept everything: the full hit point range, quality 0 to 6, fresh and
 * rotten both allowed, no cap and no freshness minimum.
 */
#nullable enable
using Verse;

namespace SortingMod.Data
{
    public class ItemFilterSettings : IExposable
    {
        /// <summary>
        /// Off by default; the acceptance patch only applies entries that are enabled.
        /// </summary>
        public bool  Enabled;
        public float MinHitPoints;
        public float MaxHitPoints              = 1f;
        public int   MinQuality;
        public int   MaxQuality                = 6;
        public int   MinCount;
        public int   MaxCount;
        public bool  AllowFresh                = true;
        public bool  AllowRotten               = true;

        /// <summary>
        /// Maximum units of this item allowed in the stockpile.
        /// 0 = no limit.
        /// </summary>
        public int MaxStackInStockpile;

        /// <summary>
        /// Minimum game days of freshness remaining on a non-rotten item before it
        /// is accepted by the stockpile.
        /// 0 = no spoil-day restriction.
        /// </summary>
        public float MinSpoilDays;

        public void ExposeData()
        {
            // Each default here matches the field's initializer, so a key missing from the save
            // loads back as the value a new entry would have.
            Scribe_Values.Look(ref Enabled,   "enabled",   false);
            Scribe_Values.Look(ref MinHitPoints, "minHitPoints", 0f);
            Scribe_Values.Look(ref MaxHitPoints, "maxHitPoints", 1f);
            Scribe_Values.Look(ref MinQuality,   "minQuality",   0);
            Scribe_Values.Look(ref MaxQuality,   "maxQuality",   6);
            Scribe_Values.Look(ref MinCount,     "minCount",     0);
            Scribe_Values.Look(ref MaxCount,     "maxCount",     0);
            Scribe_Values.Look(ref AllowFresh,            "allowFresh",           true);
            Scribe_Values.Look(ref AllowRotten,           "allowRotten",          true);
            Scribe_Values.Look(ref MaxStackInStockpile,   "maxStackInStockpile",  0);
            Scribe_Values.Look(ref MinSpoilDays,          "minSpoilDays",          0f);
        }
    }
}
