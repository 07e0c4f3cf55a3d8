/*
 * Stands in for the game's RimWorld assembly, which is not on these machines: stockpiles, their
 * storage settings and storage tab, and the quality and rot comps, with only the members that
 * src/ and the host call. The methods that the add-on patches are kept from inlining so that the
 * patches take under Mono.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public enum QualityCategory { Awful, Poor, Normal, Good, Excellent, Masterwork, Legendary }

    public static class QualityUtility
    {
        public static string GetLabel(this QualityCategory cat) => cat.ToString().ToLowerInvariant();
    }

    public struct QualityRange
    {
        public QualityCategory min, max;
        public QualityRange(QualityCategory min, QualityCategory max) { this.min = min; this.max = max; }
    }

    public enum RotStage { Fresh, Rotting, Dessicated }

    public class CompQuality : ThingComp
    {
        public QualityCategory Quality = QualityCategory.Normal;
        public override void PostExposeData() => Scribe_Values.Look(ref Quality, "quality", QualityCategory.Normal);
    }

    public class CompRottable : ThingComp
    {
        public RotStage Stage;
        public int ticksUntilRot = 600000;

        /// <summary>Nothing rots at or below freezing.</summary>
        public int TicksUntilRotAtTemp(float temp) => temp <= 0f ? int.MaxValue : ticksUntilRot;

        public override void PostExposeData()
        {
            Scribe_Values.Look(ref Stage, "stage");
            Scribe_Values.Look(ref ticksUntilRot, "ticksUntilRot", 600000);
        }
    }

    public static class SoundDefOf
    {
        public static readonly SoundDef Click = new SoundDef { defName = "Click" };
    }

    public interface IStoreSettingsParent
    {
        StorageSettings GetStoreSettings();
    }

    public interface ISlotGroupParent : IStoreSettingsParent
    {
        SlotGroup GetSlotGroup();
    }

    public class SlotGroup
    {
        public List<Thing> held = new List<Thing>();
        public IEnumerable<Thing> HeldThings => held;
    }

    /// <summary>Which defs a storage allows; a new one allows every def.</summary>
    public class ThingFilter : IExposable
    {
        private HashSet<ThingDef> allowed = new HashSet<ThingDef>(DefDatabase<ThingDef>.AllDefsListForReading);

        public bool Allows(ThingDef def) => allowed.Contains(def);

        public void SetAllow(ThingDef def, bool allow)
        {
            if (allow) allowed.Add(def);
            else allowed.Remove(def);
        }

        public void ExposeData()
        {
            List<string> names = allowed.Select(d => d.defName).ToList();
            Scribe_Collections.Look(ref names, "allowed", LookMode.Value);
            if (Scribe.mode == LoadSaveMode.LoadingVars)
                allowed = new HashSet<ThingDef>(names.Select(DefDatabase<ThingDef>.GetNamed));
        }
    }

    public class StorageSettings
    {
        public IStoreSettingsParent owner;
        public ThingFilter filter = new ThingFilter();

        public StorageSettings(IStoreSettingsParent owner) { this.owner = owner; }

        /// <summary>The game's own check: the thing's def is allowed by the filter.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AllowedToAccept(Thing t) => filter.Allows(t.def);
    }

    public class Zone_Stockpile : Zone, ISlotGroupParent
    {
        public StorageSettings settings;
        public SlotGroup slotGroup = new SlotGroup();

        public Zone_Stockpile() { settings = new StorageSettings(this); }

        public StorageSettings GetStoreSettings() => settings;
        public SlotGroup GetSlotGroup() => slotGroup;

        public override void ExposeData()
        {
            base.ExposeData();
            settings.filter.ExposeData();
            Scribe_Collections.Look(ref slotGroup.held, "things", LookMode.Deep);
        }
    }

    /// <summary>The storage tab of the selected stockpile: its filter as an item tree.</summary>
    public class ITab_Storage
    {
        public const float TabWidth = 300f;
        public object SelObject;

        protected IStoreSettingsParent SelStoreSettingsParent => SelObject as IStoreSettingsParent;

        public void TabOnGUI() => FillTab();

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void FillTab()
        {
            if (SelStoreSettingsParent == null) return;
            Listing_TreeThingFilter listing = new Listing_TreeThingFilter(SelStoreSettingsParent.GetStoreSettings().filter);
            listing.Begin(new Rect(0f, 0f, TabWidth, 2000f));
            listing.ListCategoryChildren(DefDatabase<ThingCategoryDef>.GetNamed("Root").treeNode, 0);
            listing.End();
        }
    }
}
