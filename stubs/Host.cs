/*
 * Stands in for the game as the host program, which is not on these machines. It loads the mod folder
 * as the game does (About.xml, the English Keyed strings, Assemblies/*.dll, then the static
 * constructors marked [StaticConstructorOnStartup]), builds one small map, and reads typed commands
 * from stdin, one per line; the README lists them. Input reaches the storage tab and the windows as
 * Event.current, one frame per mouse event, and each printed screen is one more frame's drawn lines.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using UnityEngine;
using Verse;

namespace GameHost
{
    public static class Host
    {
        public static string ModRoot = ".";
        /// <summary>The mod's loaded assemblies.</summary>
        public static readonly List<Assembly> Assemblies = new List<Assembly>();
        public static Map CurrentMap;

        private static readonly ITab_Storage Tab = new ITab_Storage();
        private static Thing made;
        private static Vector2 mouse;
        private static List<string> tabLines = new List<string>(), windowLines = new List<string>();

        public static void Main(string[] args)
        {
            LoadMod(args.Length > 0 ? args[0] : ".");
            NewMap();
            string line;
            while ((line = Console.ReadLine()) != null)
                Console.Write(Run(line));
        }

        public static void LoadMod(string root)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            ModRoot = root;
            XmlElement about = ReadXml(Path.Combine(root, "About", "About.xml"));
            Console.WriteLine($"Loading mod {about["name"]?.InnerText} ({about["packageId"]?.InnerText})");
            // Only the English Keyed files are read, whatever language is chosen; the game reads
            // the Keyed strings of the active language.
            foreach (string file in Directory.GetFiles(Path.Combine(root, "Languages", "English", "Keyed"), "*.xml"))
                foreach (XmlElement entry in ReadXml(file).ChildNodes.OfType<XmlElement>())
                    Translator.Keyed[entry.Name] = entry.InnerText;

            // Loaded by name, so that a copy the domain already binds to (a test's) is the one used.
            foreach (string dll in Directory.GetFiles(Path.Combine(root, "Assemblies"), "*.dll"))
                Assemblies.Add(Assembly.Load(AssemblyName.GetAssemblyName(dll)));

            // The categories and item defs are made in code below, and the mod's own Defs folder
            // is not read; the game loads its defs from the Defs XML of the game and of each
            // active mod before it runs these static constructors.
            BuildDefs();
            foreach (Type type in Assemblies.SelectMany(Types))
                if (type.IsDefined(typeof(StaticConstructorOnStartupAttribute), false))
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        private static XmlElement ReadXml(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc.DocumentElement;
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        private static void BuildDefs()
        {
            ThingCategoryDef root = Category("Root", null), foods = Category("Foods", root), raw = Category("FoodRaw", foods);
            ThingCategoryDef weapons = Category("Weapons", root), resources = Category("ResourcesRaw", root);
            Item("RawPotatoes", raw, typeof(CompRottable));
            Item("Meat_Cow", raw, typeof(CompRottable));
            Item("MealSimple", foods, typeof(CompRottable));
            Item("Gun_Revolver", weapons, typeof(CompQuality));
            Item("Steel", resources);
        }

        private static ThingCategoryDef Category(string defName, ThingCategoryDef parent)
        {
            ThingCategoryDef def = new ThingCategoryDef { defName = defName, label = defName, parent = parent };
            parent?.childCategories.Add(def);
            DefDatabase<ThingCategoryDef>.AllDefsListForReading.Add(def);
            return def;
        }

        private static void Item(string defName, ThingCategoryDef category, params Type[] comps)
        {
            ThingDef def = new ThingDef { defName = defName, label = defName, compClasses = comps.ToList() };
            def.thingCategories.Add(category);
            category.childThingDefs.Add(def);
            DefDatabase<ThingDef>.AllDefsListForReading.Add(def);
        }

        /// <summary>A fresh map with two empty stockpiles, its components made as the game makes them.</summary>
        public static void NewMap()
        {
            CurrentMap = MakeMap();
            for (int i = 1; i <= 2; i++)
                CurrentMap.zoneManager.allZones.Add(new Zone_Stockpile { ID = i, label = "Stockpile" + i });
        }

        private static Map MakeMap()
        {
            Map map = new Map();
            map.ConstructComponents(Assemblies);
            Tab.SelObject = null;
            Find.WindowStack = new WindowStack();
            return map;
        }

        private static Zone_Stockpile Selected =>
            Tab.SelObject as Zone_Stockpile ?? throw new InvalidOperationException("select a stockpile first");

        public static string Run(string line)
        {
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return "";
            try
            {
                switch (w[0])
                {
                    case "list": return List();
                    case "select":
                        Tab.SelObject = CurrentMap.zoneManager.AllZones.OfType<Zone_Stockpile>().Single(z => z.label == w[1]);
                        return Screen(true, false);
                    case "tab": return Screen(true, false);
                    case "windows": return Screen(false, true);
                    case "click": return Input(Point(w, 1), Point(w, 1), 0);
                    case "rclick": return Input(Point(w, 1), Point(w, 1), 1);
                    case "drag": return Input(Point(w, 1), Point(w, 3), 0);
                    case "close":
                        Find.WindowStack.Windows.Last().Close();
                        return Screen(false, true);
                    case "make":
                        made = Make(w);
                        return "made " + Describe(made) + "\n";
                    case "accepts":
                        return (Selected.settings.AllowedToAccept(made ?? throw new InvalidOperationException("make a thing first"))
                            ? "accepted" : "refused") + "\n";
                    case "store":
                        // The stored thing stays the current one, so `accepts` re-checks it as the game does.
                        Selected.slotGroup.held.Add(made ?? throw new InvalidOperationException("make a thing first"));
                        return $"{Selected.label} holds {string.Join(", ", Selected.slotGroup.held.Select(Describe))}\n";
                    case "save":
                        Scribe.SaveToFile(w[1], CurrentMap);
                        return "saved " + w[1] + "\n";
                    case "load":
                        CurrentMap = MakeMap();
                        Scribe.LoadFromFile(w[1], CurrentMap);
                        return "loaded " + w[1] + "\n" + List();
                    default: return "unknown command " + w[0] + "\n";
                }
            }
            catch (Exception e) { return "error: " + e.Message + "\n"; }
        }

        private static Vector2 Point(string[] w, int i) => new Vector2(float.Parse(w[i]), float.Parse(w[i + 1]));

        private static string List()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Zone_Stockpile zone in CurrentMap.zoneManager.AllZones.OfType<Zone_Stockpile>())
                sb.AppendLine($"zone {zone.label} holds {zone.slotGroup.held.Count} things");
            foreach (ThingCategoryDef cat in DefDatabase<ThingCategoryDef>.AllDefsListForReading)
                sb.AppendLine($"category {cat.defName} in {cat.parent?.defName ?? "-"}");
            foreach (ThingDef def in DefDatabase<ThingDef>.AllDefsListForReading)
                sb.AppendLine($"def {def.defName} in {def.thingCategories[0].defName} {string.Join(" ", def.compClasses.Select(c => c.Name))}");
            foreach (MapComponent component in CurrentMap.components)
                sb.AppendLine("component " + component.GetType().FullName);
            return sb.ToString();
        }

        /// <summary>make DEF [hp=N] [quality=NAME] [rot=Fresh|Rotting|Dessicated] [ticks=N] [count=N]</summary>
        private static Thing Make(string[] w)
        {
            Thing thing = new Thing(DefDatabase<ThingDef>.GetNamed(w[1]));
            foreach (string[] kv in w.Skip(2).Select(o => o.Split('=')))
            {
                switch (kv[0])
                {
                    case "hp": thing.HitPoints = int.Parse(kv[1]); break;
                    case "count": thing.stackCount = int.Parse(kv[1]); break;
                    case "quality": Comp<CompQuality>(thing).Quality = (QualityCategory)Enum.Parse(typeof(QualityCategory), kv[1], true); break;
                    case "rot": Comp<CompRottable>(thing).Stage = (RotStage)Enum.Parse(typeof(RotStage), kv[1], true); break;
                    case "ticks": Comp<CompRottable>(thing).ticksUntilRot = int.Parse(kv[1]); break;
                    default: throw new ArgumentException("unknown option " + kv[0]);
                }
            }
            return thing;
        }

        private static T Comp<T>(Thing thing) where T : ThingComp =>
            thing.TryGetComp<T>() ?? throw new ArgumentException($"{thing.def.defName} has no {typeof(T).Name}");

        private static string Describe(Thing t)
        {
            CompQuality quality = t.TryGetComp<CompQuality>();
            CompRottable rot = t.TryGetComp<CompRottable>();
            return $"{t.def.defName} x{t.stackCount} hp={t.HitPoints}/{t.MaxHitPoints}"
                + (quality == null ? "" : " quality=" + quality.Quality.GetLabel())
                + (rot == null ? "" : $" rot={rot.Stage} ticks={rot.ticksUntilRot}");
        }

        /// <summary>
        /// A press at from, a drag to to when they differ, and a release. They reach the topmost
        /// window under from, else the storage tab unless a window absorbs the input around it; a
        /// press outside a window that closes on such a press closes it.
        /// </summary>
        private static string Input(Vector2 from, Vector2 to, int button)
        {
            Window target = Find.WindowStack.WindowAt(from);
            Find.WindowStack.Windows.RemoveAll(win => win.closeOnClickedOutside && !win.windowRect.Contains(from));
            string heard = "";
            if (target != null || !Find.WindowStack.Windows.Any(win => win.absorbInputAroundWindow))
            {
                Frame(EventType.MouseDown, from, button, target);
                heard = string.Concat(tabLines.Concat(windowLines).Where(l => l.StartsWith("sound ")).Select(l => l + "\n"));
                if (!from.Equals(to)) Frame(EventType.MouseDrag, to, button, target);
                Frame(EventType.MouseUp, to, button, target);
            }
            mouse = to;
            return heard + Screen(true, true);
        }

        /// <summary>Draws the tab and then each window, bottom to top; the mouse event reaches only target (null: the tab).</summary>
        private static void Frame(EventType type, Vector2 pos, int button, Window target)
        {
            Event.current = new Event { type = target == null || type == EventType.Repaint ? type : EventType.Ignore, mousePosition = pos, button = button };
            GUI.Drawn.Clear();
            Tab.TabOnGUI();
            tabLines = GUI.Drawn.ToList();
            GUI.Drawn.Clear();
            foreach (Window window in Find.WindowStack.Windows.ToList())
            {
                Event.current = new Event { type = window == target || type == EventType.Repaint ? type : EventType.Ignore, mousePosition = pos, button = button };
                window.WindowOnGUI();
            }
            windowLines = GUI.Drawn.ToList();
        }

        private static string Screen(bool showTab, bool showWindows)
        {
            Frame(EventType.Repaint, mouse, 0, null);
            IEnumerable<string> lines = Enumerable.Empty<string>();
            if (showTab) lines = lines.Append(Tab.SelObject is Zone zone ? "storage tab of " + zone.label : "no stockpile selected").Concat(tabLines);
            if (showWindows) lines = lines.Concat(windowLines);
            return string.Concat(lines.Select(l => l + "\n"));
        }
    }
}
