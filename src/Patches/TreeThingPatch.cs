/*
 * Adds gear buttons to the storage tab's item tree. The FillTab hooks record which storage is
 * shown for the length of one tab draw. The row hooks act only while it is set, so tree filters
 * drawn elsewhere are left alone. Item rows and category rows each pass their own start Y to
 * FilterRowHelper.DrawGearButton, which may also push later rows down for an open panel.
 */
#nullable enable
using HarmonyLib;
using RimWorld;
using SortingMod.UI;
using System.Collections.Generic;
using System.Reflection;
using Verse;

namespace SortingMod.Patches
{
    // ── SelStoreSettingsParent context tracker ────────────────────────────────
    //
    // ITab_Storage.FillTab() runs once per frame while the panel is open.
    // We capture the active IStoreSettingsParent here and clear it afterward,
    // giving the row-drawing patches a safe, null-guarded way to find the
    // correct per-stockpile filter data.

    [HarmonyPatch(typeof(ITab_Storage), "FillTab")]
    public static class ITab_Storage_FillTab_Patch
    {
        /// <summary>
        /// Looked up with both public and non-public flags; if the property is not found, the
        /// parent stays null and no gears are drawn.
        /// </summary>
        private static readonly PropertyInfo? SelStoreParentProp =
            typeof(ITab_Storage).GetProperty("SelStoreSettingsParent",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        private static void Prefix(ITab_Storage __instance)
        {
            FilterRowHelper.CurrentStoreParent =
                SelStoreParentProp?.GetValue(__instance) as IStoreSettingsParent;
        }

        private static void Postfix()
        {
            // Cleared so that row drawing outside this tab finds no storage.
            FilterRowHelper.CurrentStoreParent = null;
        }
    }

    // ── DoThingDef postfix — gear on leaf (non-category) rows ─────────────────

    [HarmonyPatch]
    public static class Listing_TreeThingFilter_DoThingDef_Patch
    {
        private static MethodBase TargetMethod() =>
            typeof(Listing_TreeThingFilter)
                .GetMethod("DoThingDef", BindingFlags.NonPublic | BindingFlags.Instance)!;

        /// <summary>
        /// Reconstructs the start Y of the row just drawn by reading the listing's
        /// curY and subtracting lineHeight + verticalSpacing (the single-row advance).
        /// </summary>
        private static void Postfix(Listing_TreeThingFilter __instance,
            ThingDef tDef, int nestLevel)
        {
            if (FilterRowHelper.CurrentStoreParent == null) return;

            // Example: with curY at 120 after the row, lineHeight 20 and spacing 2, the row starts
            // at 98.
            float rowY = FilterRowHelper.GetCurY(__instance)
                       - __instance.lineHeight
                       - __instance.verticalSpacing;

            FilterRowHelper.DrawGearButton(__instance, rowY, nestLevel,
                tDef.defName, FilterRowHelper.CurrentStoreParent);
        }
    }

    // ── DoCategory prefix + postfix — gear on category rows ───────────────────
    //
    // Prefix captures the cat-row base Y before the row is drawn; the postfix
    // draws the gear button at that Y.

    [HarmonyPatch]
    public static class Listing_TreeThingFilter_DoCategory_Patch
    {
        private static MethodBase TargetMethod() =>
            typeof(Listing_TreeThingFilter)
                .GetMethod("DoCategory", BindingFlags.NonPublic | BindingFlags.Instance)!;

        // Per-instance stack of (catRowY, indentLevel) saved by the prefix
        // so the postfix can use them. A stack is required because DoCategory is
        // recursive — child categories are processed before
        // the outer DoCategory postfix fires.
        private static readonly Dictionary<Listing_TreeThingFilter,
            Stack<(float catRowY, int indentLevel)>> SavedState
            = new Dictionary<Listing_TreeThingFilter,
                Stack<(float, int)>>();

        private static void Prefix(Listing_TreeThingFilter __instance,
            TreeNode_ThingCategory node, int indentLevel)
        {
            if (FilterRowHelper.CurrentStoreParent == null) return;

            // Each listing gets its own stack the first time it draws a category.
            if (!SavedState.TryGetValue(__instance, out var stack))
                SavedState[__instance] = stack = new Stack<(float, int)>();

            // Read before the original method draws the row, so this is where the category row
            // starts.
            float catRowY   = FilterRowHelper.GetCurY(__instance);

            stack.Push((catRowY, indentLevel));
        }

        private static void Postfix(Listing_TreeThingFilter __instance,
            TreeNode_ThingCategory node)
        {
            if (FilterRowHelper.CurrentStoreParent == null) return;

            if (!SavedState.TryGetValue(__instance, out var stack) || stack.Count == 0)
                return;

            // Pops match pushes in reverse order: outer A pushes 10, inner B pushes 32, B's
            // postfix pops 32, then A's pops 10. The postfix runs after the children are drawn, so
            // an open category panel appears below the category's whole subtree.
            var (catRowY, indentLevel) = stack.Pop();
            // The outermost category is done: the listing's entry goes, as each frame makes a new
            // listing.
            if (stack.Count == 0) SavedState.Remove(__instance);

            FilterRowHelper.DrawGearButton(__instance, catRowY, indentLevel,
                node.catDef.defName, FilterRowHelper.CurrentStoreParent);
        }
    }
}
