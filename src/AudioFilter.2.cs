using System;
using UnityEngine;

namespace MapCopyrightSilencer
{
    public static class AudioFilter
    {
        public static bool ShouldMute(AudioClip clip, GameObject go, out string reason)
        {
            reason = string.Empty;

            if (!ModConfig.Enabled.Value)
                return false;

            if (ModConfig.MuteCustomMapsOnly.Value && !LevelTracker.IsCustomMap)
                return false;

            string clipName = clip != null ? clip.name : string.Empty;
            string goName = go != null ? go.name : string.Empty;

            // 1. Check Whitelist
            if (IsWhitelisted(clipName, goName))
                return false;

            // 2. Check Blacklist Keywords
            if (ModConfig.MuteKeywordsInName.Value)
            {
                if (MatchesBlacklist(clipName, out string clipMatch))
                {
                    reason = $"Clip name matched blacklist keyword '{clipMatch}'";
                    return true;
                }
                if (MatchesBlacklist(goName, out string goMatch))
                {
                    reason = $"Object name matched blacklist keyword '{goMatch}'";
                    return true;
                }
                
                // Check parent names too
                if (go != null && go.transform != null)
                {
                    Transform parent = go.transform.parent;
                    while (parent != null)
                    {
                        if (MatchesBlacklist(parent.name, out string parentMatch))
                        {
                            reason = $"Parent '{parent.name}' matched blacklist keyword '{parentMatch}'";
                            return true;
                        }
                        parent = parent.parent;
                    }
                }
            }

            // 3. Check Track Duration
            if (ModConfig.MuteLongTracks.Value && clip != null)
            {
                float duration = clip.length;
                int minThreshold = ModConfig.MinDurationSeconds.Value;
                if (duration >= minThreshold)
                {
                    reason = $"Duration ({Math.Round(duration, 1)}s >= {minThreshold}s threshold)";
                    return true;
                }
            }

            return false;
        }

        private static bool IsWhitelisted(string clipName, string goName)
        {
            foreach (string keyword in ModConfig.WhitelistKeywords)
            {
                if (!string.IsNullOrEmpty(clipName) && clipName.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                    return true;
                if (!string.IsNullOrEmpty(goName) && goName.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private static bool MatchesBlacklist(string name, out string matchedKeyword)
        {
            matchedKeyword = string.Empty;
            if (string.IsNullOrEmpty(name))
                return false;

            foreach (string keyword in ModConfig.BlacklistKeywords)
            {
                if (name.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                {
                    matchedKeyword = keyword;
                    return true;
                }
            }
            return false;
        }
    }
}
