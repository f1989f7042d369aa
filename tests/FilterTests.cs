/*
 * The rules that the jobs rest on: each branch of AudioFilter.ShouldMute once, on sources that the
 * stand-in game makes, and the error paths of AudioSilencer's record.
 */
using Host;
using UnityEngine;
using Xunit;

namespace MapCopyrightSilencer.Tests
{
    /// <summary>
    /// Every test starts from the base constructor's state: default settings and a custom map. The
    /// checks below rely on the default word lists and the 90-second threshold unless a test
    /// changes them first.
    /// </summary>
    public class FilterTests : ModTest
    {
        /// <summary>
        /// This suffix counter never resets, so each Judge call builds a path that no earlier call
        /// or test has used.
        /// </summary>
        private static int _lastSource;

        [Fact]
        public void Switches_ModOff_GameLevel_NoClip_KeywordsOff_LongTracksOff()
        {
            // With the mod off, even a blacklisted 200-second clip passes. The switch goes back on
            // because the later checks need it.
            ModConfig.Enabled.Value = false;
            Assert.Null(Judge("World/A", "song_a", 200));
            ModConfig.Enabled.Value = true;

            Assert.False(AudioFilter.ShouldMute(null, new GameObject("Speaker"), out _));

            // With keyword matching off, song_a at 60s is under the threshold. With the duration
            // rule also off, nothing mutes a 200-second clip.
            ModConfig.MuteKeywordsInName.Value = false;
            Assert.Null(Judge("World/A", "song_a", 60));
            ModConfig.MuteLongTracks.Value = false;
            Assert.Null(Judge("World/A", "plain", 200));

            // On a game level, turning the duration rule back on still mutes nothing while
            // MuteCustomMapsOnly keeps its default. Only clearing that setting mutes the same
            // clip.
            Run("level SLZ.Hub Hub");
            ModConfig.MuteLongTracks.Value = true;
            Assert.Null(Judge("World/A", "plain", 200));
            ModConfig.MuteCustomMapsOnly.Value = false;
            Assert.NotNull(Judge("World/A", "plain", 200));
        }

        [Fact]
        public void PlayerAudio_ByTagNameOrRig_IsNeverMuted()
        {
            // Each mark of player audio is tried with a clip that the keyword and duration rules
            // would mute. The Player tag is set only after the source is created.
            Run("source World/Tagged song_a 200");
            Source("World/Tagged").gameObject.tag = "Player";
            Assert.False(AudioFilter.ShouldMute(Source("World/Tagged").clip, Source("World/Tagged").gameObject, out _));
            Assert.Null(Judge("World/PlayerRig_Speaker", "song_a", 200));
            Assert.Null(Judge("RigManager/Head", "song_a", 200));
        }

        [Fact]
        public void ShortClips_PassUnlessExactBlacklistName_EffectKeywordsPassUnder35s()
        {
            // At 10s only an exact blacklist name mutes, ignoring case. At 25s a door in the clip
            // or object name lets a music clip pass, while at 40s door_music is muted.
            Assert.Null(Judge("World/A", "boss_music", 10));
            Assert.Equal("Clip matched music blacklist 'music'", Judge("World/A", "Music", 10));
            Assert.Null(Judge("World/A", "door_music", 25));
            Assert.Null(Judge("World/Door", "music_a", 25));
            Assert.Equal("Clip matched music blacklist 'music'", Judge("World/A", "door_music", 40));
        }

        [Fact]
        public void Whitelist_TakesPriorityOverKeywordsAndDuration()
        {
            // rain and Water hit the default whitelist, which beats both song and 200s.
            Assert.Null(Judge("World/A", "rain_song", 200));
            Assert.Null(Judge("World/Water", "song_a", 200));
        }

        [Fact]
        public void HazardousBlacklistWords_AreSkipped_InSubstringAndExactMatches()
        {
            // Only groove ever matches. beat is skipped both as a substring at 60s and as an exact
            // name at 10s.
            ModConfig.AddToBlacklist("beat");
            ModConfig.AddToBlacklist("groove");
            Assert.Null(Judge("World/A", "beat_a", 60));
            Assert.Null(Judge("World/A", "beat", 10));
            Assert.Equal("Clip matched music blacklist 'groove'", Judge("World/A", "groove_a", 60));
        }

        [Fact]
        public void Reasons_NameClipThenObjectThenMusicContainerParent()
        {
            // Clip names are checked before object names. playlist is a default blacklist word,
            // yet a Playlist_Holder parent does not count as a music container.
            Assert.Equal("Clip matched music blacklist 'song'", Judge("World/Bgm_Speaker", "song_a", 60));
            Assert.Equal("Object matched music blacklist 'bgm'", Judge("World/Bgm_Speaker", "plain", 60));
            Assert.Equal("Music container 'Jukebox_Holder'", Judge("Jukebox_Holder/Speaker", "plain", 60));
            Assert.Null(Judge("Playlist_Holder/Speaker", "plain", 60));
        }

        [Fact]
        public void Duration_MutesFromMinDurationSeconds()
        {
            // The threshold is inclusive.
            Assert.Equal("Song duration (90s >= 90s)", Judge("World/A", "plain", 90));
            Assert.Null(Judge("World/A", "plain", 89.9f));
        }

        [Fact]
        public void Record_DropsDestroyedSources_AndKeepsAtMost61()
        {
            // The record keeps 61 entries starting at plain_9, so the nine oldest, plain_0 to
            // plain_8, were dropped first.
            for (int i = 0; i < 70; i++)
            {
                Run($"source World/S{i} plain_{i} 60");
            }
            AudioSilencer.SweepScene();
            Assert.Equal(61, AudioSilencer.DetectedSources.Count);
            Assert.Equal("plain_9", AudioSilencer.DetectedSources[0].ClipName);

            var source = Source("World/S20");
            Object.Destroy(source);
            Assert.False(AudioSilencer.IsSourceValid(source));
            AudioSilencer.PurgeInvalidSources();
            Assert.Equal(60, AudioSilencer.DetectedSources.Count);
        }

        /// <summary>The reason that ShouldMute gives for a new source at path, or null when it lets it play.</summary>
        private static string Judge(string path, string clip, float seconds)
        {
            // The suffix goes on the last segment, e.g. World/A becomes World/A_1, so parent names
            // stay as given.
            path += "_" + ++_lastSource;
            Run($"source {path} {clip} {seconds}");
            var source = Source(path);
            return AudioFilter.ShouldMute(source.clip, source.gameObject, out string reason) ? reason : null;
        }
    }
}
