/*
 * Stands in for the game's core (Verse), which is not on these machines. It holds only the types and
 * members that src/ calls and that the host in Host.cs needs, written from those callers. Controls
 * record what they draw through GUI.Record and react to Event.current, as in UnityEngine.cs.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Verse
{
    public static class Log
    {
        // The game's log window shows rich text; the console drops the <color> tags.
        private static void Print(string text) => Console.WriteLine(Regex.Replace(text, "</?color[^>]*>", ""));
        public static void Message(string text) => Print(text);
        public static void Warning(string text) => Print("Warning: " + text);
        public static void Error(string text) => Print("Error: " + text);
    }

    /// <summary>The host runs the static constructor of every type with this mark once the mods are loaded.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute { }

    public class Def
    {
        public string defName, label;
    }

    public class SoundDef : Def { }

    public class ThingDef : Def
    {
        public int maxHitPoints = 100;
        public List<ThingCategoryDef> thingCategories = new List<ThingCategoryDef>();
        /// <summary>The comps each new thing of this def gets.</summary>
        public List<Type> compClasses = new List<Type>();
    }

    public class ThingCategoryDef : Def
    {
        public ThingCategoryDef parent;
        public List<ThingCategoryDef> childCategories = new List<ThingCategoryDef>();
        public List<ThingDef> childThingDefs = new List<ThingDef>();
        public readonly TreeNode_ThingCategory treeNode;
        public ThingCategoryDef() { treeNode = new TreeNode_ThingCategory(this); }
    }

    public class TreeNode_ThingCategory
    {
        public readonly ThingCategoryDef catDef;
        public TreeNode_ThingCategory(ThingCategoryDef catDef) { this.catDef = catDef; }
    }

    public static class DefDatabase<T> where T : Def
    {
        public static readonly List<T> AllDefsListForReading = new List<T>();
        /// <summary>
        /// A missing name throws here; the game's GetNamed logs an error and returns null when
        /// errorOnFail is true, and returns null silently otherwise.
        /// </summary>
        public static T GetNamed(string defName) =>
            AllDefsListForReading.Find(d => d.defName == defName) ?? throw new KeyNotFoundException("no def named " + defName);
    }

    public abstract class ThingComp
    {
        public virtual void PostExposeData() { }
    }

    public class Thing : IExposable
    {
        public ThingDef def;
        public int HitPoints;
        public int stackCount = 1;
        public float AmbientTemperature = 21f;
        public List<ThingComp> comps = new List<ThingComp>();
        public int MaxHitPoints => def.maxHitPoints;

        public Thing() { }
        public Thing(ThingDef def)
        {
            this.def = def;
            HitPoints = def.maxHitPoints;
            InitComps();
        }

        private void InitComps() => comps = def.compClasses.Select(t => (ThingComp)Activator.CreateInstance(t)).ToList();

        public T TryGetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

        public void ExposeData()
        {
            string defName = def?.defName;
            Scribe_Values.Look(ref defName, "def");
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                def = DefDatabase<ThingDef>.GetNamed(defName);
                InitComps();
            }
            Scribe_Values.Look(ref HitPoints, "hitPoints");
            Scribe_Values.Look(ref stackCount, "stackCount", 1);
            foreach (ThingComp comp in comps) comp.PostExposeData();
        }
    }

    public static class Translator
    {
        /// <summary>The Keyed strings of the loaded languages.</summary>
        public static readonly Dictionary<string, string> Keyed = new Dictionary<string, string>();

        /// <summary>A missing key gives the key back.</summary>
        public static string Translate(this string key, params object[] args) =>
            Keyed.TryGetValue(key, out string text) ? string.Format(text, args) : key;
    }

    public enum ToStringStyle { Integer, FloatOne, FloatTwo, PercentZero }

    public static class GenText
    {
        /// <summary>
        /// A null string throws here; the game's CapitalizeFirst gives null or empty input back
        /// unchanged.
        /// </summary>
        public static string CapitalizeFirst(this string s) => s.Length == 0 ? s : char.ToUpper(s[0]) + s.Substring(1);

        public static string ToStringByStyle(this float f, ToStringStyle style) =>
            style == ToStringStyle.Integer ? Mathf.RoundToInt(f).ToString()
            : style == ToStringStyle.PercentZero ? (f * 100f).ToString("F0") + "%"
            : f.ToString(style == ToStringStyle.FloatOne ? "F1" : "F2");
    }

    public struct FloatRange
    {
        public float min, max;
        public FloatRange(float min, float max) { this.min = min; this.max = max; }
    }

    public static class ContentFinder<T> where T : class
    {
        /// <summary>Finds a texture among the loaded mod's Textures/ files, else null.</summary>
        public static T Get(string itemPath, bool reportFailure = true)
        {
            // Only a .png under this mod's Textures folder is found; the game searches the loaded
            // textures of the game and of every active mod.
            bool found = File.Exists(Path.Combine(GameHost.Host.ModRoot, "Textures", itemPath + ".png"));
            if (!found && reportFailure) Log.Error("Could not load texture at " + itemPath);
            return found ? new Texture2D(itemPath) as T : null;
        }
    }

    public static class TexButton
    {
        public static readonly Texture2D Info = new Texture2D("Info");
        public static readonly Texture2D CloseXSmall = new Texture2D("CloseXSmall");
    }

    public enum GameFont { Tiny, Small, Medium }

    public static class Text
    {
        public static GameFont Font = GameFont.Small;
        public static float LineHeight => Font == GameFont.Tiny ? 18f : Font == GameFont.Small ? 20f : 26f;
    }

    public static class Mouse
    {
        public static bool IsOver(Rect rect) => rect.Contains(Event.current.mousePosition);
    }

    public static class Widgets
    {
        /// <summary>True, and the event used, when an enabled control gets a press inside its rect.</summary>
        private static bool Clicked(Rect rect)
        {
            Event e = Event.current;
            // A press inside the rect counts as the click here; the game's buttons, like Unity's
            // GUI.Button, report the click on the release over the control that was pressed.
            if (!GUI.enabled || e.type != EventType.MouseDown || !rect.Contains(e.mousePosition)) return false;
            e.Use();
            return true;
        }

        public static bool ButtonImage(Rect butRect, Texture2D tex)
        {
            GUI.Record("image", tex.name, butRect);
            return Clicked(butRect);
        }

        public static bool ButtonText(Rect rect, string label)
        {
            GUI.Record("button", label, rect);
            return Clicked(rect);
        }

        public static void CheckboxLabeled(Rect rect, string label, ref bool checkOn)
        {
            // Toggling plays no sound here; the game's checkbox plays a turned-on or turned-off
            // sound.
            if (Clicked(rect)) checkOn = !checkOn;
            GUI.Record("check", label, rect, checkOn ? "on" : "off");
        }

        /// <summary>A press or drag moves the handle nearer the pointer to it, rounded to roundTo.</summary>
        public static void FloatRange(Rect rect, int id, ref FloatRange range, float min = 0f, float max = 1f,
            string labelKey = null, ToStringStyle valueStyle = ToStringStyle.FloatTwo, float gap = 0f,
            GameFont sliderLabelFont = GameFont.Tiny, Color? sliderLabelColor = null, float roundTo = 0f)
        {
            float? v = GUI.DragValue(id, rect, min, max, range.min, range.max);
            if (v != null)
            {
                float r = roundTo > 0f ? Mathf.Round(v.Value / roundTo) * roundTo : v.Value;
                if (GUI.DraggingMax) range.max = Math.Max(r, range.min + gap);
                else range.min = Math.Min(r, range.max - gap);
            }
            string text = range.min.ToStringByStyle(valueStyle) + " - " + range.max.ToStringByStyle(valueStyle);
            GUI.Record("range", labelKey == null ? "" : labelKey.Translate(text), rect, text);
        }

        public static void QualityRange(Rect rect, int id, ref QualityRange range)
        {
            float? v = GUI.DragValue(id, rect, 0f, 6f, (float)range.min, (float)range.max);
            if (v != null)
            {
                QualityCategory q = (QualityCategory)Mathf.RoundToInt(v.Value);
                if (GUI.DraggingMax) range.max = q < range.min ? range.min : q;
                else range.min = q > range.max ? range.max : q;
            }
            GUI.Record("range", "Quality".Translate(), rect, range.min.GetLabel() + " - " + range.max.GetLabel());
        }
    }

    public abstract class Listing
    {
        private float curY;
        protected Rect listingRect;
        public float verticalSpacing = 2f;
        public float lineHeight = 20f;
        public float ColumnWidth => listingRect.width;

        public void Begin(Rect rect)
        {
            listingRect = rect;
            curY = 0f;
        }

        /// <summary>
        /// End does nothing and Begin opens no GUI group, so GetRect adds listingRect's corner and
        /// rows come out in screen coordinates; in the game Begin opens a group that End closes,
        /// and rows are relative to the listing's rect.
        /// </summary>
        public void End() { }

        public void Gap(float gapHeight = 12f) => curY += gapHeight;

        /// <summary>The next row of the given height; curY moves past it and the spacing.</summary>
        public Rect GetRect(float height)
        {
            Rect rect = new Rect(listingRect.x, listingRect.y + curY, ColumnWidth, height);
            curY += height + verticalSpacing;
            return rect;
        }
    }

    /// <summary>The item tree of a storage tab, every category open; each item row has its allow box.</summary>
    public class Listing_TreeThingFilter : Listing
    {
        private const float IndentWidth = 11f;
        private readonly ThingFilter filter;

        public Listing_TreeThingFilter(ThingFilter filter) { this.filter = filter; }

        public void ListCategoryChildren(TreeNode_ThingCategory node, int indentLevel)
        {
            foreach (ThingCategoryDef child in node.catDef.childCategories) DoCategory(child.treeNode, indentLevel);
            foreach (ThingDef def in node.catDef.childThingDefs) DoThingDef(def, indentLevel);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoCategory(TreeNode_ThingCategory node, int indentLevel)
        {
            GUI.Record("category", node.catDef.label, Row(indentLevel));
            ListCategoryChildren(node, indentLevel + 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoThingDef(ThingDef tDef, int nestLevel)
        {
            Rect row = Row(nestLevel);
            bool allowed = filter.Allows(tDef);
            Widgets.CheckboxLabeled(new Rect(row.xMax - lineHeight, row.y, lineHeight, lineHeight), tDef.label, ref allowed);
            filter.SetAllow(tDef, allowed);
        }

        private Rect Row(int indentLevel)
        {
            Rect rect = GetRect(lineHeight);
            return new Rect(rect.x + indentLevel * IndentWidth, rect.y, rect.width - indentLevel * IndentWidth, rect.height);
        }
    }

    public class Listing_Standard : Listing
    {
        public void Label(string label) => GUI.Record("label", label, GetRect(Text.LineHeight));
        public void GapLine(float gapHeight = 12f) => GUI.Record("line", "", GetRect(gapHeight));
        public void CheckboxLabeled(string label, ref bool checkOn) => Widgets.CheckboxLabeled(GetRect(Text.LineHeight), label, ref checkOn);
        public float Slider(float val, float min, float max) => GUI.HorizontalSlider(GetRect(22f), val, min, max);
        public bool ButtonText(string label) => Widgets.ButtonText(GetRect(30f), label);
    }

    public abstract class Window
    {
        public const float Margin = 18f;
        public Rect windowRect;
        public bool doCloseX, closeOnClickedOutside, absorbInputAroundWindow, draggable;
        private readonly string optionalTitle;
        private Vector2? dragFrom;

        protected Window(string optionalTitle) { this.optionalTitle = optionalTitle; }

        public virtual Vector2 InitialSize => new Vector2(500f, 500f);

        public abstract void DoWindowContents(Rect inRect);

        /// <summary>
        /// Close only takes the window off the stack; the game's Close goes through
        /// WindowStack.TryRemove, which also calls the window's PreClose and PostClose.
        /// </summary>
        public void Close() => Find.WindowStack.Windows.Remove(this);

        /// <summary>Draws the frame, the close X and the contents; a draggable window moves by its top margin.</summary>
        public void WindowOnGUI()
        {
            GUI.Record("window", optionalTitle ?? GetType().Name, windowRect);
            if (doCloseX && Widgets.ButtonImage(new Rect(windowRect.xMax - 22f, windowRect.y + 4f, 18f, 18f), TexButton.CloseXSmall))
                Close();
            DoWindowContents(new Rect(windowRect.x + Margin, windowRect.y + Margin,
                windowRect.width - 2f * Margin, windowRect.height - 2f * Margin));

            Event e = Event.current;
            if (draggable && e.type == EventType.MouseDown && new Rect(windowRect.x, windowRect.y, windowRect.width, Margin).Contains(e.mousePosition))
                dragFrom = e.mousePosition;
            else if (e.type == EventType.MouseDrag && dragFrom is Vector2 from)
            {
                windowRect.x += e.mousePosition.x - from.x;
                windowRect.y += e.mousePosition.y - from.y;
                dragFrom = e.mousePosition;
            }
            else if (e.type == EventType.MouseUp) dragFrom = null;
        }
    }

    public class WindowStack
    {
        public const float ScreenWidth = 1280f, ScreenHeight = 720f;
        /// <summary>Bottom to top.</summary>
        public readonly List<Window> Windows = new List<Window>();

        public void Add(Window window)
        {
            Vector2 size = window.InitialSize;
            window.windowRect = new Rect((ScreenWidth - size.x) / 2f, (ScreenHeight - size.y) / 2f, size.x, size.y);
            Windows.Add(window);
        }

        public Window WindowAt(Vector2 p) => Windows.LastOrDefault(w => w.windowRect.Contains(p));
    }

    public static class Find
    {
        /// <summary>
        /// A settable field here, so the host can put in a new stack for each map; in the game
        /// Find.WindowStack is a read-only property of the UI root.
        /// </summary>
        public static WindowStack WindowStack = new WindowStack();
    }

    public class ZoneManager
    {
        public List<Zone> allZones = new List<Zone>();
        public List<Zone> AllZones => allZones;
    }

    public abstract class Zone : IExposable, ILoadReferenceable
    {
        public int ID;
        public string label;

        public virtual void ExposeData()
        {
            Scribe_Values.Look(ref ID, "ID");
            Scribe_Values.Look(ref label, "label");
        }

        public string GetUniqueLoadID() => "Zone_" + ID;
    }

    public abstract class MapComponent : IExposable
    {
        public Map map;
        public MapComponent(Map map) { this.map = map; }
        public virtual void ExposeData() { }
    }

    public sealed class Map : IExposable
    {
        public ZoneManager zoneManager = new ZoneManager();
        public List<MapComponent> components = new List<MapComponent>();

        /// <summary>One of every MapComponent subclass in the given assemblies, made for this map.</summary>
        public void ConstructComponents(IEnumerable<Assembly> assemblies)
        {
            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()))
                if (type.IsSubclassOf(typeof(MapComponent)) && !type.IsAbstract)
                    components.Add((MapComponent)Activator.CreateInstance(type, this));
        }

        public void ExposeData()
        {
            Scribe_Collections.Look(ref zoneManager.allZones, "zones", LookMode.Deep);
            if (!Scribe.EnterNode("components")) return;
            foreach (MapComponent component in components)
            {
                if (!Scribe.EnterNode(component.GetType().FullName)) continue;
                component.ExposeData();
                Scribe.ExitNode();
            }
            Scribe.ExitNode();
        }
    }
}

namespace Verse.Sound
{
    public static class SoundStarter
    {
        /// <summary>No speakers here: the sound is recorded among the drawn lines.</summary>
        public static void PlayOneShotOnCamera(this SoundDef soundDef) => GUI.Drawn.Add("sound " + soundDef.defName);
    }
}
