/*
 * A draggable window that edits one filter entry with separate sliders and checkboxes. The
 * constructor fetches the entry from StockpileFilterDataStore, creating it if needed, and keeps a
 * reference to it. Every control therefore writes straight into the stored settings, and changes
 * apply with no separate save step. DoWindowContents redraws all controls each frame, top to
 * bottom, through a Listing_Standard.
 */
#nullable enable
using RimWorld;
using SortingMod.Data;
using UnityEngine;
using Verse;

namespace SortingMod.UI
{
    /// <summary>
    /// Per-item filter window for Quality/HitPoints axes.
    /// </summary>
    public class ItemFilterWindow : Window
    {
        private const float WindowWidth  = 360f;
        private const float WindowHeight = 480f;
        private const float SliderHeight = 22f;
        private const float Padding      = 8f;

        private const float MaxSpoilDaysAbs = 30f;
        private const float MaxStackAbs     = 500f;

        private readonly string _displayName;
        private readonly ItemFilterSettings _settings;

        public override Vector2 InitialSize =>
            new Vector2(WindowWidth, WindowHeight);

        public ItemFilterWindow(IStoreSettingsParent storeParent, string defName, string displayName) : base(null)
        {
            _displayName = displayName;
            _settings    = StockpileFilterDataStore
                               .GetOrCreate(storeParent)
                               .GetOrCreate(defName);
            // The window can be dragged and closed with the X or by clicking outside it. It does
            // not block input to the rest of the screen.
            doCloseX              = true;
            closeOnClickedOutside = true;
            absorbInputAroundWindow = false;
            draggable             = true;
        }

