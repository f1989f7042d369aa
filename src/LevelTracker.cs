/*
 * Remembers whether the loaded level is a custom map. The game's own levels have barcodes that
 * begin with "c2534c5a" or "SLZ."; every other level is a custom map. Before any level loads,
 * IsCustomMap is false.
 */
using System;
using BoneLib;
using MelonLoader;

namespace MapCopyrightSilencer
{
    public static class LevelTracker
    {
        public static bool IsCustomMap { get; private set; }

        public static void OnLevelLoaded(LevelInfo info)
        {
            IsCustomMap = !info.barcode.StartsWith("c2534c5a", StringComparison.Ordinal) &&
                          !info.barcode.StartsWith("SLZ.", StringComparison.Ordinal);
            MelonLogger.Msg($"[MapCopyrightSilencer] Level loaded: '{info.title}' ({(IsCustomMap ? "custom map" : "game level")})");
        }
    }
}
