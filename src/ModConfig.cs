/*
 * The mod's settings: MelonPreferences entries in the "MapCopyrightSilencer" category, kept in
 * UserData/MelonPreferences.cfg, and the blacklist and whitelist keywords, one a line in their own
 * files under UserData/MapCopyrightSilencer/. A missing keyword file is written with the defaults.
 * Init runs first at the mod's start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelonLoader;

namespace MapCopyrightSilencer
{
    /// <summary>
    /// Until Init runs, every entry property is null and both keyword lists are empty, so nothing
    /// may read them earlier.
    /// </summary>
    public static class ModConfig
    {
        /// <summary>
        /// The path is relative, so the keyword files sit under the process's working directory,
        /// wherever that is.
        /// </summary>
        private static readonly string KeywordFolder = Path.Combine("UserData", "MapCopyrightSilencer");
        private static readonly string BlacklistPath = Path.Combine(KeywordFolder, "Blacklist.txt");
        private static readonly string WhitelistPath = Path.Combine(KeywordFolder, "Whitelist.txt");

        /// <summary>
        /// Defaults are used only to write a keyword file that doesn't exist yet; once a file is on
        /// disk, changing these arrays has no effect on it.
        /// </summary>
        private static readonly string[] DefaultBlacklist = { "music", "song", "bgm", "soundtrack", "radio", "jukebox", "boombox", "playlist" };
        private static readonly string[] DefaultWhitelist = { "ambience", "wind", "rain", "water" };

        public static MelonPreferences_Category PrefCategory { get; private set; }
        public static MelonPreferences_Entry<bool> Enabled { get; private set; }
        public static MelonPreferences_Entry<bool> MuteCustomMapsOnly { get; private set; }
        public static MelonPreferences_Entry<bool> MuteKeywordsInName { get; private set; }
        public static MelonPreferences_Entry<bool> MuteLongTracks { get; private set; }
        public static MelonPreferences_Entry<int> MinDurationSeconds { get; private set; }
        public static MelonPreferences_Entry<bool> HardStopInsteadOfMute { get; private set; }
        public static MelonPreferences_Entry<bool> MuteRadios { get; private set; }
        public static MelonPreferences_Entry<bool> ShowNotifications { get; private set; }

        public static List<string> BlacklistKeywords { get; private set; } = new List<string>();
        public static List<string> WhitelistKeywords { get; private set; } = new List<string>();

        public static void Init()
        {
            PrefCategory = MelonPreferences.CreateCategory("MapCopyrightSilencer", "Map Copyright Silencer");
            // The value passed is only the default: a value already saved under the same
            // identifier takes its place when the entry is created.
            Enabled = PrefCategory.CreateEntry("Enabled", true, "Mod Enabled", "Silence copyrighted music on maps.");
            MuteCustomMapsOnly = PrefCategory.CreateEntry("MuteCustomMapsOnly", true, "Mute Custom Maps Only", "Leave the game's own levels untouched.");
            MuteKeywordsInName = PrefCategory.CreateEntry("MuteKeywordsInName", true, "Mute Keywords In Name", "Mute clips whose clip, object or parent name holds a blacklist keyword.");
            MuteLongTracks = PrefCategory.CreateEntry("MuteLongTracks", true, "Mute Long Tracks", "Mute clips at least MinDurationSeconds long.");
            MinDurationSeconds = PrefCategory.CreateEntry("MinDurationSeconds", 90, "Min Duration Seconds", "Length in seconds from which a clip counts as a song.");
            HardStopInsteadOfMute = PrefCategory.CreateEntry("HardStopInsteadOfMute", false, "Hard Stop Instead Of Mute", "Stop silenced sources and skip their play calls instead of muting them.");
            MuteRadios = PrefCategory.CreateEntry("MuteRadios", true, "Mute Radios", "Silence the map's radios.");
            ShowNotifications = PrefCategory.CreateEntry("ShowNotifications", true, "Show Notifications", "Show a notification when a track is silenced.");
            // Writing at once puts every entry, new ones included, into the file on the first
            // start, where it can be edited.
            PrefCategory.SaveToFile();

            ReloadKeywords();
        }

        /// <summary>
        /// Assigns fresh lists, so a reference held to an old list keeps the old keywords. Both
        /// reads share one try: if the blacklist read throws, neither list changes; if only the
        /// whitelist read throws, the blacklist is already replaced.
        /// </summary>
        public static void ReloadKeywords()
        {
            try
            {
                BlacklistKeywords = ReadKeywords(BlacklistPath, DefaultBlacklist);
                WhitelistKeywords = ReadKeywords(WhitelistPath, DefaultWhitelist);
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error while reading keyword files: " + ex.Message);
            }
        }

        /// <summary>
        /// The duplicate check ignores case, so adding "Music" while "music" is listed changes
        /// nothing and writes no file; a new keyword is stored untrimmed and trimmed only on the
        /// next read.
        /// </summary>
        public static void AddToBlacklist(string keyword)
        {
            if (BlacklistKeywords.Contains(keyword, StringComparer.OrdinalIgnoreCase))
                return;

            BlacklistKeywords.Add(keyword);
            SaveKeywords(BlacklistPath, BlacklistKeywords);
        }

        /// <summary>
        /// List.Remove compares case-sensitively and drops only the first match, so "MUSIC" leaves
        /// "music" in place; the file is rewritten either way.
        /// </summary>
        public static void RemoveFromBlacklist(string keyword)
        {
            BlacklistKeywords.Remove(keyword);
            SaveKeywords(BlacklistPath, BlacklistKeywords);
        }

        /// <summary>
        /// Lines are trimmed and blank ones dropped, with case and duplicates kept: "  bgm ", "",
        /// "radio" gives bgm and radio. If the defaults can't be written, the read throws and
        /// ReloadKeywords logs it.
        /// </summary>
        private static List<string> ReadKeywords(string path, string[] defaults)
        {
            if (!File.Exists(path))
                SaveKeywords(path, defaults);

            return File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        }

        /// <summary>
        /// Failures are logged, not thrown, so after one the list in memory and the file on disk
        /// can differ; creating an existing folder does no harm.
        /// </summary>
        private static void SaveKeywords(string path, IEnumerable<string> keywords)
        {
            try
            {
                Directory.CreateDirectory(KeywordFolder);
                File.WriteAllLines(path, keywords);
            }
            catch (Exception ex)
            {
                MelonLogger.Warning($"Error while saving '{path}': " + ex.Message);
            }
        }
    }
}
