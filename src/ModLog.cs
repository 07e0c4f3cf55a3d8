/*
 * Wraps the game's three log levels so every message from the add-on carries the same colored tag,
 * which makes its lines easy to pick out of the shared game log.
 */
#nullable enable
using Verse;

namespace SortingMod
{
    /// <summary>
    /// Consistent, color-coded logging for the whole mod.
    /// All messages are prefixed with a golden [StorageSorting] tag.
    /// </summary>
    public static class ModLog
    {
        private const string Prefix = "<color=#f5a623>[StorageSorting]</color>";

        public static void Info(string message) =>
            Log.Message($"{Prefix} {message}");

        public static void Warn(string message) =>
            Log.Warning($"{Prefix} {message}");

        public static void Error(string message) =>
            Log.Error($"{Prefix} {message}");
    }
}
