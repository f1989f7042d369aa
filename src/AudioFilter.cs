/*
 * Decides whether one audio clip, either about to play or found in the scene, should be silenced,
 * and gives the reason. ShouldMute is the entry point. It checks the mod and map switches first,
 * then protects player-owned objects, then lets short or effect-like clips through and honours the
 * whitelist. Only after that does it apply name keywords and finally a length threshold. Keyword
 * lists are read from ModConfig on every call, so config changes apply to the next check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MapCopyrightSilencer
{
    public static class AudioFilter
    {
        /// <summary>
        /// Configured blacklist entries equal to one of these words, ignoring case because of the
        /// set's comparer, are skipped by both blacklist helpers. As substrings they would hit
        /// ordinary effect names, so a configured "step" would otherwise match "footstep_concrete".
        /// </summary>
        private static readonly HashSet<string> HazardousBlacklistWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "rock", "beat", "trap", "pop", "track", "theme", "vibe", "vocal", "hit", "run", "step"
        };
        /// <summary>
        /// Matched case-insensitively anywhere in the clip or object name, so "rock" also matches
        /// "rock_anthem". A match only spares clips under 35 seconds; longer ones still face the
        /// whitelist, keyword and duration checks.
        /// </summary>
        private static readonly string[] SfxKeywords = new string[]
        {
            // Movement / Locomotion
            "step", "foot", "walk", "run", "sprint", "jump", "land", "fall", "slide", "crawl", "climb", "ladder", "locomotion",

            // Combat & Weapons
            "impact", "hit", "punch", "strike", "smash", "slap", "kick", "melee", "stab", "slash", "blunt", "damage", "hurt", "pain",
            "gun", "bullet", "shot", "shoot", "fire", "blast", "reload", "ammo", "mag", "magazine", "trigger", "slide", "cock", "shell", "casing", "ricochet", "suppressor", "silencer", "barrel", "holster", "draw", "unholster",

            // Character / Body
            "flesh", "body", "bone", "gore", "grunt", "gasp", "breath", "voice", "dialogue", "screaming",

            // Environment / Surfaces
            "metal", "wood", "concrete", "dirt", "grass", "glass", "rock", "stone", "gravel", "sand", "mud", "tile", "carpet", "plastic", "ceramic", "debris",

            // Physics Objects
            "physics", "phys", "coll", "collision", "bounce", "drop", "equip", "grab", "pickup",

            // Air / Air impacts
            "whoosh", "swing", "creak", "rattle", "door", "lever", "button", "switch", "handle", "drawer", "locker",

            // UI / Clicks
            "ui_", "click", "beep"
        };

        /// <summary>
        /// The first check that decides wins. An early false result can never be overridden by a
        /// later keyword or length match: the mod is off, MuteCustomMapsOnly is set outside a
        /// custom map, the clip is null, or the audio belongs to the player. reason stays empty
        /// whenever false is returned, and a null go is judged by clip name and length only.
        /// </summary>
        public static bool ShouldMute(AudioClip clip, GameObject go, out string reason)
        {
            reason = string.Empty;

            if (!ModConfig.Enabled.Value)
                return false;

            if (ModConfig.MuteCustomMapsOnly.Value && !LevelTracker.IsCustomMap)
                return false;

            if (clip == null)
                return false;

            // 0. ABSOLUTELY PROTECT PLAYER AUDIO (Player feet, locomotion, rigmanager)
            if (IsPlayerAudio(go))
                return false;

            string cName = clip.name ?? string.Empty;
            string gName = go != null ? go.name : string.Empty;
            // Worked cases for the two gates below. A 10 s clip "boss_battle" returns false unless
            // its whole name equals a blacklist keyword. A 25 s "door_slam_loop" contains "door"
            // and is spared. A 25 s "ambient_loop" passes both gates and goes on to the whitelist.
            float length = clip.length;

            // 1. SHORT SFX FILTERS:
            // Clips shorter than 15 seconds are automatically safe (SFX, footsteps).
            if (length < 15f && !IsExactBlacklistMatch(cName))
                return false;

            // Clips shorter than 35 seconds that look like unmistakable SFX are safe from name keywords.
            if (length < 35f && IsUnmistakableSFX(cName, gName))
                return false;

            // 2. WHITELIST CHECK (takes priority over keyword matches)
            if (IsWhitelisted(cName, gName))
                return false;

            // 3. KEYWORD CHECKS (clip, object and parent container names)
            if (ModConfig.MuteKeywordsInName.Value)
            {
                // The clip name is tried before the object name and then the direct parent, so
                // when both clip and object match, the reason names the clip.
                if (MatchesBlacklist(cName, out string matched))
                {
                    reason = $"Clip matched music blacklist '{matched}'";
                    return true;
                }

                if (MatchesBlacklist(gName, out matched))
                {
                    reason = $"Object matched music blacklist '{matched}'";
                    return true;
                }

                if (go != null && go.transform != null && go.transform.parent != null)
                {
                    string parentName = go.transform.parent.name;
                    if (IsStrictMusicContainer(parentName, out matched))
                    {
                        reason = $"Music container '{parentName}'";
                        return true;
                    }
                }
            }

            // 4. LONG SONG DURATION CHECK
            if (ModConfig.MuteLongTracks.Value)
            {
                // Reached only when nothing above decided. With MinDurationSeconds at 90, a 200 s
                // clip is muted with reason "Song duration (200s >= 90s)", while an 80 s clip
                // returns false.
                int minDuration = ModConfig.MinDurationSeconds.Value;
                if (length >= minDuration)
                {
                    reason = $"Song duration ({Math.Round(length, 1)}s >= {minDuration}s)";
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts an object as the player's if it is tagged "Player", if its own name holds a rig
        /// or foot fragment, or if it sits under BoneLib's current RigManager. Any exception in
        /// these checks is swallowed and the object counts as not the player's.
        /// </summary>
        public static bool IsPlayerAudio(GameObject go)
        {
            if (go == null)
                return false;

            try
            {
                if (go.CompareTag("Player"))
                    return true;

                string n = go.name;
                if (n.Contains("RigManager", StringComparison.OrdinalIgnoreCase) ||
                    n.Contains("PlayerRig", StringComparison.OrdinalIgnoreCase) ||
                    n.Contains("PhysicsRig", StringComparison.OrdinalIgnoreCase) ||
                    n.Contains("ControllerRig", StringComparison.OrdinalIgnoreCase) ||
                    n.Contains("Footstep", StringComparison.OrdinalIgnoreCase) ||
                    n.Contains("Feet", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                if (BoneLib.Player.RigManager != null && go.transform.IsChildOf(BoneLib.Player.RigManager.transform))
                    return true;
            }
            catch
            {
            }

            return false;
        }

        public static bool IsUnmistakableSFX(string clipName, string goName)
        {
            foreach (var kw in SfxKeywords)
            {
                if (!string.IsNullOrEmpty(clipName) && clipName.Contains(kw, StringComparison.OrdinalIgnoreCase))
                    return true;

                if (!string.IsNullOrEmpty(goName) && goName.Contains(kw, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private static bool IsWhitelisted(string clipName, string goName)
        {
            foreach (var kw in ModConfig.WhitelistKeywords)
            {
                if (!string.IsNullOrEmpty(clipName) && clipName.Contains(kw, StringComparison.OrdinalIgnoreCase))
                    return true;

                if (!string.IsNullOrEmpty(goName) && goName.Contains(kw, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first configured keyword, in list order, found anywhere in name.
        /// </summary>
        private static bool MatchesBlacklist(string name, out string matchedKeyword)
        {
            matchedKeyword = string.Empty;
            if (string.IsNullOrEmpty(name))
                return false;

            foreach (var kw in ModConfig.BlacklistKeywords)
            {
                if (HazardousBlacklistWords.Contains(kw))
                    continue;

                if (name.Contains(kw, StringComparison.OrdinalIgnoreCase))
                {
                    matchedKeyword = kw;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses whole-name equality, not a substring test. A clip under 15 seconds is looked at
        /// further only if it is named exactly like a non-hazardous blacklist keyword, such as the
        /// clip "Music" for the entry "music".
        /// </summary>
        private static bool IsExactBlacklistMatch(string clipName)
        {
            if (string.IsNullOrEmpty(clipName))
                return false;

            foreach (var kw in ModConfig.BlacklistKeywords)
            {
                if (HazardousBlacklistWords.Contains(kw))
                    continue;

                if (clipName.Equals(kw, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Uses a fixed vocabulary that ignores the config. A parent named "BGM_Holder" therefore
        /// marks every child clip that got past the earlier gates.
        /// </summary>
        private static bool IsStrictMusicContainer(string parentName, out string keyword)
        {
            keyword = string.Empty;
            if (string.IsNullOrEmpty(parentName))
                return false;

            // SAFE ONLY keywords: no generic SFX word can trigger parent container mute
            string[] safeMusicWords = new string[] { "music", "bgm", "soundtrack", "radio", "jukebox", "boombox", "song" };
            foreach (var w in safeMusicWords)
            {
                if (parentName.Contains(w, StringComparison.OrdinalIgnoreCase))
                {
                    keyword = w;
                    return true;
                }
            }
            return false;
        }
    }
}
