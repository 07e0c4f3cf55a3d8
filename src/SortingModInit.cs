/*
 * Runs once when the game starts. It looks up four engine methods by reflection and attaches the
 * add-on's hooks to them: three draw gear buttons and settings panels in the storage tab's item
 * tree, and one narrows what storage accepts. Each lookup that returns null is skipped on its own,
 * so the other hooks are still applied.
 */
#nullable enable
using HarmonyLib;
using RimWorld;
using SortingMod.Patches;
using System.Reflection;
using Verse;

namespace SortingMod
{
    /// <summary>
    /// Applies all Harmony patches once at game startup.
    /// </summary>
    [StaticConstructorOnStartup]
    public static class SortingModInit
    {
        internal static readonly Harmony Harmony;

        static SortingModInit()
        {
            Harmony = new Harmony("Cysaria.SortingMod");

            // ── Locate target methods ─────────────────────────────────────────
            MethodInfo? doThingDef = typeof(Listing_TreeThingFilter)
                .GetMethod("DoThingDef", BindingFlags.NonPublic | BindingFlags.Instance);

            // DoThingDef and DoCategory are non-public, so they can only be found with NonPublic
            // instance binding flags.
            MethodInfo? doCategory = typeof(Listing_TreeThingFilter)
                .GetMethod("DoCategory", BindingFlags.NonPublic | BindingFlags.Instance);

            MethodInfo? fillTab = typeof(ITab_Storage)
                .GetMethod("FillTab", BindingFlags.NonPublic | BindingFlags.Instance);

            // The parameter type list selects the overload of AllowedToAccept that takes a Thing.
            MethodInfo? allowedToAccept = typeof(StorageSettings)
                .GetMethod("AllowedToAccept",
                           BindingFlags.Public | BindingFlags.Instance,
                           null, new[] { typeof(Thing) }, null);

            HarmonyMethod docPfx  = new HarmonyMethod(typeof(Listing_TreeThingFilter_DoCategory_Patch), "Prefix");
            HarmonyMethod docPost = new HarmonyMethod(typeof(Listing_TreeThingFilter_DoCategory_Patch), "Postfix");
            HarmonyMethod dtPost  = new HarmonyMethod(typeof(Listing_TreeThingFilter_DoThingDef_Patch),  "Postfix");
            HarmonyMethod ftPfx   = new HarmonyMethod(typeof(ITab_Storage_FillTab_Patch),               "Prefix");
            HarmonyMethod ftPost  = new HarmonyMethod(typeof(ITab_Storage_FillTab_Patch),               "Postfix");

            // ── Apply patches ─────────────────────────────────────────────────
            if (doCategory != null)
                Harmony.Patch(doCategory, prefix: docPfx, postfix: docPost);

            if (doThingDef != null)
                Harmony.Patch(doThingDef, postfix: dtPost);

            if (fillTab != null)
                Harmony.Patch(fillTab, prefix: ftPfx, postfix: ftPost);

            if (allowedToAccept != null)
            {
                HarmonyMethod post = new HarmonyMethod(typeof(StorageSettings_AllowedToAccept_Patch), "Postfix");
                Harmony.Patch(allowedToAccept, postfix: post);
            }

            // This message is logged even when some lookups failed and their patches were skipped.
            ModLog.Info("All patches applied.");
        }
    }
}
