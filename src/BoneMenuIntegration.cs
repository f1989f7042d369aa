/*
 * Builds a BoneMenu page tree where the player can toggle the mod, mute or unmute map audio and
 * edit a keyword blacklist, and rebuilds its list pages whenever that state changes. SetupMenu
 * must run first: it creates the three page fields, and the clear and refresh methods return early
 * while their page is null. Each refresh destroys the subpages recorded in its own list, empties
 * its page, then recreates buttons from AudioSilencer.DetectedSources or
 * ModConfig.BlacklistKeywords. Buttons that change muting or the blacklist end by calling the
 * matching refresh, so labels show the new state.
 */
using BoneLib.BoneMenu;
using MelonLoader;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace MapCopyrightSilencer
{
    internal static class BoneMenuIntegration
    {
        private static Page _mainPage;
        private static Page _audioListPage;
        private static Page _blacklistPage;
        /// <summary>
        /// Holds the per-sound subpages so the next refresh can destroy them before RemoveAll
        /// empties the parent page.
        /// </summary>
        private static readonly List<Page> _audioItemSubPages = new List<Page>();
        private static readonly List<Page> _blacklistItemSubPages = new List<Page>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetupMenu()
        {
            _mainPage = Page.Root.CreatePage("Copyright Silencer", new Color(0.95f, 0.25f, 0.25f));

            // The toggle writes the preference to file at once, then either restores every
            // silenced source or sweeps the scene, and rebuilds the sound list.
            _mainPage.CreateBool("Mod Enabled", Color.white, ModConfig.Enabled.Value, new Action<bool>((bool val) =>
            {
                ModConfig.Enabled.Value = val;
                ModConfig.PrefCategory.SaveToFile();

                if (!val)
                {
                    AudioSilencer.RestoreAll();
                }
                else
                {
                    AudioSilencer.SweepScene();
                }
                RefreshAudioListPage();
            }));

            _mainPage.CreateFunction("Panic: Mute All Audio", Color.red, new Action(() =>
            {
                AudioSilencer.PanicMuteAll();
                RefreshAudioListPage();
            }));

            _mainPage.CreateFunction("Unmute All Audio", Color.green, new Action(() =>
            {
                AudioSilencer.RestoreAll();
                RefreshAudioListPage();
            }));

            _audioListPage = _mainPage.CreatePage("Sounds On Map", Color.cyan);
            _blacklistPage = _mainPage.CreatePage("Blacklist", Color.yellow);

            RefreshAudioListPage();
            RefreshBlacklistPage();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearAudioList()
        {
            if (_audioListPage == null)
                return;

            foreach (var p in _audioItemSubPages)
            {
                // Failures are swallowed so one stale page cannot stop the rest from being
                // destroyed and the list from being cleared.
                try
                {
                    Menu.DestroyPage(p);
                }
                catch
                {
                }
            }
            _audioItemSubPages.Clear();
            _audioListPage.RemoveAll();

            _audioListPage.CreateFunction("(Loading map sounds...)", Color.gray, new Action(() => { }));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RefreshAudioListPage()
        {
            if (_audioListPage == null)
                return;

            // Clear previous items subpages and actions in _audioListPage first
            foreach (var p in _audioItemSubPages)
            {
                try
                {
                    Menu.DestroyPage(p);
                }
                catch
                {
                }
            }
            _audioItemSubPages.Clear();
            _audioListPage.RemoveAll();

            _audioListPage.CreateFunction("Refresh Sounds List", Color.green, new Action(() =>
            {
                AudioSilencer.SweepScene();
                RefreshAudioListPage();
            }));

            _audioListPage.CreateFunction("Unmute All Audio", Color.yellow, new Action(() =>
            {
                AudioSilencer.RestoreAll();
                RefreshAudioListPage();
            }));

            AudioSilencer.PurgeInvalidSources();

            // A source is listed only if it is muted, longer than half a second, or playing, with
            // muted entries first and longer ones before shorter. For example, an unmuted 0.3s
            // clip that is not playing is hidden, and a muted 2s clip appears above an unmuted
            // 120s one.
            var sourcesToShow = AudioSilencer.DetectedSources
                .Where(t => AudioSilencer.IsSourceValid(t.Source) && (t.IsMuted || t.Duration > 0.5f || t.Source.isPlaying))
                .OrderByDescending(t => t.IsMuted)
                .ThenByDescending(t => t.Duration)
                .ToList();

            if (sourcesToShow.Count == 0)
            {
                _audioListPage.CreateFunction("(No sounds detected on map)", Color.gray, new Action(() => { }));
                return;
            }

            int count = 0;
            foreach (var item in sourcesToShow)
            {
                // The counter rises before the comparison, so at most 25 entries are built, and
                // entries skipped by the validity check below still use up a slot.
                if (count++ >= 25) // Limit to prevent lag
                    break;

                if (!AudioSilencer.IsSourceValid(item.Source))
                    continue;

                // Status text and button colour share one precedence: muted wins over playing, and
                // anything else is shown as paused.
                string status = item.IsMuted ? "[MUTED]" : (item.Source != null && item.Source.isPlaying ? "[PLAYING]" : "[PAUSED]");
                // Placeholder clip names fall back to the object name, so the label always names
                // something the player can recognise.
                string displayName = !string.IsNullOrEmpty(item.ClipName) && item.ClipName != "(stream / unknown)" && item.ClipName != "(no clip)"
                    ? item.ClipName
                    : item.ObjectName;

                // Math.Round rounds halves to even, so 2.5s shows as "2s" and 3.5s as "4s"; a zero
                // duration adds no suffix.
                string lengthStr = item.Duration > 0 ? $" ({Math.Round(item.Duration)}s)" : "";
                string buttonLabel = $"{status} {displayName}{lengthStr}";

                Color btnColor = item.IsMuted ? Color.red : (item.Source != null && item.Source.isPlaying ? Color.green : Color.white);

                Page itemPage = _audioListPage.CreatePage(buttonLabel, btnColor);
                _audioItemSubPages.Add(itemPage);

                // The label is chosen when the page is built, while the action checks item.IsMuted
                // at click time; if the source is no longer valid the click does nothing and no
                // refresh happens.
                itemPage.CreateFunction(item.IsMuted ? "Unmute Sound" : "Mute Sound", Color.yellow, new Action(() =>
                {
                    if (AudioSilencer.IsSourceValid(item.Source))
                    {
                        if (item.IsMuted)
                        {
                            AudioSilencer.UnmuteSource(item.Source);
                        }
                        else
                        {
                            AudioSilencer.SilenceSource(item.Source, "Manual BoneMenu Mute");
                        }
                        RefreshAudioListPage();
                    }
                }));

                // Uses the same fallback as the label, so the keyword added is the name the player
                // saw.
                string blacklistCandidate = !string.IsNullOrEmpty(item.ClipName) && item.ClipName != "(stream / unknown)" && item.ClipName != "(no clip)"
                    ? item.ClipName
                    : item.ObjectName;

                if (!string.IsNullOrEmpty(blacklistCandidate))
                {
                    // The source is silenced right away instead of waiting for a sweep, and both
                    // pages are rebuilt because both lists change.
                    itemPage.CreateFunction($"Add '{blacklistCandidate}' to Blacklist", Color.red, new Action(() =>
                    {
                        ModConfig.AddToBlacklist(blacklistCandidate);
                        if (AudioSilencer.IsSourceValid(item.Source))
                        {
                            AudioSilencer.SilenceSource(item.Source, "Added to blacklist");
                        }
                        RefreshAudioListPage();
                        RefreshBlacklistPage();
                    }));
                }

                // These two entries only display information and have empty actions.
                if (!string.IsNullOrEmpty(item.ObjectName))
                {
                    itemPage.CreateFunction($"Object: {item.ObjectName}", Color.gray, new Action(() => { }));
                }

                if (item.Duration > 0)
                {
                    itemPage.CreateFunction($"Length: {Math.Round(item.Duration, 1)}s", Color.gray, new Action(() => { }));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RefreshBlacklistPage()
        {
            if (_blacklistPage == null)
                return;

            // Clear previous items subpages and actions in _blacklistPage first
            foreach (var p in _blacklistItemSubPages)
            {
                try
                {
                    Menu.DestroyPage(p);
                }
                catch
                {
                }
            }
            _blacklistItemSubPages.Clear();
            _blacklistPage.RemoveAll();

            // Rebuilds from the in-memory keyword set only; it does not reread the file.
            _blacklistPage.CreateFunction("Refresh List", Color.green, new Action(() =>
            {
                RefreshBlacklistPage();
            }));

            // Reloads keywords, sweeps the scene so muting follows the new list, then rebuilds
            // both pages.
            _blacklistPage.CreateFunction("Reload From File", Color.cyan, new Action(() =>
            {
                ModConfig.ReloadKeywords();
                AudioSilencer.SweepScene();
                RefreshBlacklistPage();
                RefreshAudioListPage();
            }));

            // Sorted with the default string comparer so the order stays stable between refreshes;
            // the count line below is display-only.
            var sortedKeywords = ModConfig.BlacklistKeywords.OrderBy(k => k).ToList();
            _blacklistPage.CreateFunction($"Blacklisted Keywords: {sortedKeywords.Count}", Color.yellow, new Action(() => { }));

            foreach (string kw in sortedKeywords)
            {
                Page itemPage = _blacklistPage.CreatePage(kw, Color.white);
                _blacklistItemSubPages.Add(itemPage);

                // After removal the scene is swept again before the sound list is rebuilt, so the
                // sound entries reflect the shorter blacklist.
                itemPage.CreateFunction($"Remove '{kw}' From Blacklist", Color.red, new Action(() =>
                {
                    ModConfig.RemoveFromBlacklist(kw);
                    RefreshBlacklistPage();
                    AudioSilencer.SweepScene();
                    RefreshAudioListPage();
                }));
            }
        }
    }
}
