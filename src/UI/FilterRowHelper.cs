/*
 * Draws a gear button on rows of the storage tab's item tree. Under the one row whose gear is
 * open, it also draws an inline panel that edits that row's filter entry. The row patches pass in
 * the row's Y. An open panel is drawn at the listing's current position, and the listing's private
 * curY is then pushed down so later rows land below it. A single static key records the open row,
 * so opening one panel closes any other. The panel edits the stored entry directly, so changes
 * take effect at once.
 */
#nullable enable
using RimWorld;
using SortingMod.Data;
using System.Reflection;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace SortingMod.UI
{
    /// <summary>
    /// Static state and helpers for the inline expandable filter rows.
    /// Initializes GearTex safely via ContentFinder, falling back to
    /// TexButton.Info if the texture is not found.
    /// </summary>
    [StaticConstructorOnStartup]
    public static class FilterRowHelper
    {
        // ── Reflection: Listing.curY ──────────────────────────────────────────
        private static readonly FieldInfo? CurYField =
            typeof(Listing).GetField("curY", BindingFlags.NonPublic | BindingFlags.Instance);

        // ── Gear icon texture ─────────────────────────────────────────────────
        // If the texture is not found, falls back to TexButton.Info
        // so the mod never crashes on a missing texture.
        private static readonly Texture2D GearTex =
            ContentFinder<Texture2D>.Get("UI/Buttons/OpenSpecificTab", reportFailure: false)
            ?? TexButton.Info;

        // ── Layout constants ──────────────────────────────────────────────────
        private const float BtnSize    = 16f;
        private const float SliderH    = 32f;
        private const float CheckH     = 24f;
        private const float Pad        = 6f;
        private const float RowGap     = 2f;
        private const float NestIndentW = 11f;

        private const float MaxSpoilDaysAbs = 30f;
        private const float MaxStackAbs     = 500f;

        // ── Public state ──────────────────────────────────────────────────────
        public static string? ExpandedKey { get; set; }
        /// <summary>
        /// Set while the storage tab is drawing and cleared after it; while it is null, rows get no
        /// gear.
        /// </summary>
        public static IStoreSettingsParent? CurrentStoreParent { get; set; }

        /// <summary>
        /// Must match the rows that DrawInlinePanel stacks: 2 pads (12) + 3 checkboxes (72) + 4
        /// sliders (128) + 6 gaps (12) = 224 pixels.
        /// </summary>
        private static float PanelHeight =>
            Pad + CheckH + RowGap + SliderH + RowGap + SliderH + RowGap + CheckH + RowGap + CheckH + RowGap + SliderH + RowGap + SliderH + Pad;

        // ── Public helpers (used by Harmony patches) ──────────────────────────
        public static float GetCurY(Listing listing) =>
            (float)(CurYField?.GetValue(listing) ?? 0f);

        /// <summary>
        /// curY is private in Listing, so it is accessed by reflection; if the field is missing,
        /// reads give 0 and writes do nothing.
        /// </summary>
        private static void SetCurY(Listing listing, float y) =>
            CurYField?.SetValue(listing, y);

        /// <summary>
        /// Joins the parent's hash code with the def name, e.g. "12345_Steel"; a null parent gives
        /// "_Steel".
        /// </summary>
        private static string MakeKey(IStoreSettingsParent? parent, string defName) =>
            $"{parent?.GetHashCode()}_{defName}";

        public static bool IsExpanded(IStoreSettingsParent parent, string defName) =>
            ExpandedKey == MakeKey(parent, defName);

        // ── Gear button ───────────────────────────────────────────────────────
        public static void DrawGearButton(
            Listing_TreeThingFilter listing,
            float rowY,
            int nestLevel,
            string defName,
            IStoreSettingsParent storeParent)
        {
            float colW     = listing.ColumnWidth;
            float lineH    = listing.lineHeight;
            float indentX  = nestLevel * NestIndentW;

            // The button sits 42 pixels in from the column's right edge and is centered vertically
            // in the row; with a 20-pixel line it starts 2 pixels below rowY.
            Rect btnRect = new Rect(
                colW - BtnSize - 26f,
                rowY + (lineH - BtnSize) * 0.5f,
                BtnSize, BtnSize);

            string key  = MakeKey(storeParent, defName);
            bool   open = ExpandedKey == key;

            // The icon is dimmed to 40% alpha unless its panel is open or the pointer is over it.
            GUI.color = open || Mouse.IsOver(btnRect)
                ? Color.white
                : new Color(1f, 1f, 1f, 0.4f);

            if (Widgets.ButtonImage(btnRect, GearTex))
            {
                SoundDefOf.Click.PlayOneShotOnCamera();
                // A right-click opens this row's rule in the filter window instead.
                if (Event.current.button == 1)
                    Find.WindowStack.Add(new ItemFilterWindow(storeParent, defName, defName));
                else
                {
                    // Clicking the open row's gear closes its panel; clicking any other gear replaces
                    // the key, which closes the previous panel.
                    ExpandedKey = open ? null : key;
                    open = ExpandedKey == key;
                }
            }

            GUI.color = Color.white;

            if (!open) return;

            // The panel starts at the listing's current Y. curY then skips the panel plus a
            // 4-pixel margin, 228 pixels in all.
            float panelY = GetCurY(listing);
            DrawInlinePanel(panelY, indentX, colW, storeParent, defName);
            SetCurY(listing, panelY + PanelHeight + 4f);
        }

        // ── Inline panel ──────────────────────────────────────────────────────
        private static void DrawInlinePanel(
            float panelY, float indentX, float colWidth,
            IStoreSettingsParent storeParent, string defName)
        {
            // GetOrCreate adds an entry the first time a panel opens; a new entry starts disabled,
            // so it changes nothing until advanced mode is ticked.
            ItemFilterSettings s = StockpileFilterDataStore
                .GetOrCreate(storeParent)
                .GetOrCreate(defName);

            float x  = indentX + Pad;
            float w  = colWidth - indentX - Pad * 2f;
            float cy = panelY + Pad;

            Text.Font = GameFont.Small;
            Widgets.CheckboxLabeled(
                new Rect(x, cy, w, CheckH),
                "SortingMod_AdvancedMode".Translate(),
                ref s.Enabled);
            cy += CheckH + RowGap;

            // With advanced mode off, the remaining rows are drawn at half alpha, but their values
            // are still read back and stored.
            if (!s.Enabled)
                GUI.color = new Color(1f, 1f, 1f, 0.5f);

            FloatRange hpRange = new FloatRange(s.MinHitPoints, s.MaxHitPoints);
            // Each slider has its own fixed control id so their drag states stay apart. Hit points
            // are a 0 to 1 fraction, shown as a percent and stepped by 0.01.
            Widgets.FloatRange(
                new Rect(x, cy, w, SliderH), 1983741, ref hpRange,
                0f, 1f, "HitPoints",
                ToStringStyle.PercentZero,
                0f, GameFont.Small, null, 0.01f);
            s.MinHitPoints = hpRange.min;
            s.MaxHitPoints = hpRange.max;
            cy += SliderH + RowGap;

            QualityRange qualRange = new QualityRange(
                (QualityCategory)s.MinQuality,
                (QualityCategory)s.MaxQuality);
            Widgets.QualityRange(new Rect(x, cy, w, SliderH), 1983742, ref qualRange);
            s.MinQuality = (int)qualRange.min;
            s.MaxQuality = (int)qualRange.max;
            cy += SliderH + RowGap;

            Widgets.CheckboxLabeled(
                new Rect(x, cy, w, CheckH),
                "SortingMod_AllowFresh".Translate(),
                ref s.AllowFresh);
            cy += CheckH + RowGap;

            Widgets.CheckboxLabeled(
                new Rect(x, cy, w, CheckH),
                "SortingMod_AllowRotten".Translate(),
                ref s.AllowRotten);
            cy += CheckH + RowGap;

            // The lower end is reset to 0 every frame, so only the upper handle counts; it is
            // rounded to whole units (123.6 becomes 124), and 0 means no cap.
            FloatRange stackRange = new FloatRange(0f, s.MaxStackInStockpile);
            Widgets.FloatRange(
                new Rect(x, cy, w, SliderH), 1983743, ref stackRange,
                0f, MaxStackAbs,
                "SortingMod_MaxStackInStockpile",
                ToStringStyle.Integer, 0f, GameFont.Small, null, 1f);
            s.MaxStackInStockpile = Mathf.RoundToInt(stackRange.max);
            cy += SliderH + RowGap;

            // Here the upper end is held at 30 and only the lower handle is kept, in half-day
            // steps.
            FloatRange spoilRange = new FloatRange(s.MinSpoilDays, MaxSpoilDaysAbs);
            Widgets.FloatRange(
                new Rect(x, cy, w, SliderH), 1983744, ref spoilRange,
                0f, MaxSpoilDaysAbs,
                "SortingMod_MinSpoilDays",
                ToStringStyle.FloatOne, 0f, GameFont.Small, null, 0.5f);
            s.MinSpoilDays = spoilRange.min;

            GUI.color = Color.white;
            Text.Font = GameFont.Small;
        }
    }
}
