/*
 * One test a job of shared/JOBS.md, run through the stand-in game's commands and the mod's own
 * code as the start joins it.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Il2CppSLZ.Bonelab;
using Host;
using UnityEngine;
using Xunit;

namespace MapCopyrightSilencer.Tests
{
    /// <summary>
    /// Each test drives the mod through console commands and menu clicks. It then checks scene
    /// objects, the printed menu and the files under UserData that the base class deleted.
    /// </summary>
    public class JobTests : ModTest
    {
        [Fact]
        public void Start_PatchesReadsSettingsBuildsMenuAndHooksLevels()
        {
            // Harmony.GetAllPatchedMethods counts every patched method in the process, so eight is
            // the mod's full set of hooks. IsCustomMap holds because the base constructor loaded
            // my.custom.map.
            Assert.Equal(8, Harmony.GetAllPatchedMethods().Count());
            Assert.Contains("[MapCopyrightSilencer]\n# Silence copyrighted music on maps.\nEnabled = true", File.ReadAllText(PreferencesFile));
            Assert.StartsWith("Copyright Silencer\n  Mod Enabled = True\n  Panic: Mute All Audio\n  Unmute All Audio\n  Sounds On Map\n", Printed("menu"));
            Assert.True(LevelTracker.IsCustomMap);
        }

        [Fact]
        public void LevelLoad_TracksMapForgetsLastLevelAndSweepsLater()
        {
            // The sweep after a level load fires between 1.9 and 2.1 seconds. Before it, the music
            // still plays and the sounds list shows a loading line; after it, the source is muted
            // and listed. A source made after that sweep is muted within five more seconds.
            Run("source Music/Track main_theme 200", "wait 1.9");
            Assert.False(Source("Music/Track").mute);
            Assert.Contains("Sounds On Map\n    (Loading map sounds...)\n", Printed("menu"));

            Run("wait 0.2", "source Music/Late late_theme 200");
            Assert.True(Source("Music/Track").mute);
            Assert.Contains("[MUTED] main_theme (200s)", Printed("menu"));
            Run("wait 5");
            Assert.True(Source("Music/Late").mute);

            // An SLZ level is not a custom map; loading one empties the record and brings the
            // loading line back. A barcode starting with c2534c5a is treated as a game level too.
            Run("level SLZ.Hub Hub");
            Assert.False(LevelTracker.IsCustomMap);
            Assert.Empty(AudioSilencer.DetectedSources);
            Assert.Contains("(Loading map sounds...)", Printed("menu"));
            Run("level c2534c5a-Lab Lab");
            Assert.False(LevelTracker.IsCustomMap);
        }

        [Fact]
        public void PlayHooks_LeaveMutedSourceSilent_OrStopAndSkipPlay()
        {
            // The empty variant is a plain play, and the other three name the other play calls the
            // patches hook. Each source starts at volume 0.8 and ends muted at 0.
            foreach (string variant in new[] { "", "ulong", "delayed", "scheduled" })
            {
                Run($"source Music/{variant}X song_{variant} 100 0.8", $"play Music/{variant}X {variant}");
                Assert.True(Source($"Music/{variant}X").mute);
                Assert.Equal(0f, Source($"Music/{variant}X").volume);
            }

            // With HardStopInsteadOfMute on, playback is stopped instead and mute stays off.
            ModConfig.HardStopInsteadOfMute.Value = true;
            Run("source Music/Hard song_hard 100", "play Music/Hard");
            Assert.False(Source("Music/Hard").isPlaying);
            Assert.False(Source("Music/Hard").mute);
        }

        [Fact]
        public void OneShotHooks_SkipMutedClipWithoutMutingSource()
        {
            // One-shots are judged by their own clip, not the source's. The 3-second door source
            // stays unmuted while the 150-second one-shots are blocked. The direct PlayOneShot
            // call with a volume argument covers the path outside the console command.
            Run("source World/Door door_creak 3");
            Run("oneshot World/Door boss_music 150", "oneshot World/Door click 1");
            Source("World/Door").PlayOneShot(new AudioClip("bgm_two", 150), 0.5f);

            Assert.Contains("Blocked OneShot track: 'boss_music'", Output);
            Assert.DoesNotContain("played one-shot 'boss_music'", Output);
            Assert.Contains("played one-shot 'click'", Output);
            Assert.Contains("Blocked OneShot track: 'bgm_two'", Output);
            Assert.False(Source("World/Door").mute);
        }

        [Fact]
        public void Radios_SilencedAtStart_PressSwallowed_UnlessMuteRadiosOff()
        {
            // A radio is silenced as it appears: its main, announcement and cached base volumes
            // drop to 0 and its main source is muted. A trigger press still leaves that source
            // playing. With MuteRadios off, a new radio keeps main volume 1 and the same press
            // does not start its source.
            Run("radio Props/Radio tune 20");
            var radio = Program.Find<RadioPlayer>("Props/Radio");
            Assert.Equal(new[] { 0f, 0f, 0f }, new[] { radio.mainVolume, radio.announcementVolume, radio.cashedBaseVolume });
            Assert.True(radio.mainAP.source.mute);
            Run("trigger Props/Radio");
            Assert.True(radio.mainAP.source.isPlaying);

            ModConfig.MuteRadios.Value = false;
            Run("radio Props/Other tune 20", "trigger Props/Other");
            var other = Program.Find<RadioPlayer>("Props/Other");
            Assert.Equal(1f, other.mainVolume);
            Assert.False(other.mainAP.source.isPlaying);
        }

        [Fact]
        public void SceneSweep_SilencesRejudgesListsAndSweepsRadios()
        {
            Run("source World/Loud song_a 60 0.7", "source World/Door door_creak 3", "radio Props/Radio tune 20");
            var radio = Program.Find<RadioPlayer>("Props/Radio");
            // The main volume is raised after creation so that the sweep's zeroing can be seen.
            radio.mainVolume = 1f;
            AudioSilencer.SweepScene();
            Assert.True(Source("World/Loud").mute);
            Assert.Equal(0f, radio.mainVolume);
            Assert.Contains(AudioSilencer.DetectedSources, t => t.ClipName == "door_creak" && !t.IsMuted);

            // This sweep brings the raised volume back to 0, so sweeps re-judge recorded sources.
            // After song leaves the blacklist, the next sweep unmutes the source and gives back
            // its starting volume of 0.7.
            Source("World/Loud").volume = 1f;
            AudioSilencer.SweepScene();
            Assert.Equal(0f, Source("World/Loud").volume);

            ModConfig.RemoveFromBlacklist("song");
            AudioSilencer.SweepScene();
            Assert.False(Source("World/Loud").mute);
            Assert.Equal(0.7f, Source("World/Loud").volume);
        }

        [Fact]
        public void Notifications_OncePerClipNameAndLevel_AndOnPanic()
        {
            // Two objects playing song_a on one level give a single notification, and the panic
            // button gives its own. Loading another custom map clears that memory so song_a is
            // announced again. ShowNotifications off silences them all.
            string printed = Printed("source A/One song_a 100", "source B/Two song_a 100", "wait 3");
            Assert.Single(printed.Split('\n'), l => l.StartsWith("[Notification] Copyright Silencer: Blocked music: song_a (100s)"));
            Assert.Contains("[Notification] Copyright Silencer: Force-muted all scene audio!", Printed("click Copyright Silencer/Panic: Mute All Audio"));

            Assert.Contains("Blocked music: song_a", Printed("level my.other.map", "source A/One song_a 100", "wait 3"));

            ModConfig.ShowNotifications.Value = false;
            Assert.DoesNotContain("[Notification]", Printed("level my.third.map", "source A/One song_a 100", "wait 3"));
        }

        [Fact]
        public void ModEnabled_SavesSetting_OffRestores_OnSweeps()
        {
            // Clicking Mod Enabled flips the setting and writes it to MelonPreferences.cfg at
            // once. Turning it off leaves the muted source unmuted at volume 1, and turning it on
            // mutes it again with no wait.
            Run("source Music/Loud song_a 100", "wait 3", "click Copyright Silencer/Mod Enabled");
            Assert.Contains("Enabled = false", File.ReadAllText(PreferencesFile));
            Assert.False(Source("Music/Loud").mute);
            Assert.Equal(1f, Source("Music/Loud").volume);

            Run("click Copyright Silencer/Mod Enabled");
            Assert.Contains("Enabled = true", File.ReadAllText(PreferencesFile));
            Assert.True(Source("Music/Loud").mute);
        }

        [Fact]
        public void Panic_MutesEverySourceAndRadio()
        {
            // MuteRadios is off and the source sits under RigManager, which the filter never
            // mutes. So both silencing steps here come from the panic button alone.
            ModConfig.MuteRadios.Value = false;
            Run("source RigManager/Feet footstep 1", "radio Props/Radio tune 20", "click Copyright Silencer/Panic: Mute All Audio");
            Assert.True(Source("RigManager/Feet").mute);
            Assert.Equal(0f, Source("RigManager/Feet").volume);
            Assert.Equal(0f, Program.Find<RadioPlayer>("Props/Radio").mainVolume);
        }

        [Fact]
        public void UnmuteAll_FromMainPageAndSoundsList_RestoresSourcesAndRadios()
        {
            // Each button gets the same round: load a custom map and wait past the sweep, so the
            // second button also starts from muted audio. The source created at 0.5 ends at volume
            // 1.
            foreach (string button in new[] { "Copyright Silencer/Unmute All Audio", "Copyright Silencer/Sounds On Map/Unmute All Audio" })
            {
                Run("level my.custom.map", "source Music/Loud song_a 100 0.5", "radio Props/Radio tune 20", "wait 3", "click " + button);
                Assert.False(Source("Music/Loud").mute);
                Assert.Equal(1f, Source("Music/Loud").volume);
                Assert.Equal(1f, Program.Find<RadioPlayer>("Props/Radio").cashedBaseVolume);
            }
        }

        [Fact]
        public void SoundsOnMap_ListsMutesUnmutesBlacklistsAndRefreshes()
        {
            Run("source Music/Loud song_a 100", "source World/Wind ambience_loop 120", "source World/Hum hum_loop 40", "wait 3");
            // hum_loop is stopped after the sweep and shows as PAUSED only once the list is
            // refreshed.
            Source("World/Hum").Stop();
            Run("click Copyright Silencer/Sounds On Map/Refresh Sounds List");
            string list = Printed("menu");
            Assert.Contains("    [MUTED] song_a (100s)\n      Unmute Sound\n      Add 'song_a' to Blacklist\n", list);
            Assert.Contains("    [PLAYING] ambience_loop (120s)\n      Mute Sound\n", list);
            Assert.Contains("    [PAUSED] hum_loop (40s)\n", list);

            // Menu paths carry the entry's current label, so after Mute Sound the same entry is
            // clicked as [MUTED].
            Run("click Copyright Silencer/Sounds On Map/[PLAYING] ambience_loop (120s)/Mute Sound");
            Assert.True(Source("World/Wind").mute);
            Run("click Copyright Silencer/Sounds On Map/[MUTED] ambience_loop (120s)/Unmute Sound");
            Assert.False(Source("World/Wind").mute);

            // Adding a word from a list entry mutes the matching source straight away. A source
            // made after the sweep appears, already muted, only after Refresh.
            Run("click Copyright Silencer/Sounds On Map/[PAUSED] hum_loop (40s)/Add 'hum_loop' to Blacklist");
            Assert.Contains("hum_loop", ModConfig.BlacklistKeywords);
            Assert.True(Source("World/Hum").mute);

            Run("source Music/New bgm_new 100", "click Copyright Silencer/Sounds On Map/Refresh Sounds List");
            Assert.Contains("[MUTED] bgm_new (100s)", Printed("menu"));
        }

        [Fact]
        public void BlacklistPage_ListsRemovesReloadsAndRefreshes()
        {
            // The page opens with the count of the eight default words, followed by each word and
            // its remove button.
            Assert.Contains("    Blacklisted Keywords: 8\n    bgm\n      Remove 'bgm' From Blacklist\n", Printed("menu"));

            Run("click Copyright Silencer/Blacklist/song/Remove 'song' From Blacklist");
            Assert.DoesNotContain("song", File.ReadAllLines(BlacklistFile));
            Assert.DoesNotContain("Remove 'song'", Printed("menu"));

            // Reload From File replaces the list with the file's words, skipping blank lines, and
            // mutes a source already in the scene that now matches. Refresh List then shows words
            // added from code.
            Run("source World/Odd mytune_x 60");
            File.WriteAllText(BlacklistFile, "mytune\n\n");
            Run("click Copyright Silencer/Blacklist/Reload From File");
            Assert.Equal(new[] { "mytune" }, ModConfig.BlacklistKeywords);
            Assert.True(Source("World/Odd").mute);

            ModConfig.AddToBlacklist("extra");
            Run("click Copyright Silencer/Blacklist/Refresh List");
            Assert.Contains("Remove 'extra' From Blacklist", Printed("menu"));
        }

        [Fact]
        public void Settings_PersistInUserData_HandEditsApplyAtNextStart()
        {
            // By default, eight blacklist words are written one per line to Blacklist.txt, and
            // there are four whitelist words.
            Assert.Equal("music,song,bgm,soundtrack,radio,jukebox,boombox,playlist", string.Join(",", File.ReadAllLines(BlacklistFile)));
            Assert.Equal("ambience,wind,rain,water", string.Join(",", ModConfig.WhitelistKeywords));

            ModConfig.AddToBlacklist("Tune");
            // tune is taken as a duplicate of Tune regardless of case, and the file keeps the
            // first spelling.
            ModConfig.AddToBlacklist("tune");
            Assert.Equal("Tune", File.ReadAllLines(BlacklistFile).Last());
            Assert.Single(ModConfig.BlacklistKeywords, k => k == "Tune" || k == "tune");

            // Hand edits apply at the next Init. The threshold reads 30, and the deleted blacklist
            // file is written again with only the eight defaults, so Tune is gone.
            File.WriteAllText(PreferencesFile, File.ReadAllText(PreferencesFile).Replace("MinDurationSeconds = 90", "MinDurationSeconds = 30"));
            File.Delete(BlacklistFile);
            ModConfig.Init();
            Assert.Equal(30, ModConfig.MinDurationSeconds.Value);
            Assert.Equal(8, File.ReadAllLines(BlacklistFile).Length);
            Assert.DoesNotContain("Tune", ModConfig.BlacklistKeywords);
        }
    }
}
