/*
 * Stands in for the game's save system (Verse's Scribe), which is not on these machines. A save is
 * an XML file. Saving walks ExposeData once; loading walks it three times, as LoadingVars (objects
 * made and values read), ResolvingCrossRefs (references found by their unique load id) and
 * PostLoadInit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Verse
{
    public enum LoadSaveMode { Inactive, Saving, LoadingVars, ResolvingCrossRefs, PostLoadInit }

    public enum LookMode { Undefined, Value, Deep, Reference }

    public interface IExposable
    {
        void ExposeData();
    }

    public interface ILoadReferenceable
    {
        string GetUniqueLoadID();
    }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static XmlElement node;
        /// <summary>What LoadingVars made that can be referred to, by unique load id.</summary>
        internal static readonly Dictionary<string, ILoadReferenceable> loaded = new Dictionary<string, ILoadReferenceable>();

        public static void SaveToFile(string path, IExposable root)
        {
            XmlDocument doc = new XmlDocument();
            node = (XmlElement)doc.AppendChild(doc.CreateElement("savegame"));
            mode = LoadSaveMode.Saving;
            try { root.ExposeData(); }
            finally { mode = LoadSaveMode.Inactive; }
            doc.Save(path);
        }

        public static void LoadFromFile(string path, IExposable root)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            loaded.Clear();
            try
            {
                foreach (LoadSaveMode phase in new[] { LoadSaveMode.LoadingVars, LoadSaveMode.ResolvingCrossRefs, LoadSaveMode.PostLoadInit })
                {
                    mode = phase;
                    node = doc.DocumentElement;
                    root.ExposeData();
                }
            }
            finally { mode = LoadSaveMode.Inactive; }
        }

        /// <summary>Saving makes the child node; loading enters it, or gives false where it is missing.</summary>
        public static bool EnterNode(string name)
        {
            XmlElement child = mode == LoadSaveMode.Saving
                ? (XmlElement)node.AppendChild(node.OwnerDocument.CreateElement(name))
                : node[name];
            if (child == null) return false;
            node = child;
            return true;
        }

        public static void ExitNode() => node = (XmlElement)node.ParentNode;

        internal static string Format(object value) =>
            value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);

        internal static object Parse(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    public static class Scribe_Values
    {
        /// <summary>A key missing from the save loads as defaultValue.</summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            // A value is written even when it equals defaultValue; the game's Scribe_Values.Look
            // skips such a value on save unless forceSave is set, which loads back the same
            // because a missing key gives defaultValue.
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.EnterNode(label);
                Scribe.node.InnerText = Scribe.Format(value);
                Scribe.ExitNode();
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XmlElement element = Scribe.node[label];
                value = element == null ? defaultValue : (T)Scribe.Parse(element.InnerText, typeof(T));
            }
        }
    }

    public static class Scribe_Collections
    {
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode)
        {
            // A null list writes no node and so loads back as null; the game writes the node with
            // an IsNull attribute instead.
            if (Scribe.mode == LoadSaveMode.Saving && list == null) return;
            if (!Scribe.EnterNode(label))
            {
                if (Scribe.mode == LoadSaveMode.LoadingVars) list = null;
                return;
            }
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                foreach (T item in list)
                {
                    Scribe.EnterNode("li");
                    if (lookMode == LookMode.Deep)
                    {
                        Scribe.node.SetAttribute("Class", item.GetType().FullName);
                        ((IExposable)item).ExposeData();
                    }
                    else
                        Scribe.node.InnerText = lookMode == LookMode.Reference
                            ? ((ILoadReferenceable)item).GetUniqueLoadID()
                            : Scribe.Format(item);
                    Scribe.ExitNode();
                }
                Scribe.ExitNode();
                return;
            }
            XmlElement[] items = Scribe.node.ChildNodes.OfType<XmlElement>().ToArray();
            if (Scribe.mode == LoadSaveMode.LoadingVars) list = new List<T>();
            for (int i = 0; i < items.Length; i++)
            {
                Scribe.node = items[i];
                if (lookMode == LookMode.Deep)
                {
                    if (Scribe.mode == LoadSaveMode.LoadingVars)
                        list.Add((T)Activator.CreateInstance(FindType(items[i].GetAttribute("Class")) ?? typeof(T)));
                    ((IExposable)list[i]).ExposeData();
                    if (Scribe.mode == LoadSaveMode.LoadingVars && list[i] is ILoadReferenceable referenceable)
                        Scribe.loaded[referenceable.GetUniqueLoadID()] = referenceable;
                }
                else if (lookMode == LookMode.Reference && Scribe.mode == LoadSaveMode.ResolvingCrossRefs)
                {
                    Scribe.loaded.TryGetValue(items[i].InnerText, out ILoadReferenceable target);
                    list.Add((T)target);
                }
                else if (lookMode == LookMode.Value && Scribe.mode == LoadSaveMode.LoadingVars)
                    list.Add((T)Scribe.Parse(items[i].InnerText, typeof(T)));
                Scribe.ExitNode();
            }
            Scribe.ExitNode();
        }

        /// <summary>Saved as two lists, keys and values, at the same indices.</summary>
        public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode, LookMode valueLookMode)
        {
            if (Scribe.mode == LoadSaveMode.Saving && dict == null) return;
            if (!Scribe.EnterNode(label))
            {
                if (Scribe.mode == LoadSaveMode.LoadingVars) dict = null;
                return;
            }
            List<K> keys = dict?.Keys.ToList();
            List<V> values = dict?.Values.ToList();
            Look(ref keys, "keys", keyLookMode);
            Look(ref values, "values", valueLookMode);
            if (Scribe.mode == LoadSaveMode.LoadingVars)
                dict = keys.Zip(values, (k, v) => new KeyValuePair<K, V>(k, v)).ToDictionary(p => p.Key, p => p.Value);
            Scribe.ExitNode();
        }

        private static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
    }
}