        public override void DoWindowContents(Rect inRect)
        {
            Listing_Standard listing = new Listing_Standard();
            listing.Begin(inRect);

            Text.Font = GameFont.Medium;
            listing.Label(_displayName);
            Text.Font = GameFont.Small;
            listing.GapLine(6f);

            listing.CheckboxLabeled("SortingMod_EnableFineTuning".Translate(), ref _settings.Enabled);
            listing.Gap(4f);

            // While fine tuning is off, every control from here down to the reset button ignores
            // input; GUI.enabled is set back to true before the button.
            GUI.enabled = _settings.Enabled;

            // Shows the range as whole percentages: 0.25 to 1 reads as 25 and 100.
            listing.Label("SortingMod_Durability".Translate(
                Mathf.RoundToInt(_settings.MinHitPoints * 100f),
                Mathf.RoundToInt(_settings.MaxHitPoints * 100f)));
            DrawRangeSlider(listing, ref _settings.MinHitPoints, ref _settings.MaxHitPoints, 0f, 1f);
            listing.Gap(4f);

            // Quality passes through floats for the sliders and is rounded back to an int from 0
            // to 6; snapping makes each handle land on a quality level.
            float minQ = _settings.MinQuality;
            float maxQ = _settings.MaxQuality;
            string minLabel = ((QualityCategory)_settings.MinQuality).GetLabel().CapitalizeFirst();
            string maxLabel = ((QualityCategory)_settings.MaxQuality).GetLabel().CapitalizeFirst();
            listing.Label("SortingMod_Quality".Translate(minLabel, maxLabel));
            DrawRangeSlider(listing, ref minQ, ref maxQ, 0f, 6f, snap: true);
            _settings.MinQuality = Mathf.RoundToInt(minQ);
            _settings.MaxQuality = Mathf.RoundToInt(maxQ);
            listing.Gap(4f);

            // Both count sliders run from 0 to 75 in whole steps, and 0 is labeled as no limit.
            float minCount = _settings.MinCount;
            string minCountLabel = _settings.MinCount == 0 ? "SortingMod_NoLimit".Translate().ToString() : _settings.MinCount.ToString();
            listing.Label("SortingMod_MinCount".Translate(minCountLabel));
            minCount = Mathf.Round(listing.Slider(minCount, 0f, 75f));
            _settings.MinCount = (int)minCount;

            listing.Gap(2f);

            float maxCount = _settings.MaxCount;
            string maxCountLabel = _settings.MaxCount == 0 ? "SortingMod_NoLimit".Translate().ToString() : _settings.MaxCount.ToString();
            listing.Label("SortingMod_MaxCount".Translate(maxCountLabel));
            maxCount = Mathf.Round(listing.Slider(maxCount, 0f, 75f));
            _settings.MaxCount = (int)maxCount;

            listing.Gap(4f);

            listing.CheckboxLabeled("SortingMod_AllowFresh".Translate(), ref _settings.AllowFresh);
            listing.CheckboxLabeled("SortingMod_AllowRotten".Translate(), ref _settings.AllowRotten);
            listing.Gap(4f);

            // The cap slider runs from 0 to 500 and is rounded to whole units; 0 shows as no
            // limit.
            string stackLabel = _settings.MaxStackInStockpile == 0 ? "SortingMod_NoLimit".Translate().ToString() : _settings.MaxStackInStockpile.ToString();
            listing.Label("SortingMod_MaxStackInStockpile".Translate(stackLabel));
            _settings.MaxStackInStockpile = Mathf.RoundToInt(
                listing.Slider(_settings.MaxStackInStockpile, 0f, MaxStackAbs));
            listing.Gap(2f);

            string spoilLabel = _settings.MinSpoilDays <= 0 ? "SortingMod_NoLimit".Translate().ToString() : $"{_settings.MinSpoilDays:F1}";
            listing.Label("SortingMod_MinSpoilDays".Translate(spoilLabel));
            // Rounds to half days: 7.3 doubled is 14.6, which rounds to 15 and halves to 7.5.
            _settings.MinSpoilDays = Mathf.Round(listing.Slider(_settings.MinSpoilDays, 0f, MaxSpoilDaysAbs) * 2f) / 2f;

            GUI.enabled = true;
            listing.GapLine(6f);

            if (listing.ButtonText("SortingMod_ResetDefaults".Translate()))
            {
                // Defaults are copied field by field onto the existing object, because the store
                // and this window share that instance.
                var defaults = new ItemFilterSettings();
                _settings.Enabled                = defaults.Enabled;
                _settings.MinHitPoints           = defaults.MinHitPoints;
                _settings.MaxHitPoints           = defaults.MaxHitPoints;
                _settings.MinQuality             = defaults.MinQuality;
                _settings.MaxQuality             = defaults.MaxQuality;
                _settings.MinCount               = defaults.MinCount;
                _settings.MaxCount               = defaults.MaxCount;
                _settings.AllowFresh             = defaults.AllowFresh;
                _settings.AllowRotten            = defaults.AllowRotten;
                _settings.MaxStackInStockpile    = defaults.MaxStackInStockpile;
                _settings.MinSpoilDays           = defaults.MinSpoilDays;
            }

            listing.End();
        }

        /// <summary>
        /// Draws minimum and maximum as two sliders side by side. The left slider's ceiling is the
        /// current max and the right slider's floor is the new min, so min cannot pass max. For a
        /// 344-pixel row, each slider is 164 wide and the right one starts 180 in. snap then rounds
        /// both ends to whole numbers.
        /// </summary>
        private static void DrawRangeSlider(Listing_Standard listing,
            ref float min, ref float max,
            float absMin, float absMax,
            bool snap = false)
        {
            // Two narrow sliders side-by-side on the same row
            Rect rowRect = listing.GetRect(SliderHeight);
            float half   = (rowRect.width / 2f) - 8f;

            Rect leftRect  = new Rect(rowRect.x,               rowRect.y, half, SliderHeight);
            Rect rightRect = new Rect(rowRect.x + half + 16f,  rowRect.y, half, SliderHeight);

            min = GUI.HorizontalSlider(leftRect,  min, absMin, max);
            max = GUI.HorizontalSlider(rightRect, max, min,     absMax);

            if (snap)
            {
                min = Mathf.Round(min);
                max = Mathf.Round(max);
            }
        }
    }
}
