/*
 * Applies and undoes silencing and keeps the mod's record of what it has seen. SilencedInstanceIds
 * holds the Unity instance ids muted here or by panic. It removes duplicate log lines and tells
 * SweepScene which sources to re-judge. DetectedSources is a bounded list of sources, muted or
 * not, with the volume each had when first recorded, so UnmuteSource can put it back. Both
 * collections are static and shared by the patches, the sweeps and the panic and restore actions,
 * and ResetForNewLevel empties both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelonLoader;
using Il2CppSLZ.Bonelab;

namespace MapCopyrightSilencer
{
    /// <summary>
    /// Source may point at a destroyed object until PurgeInvalidSources removes the entry.
    /// OriginalVolume is what UnmuteSource restores.
    /// </summary>
    public class TrackedAudio
    {
        public string ClipName { get; set; } = string.Empty;
        public string ObjectName { get; set; } = string.Empty;
        public AudioSource Source { get; set; }
        public float Duration { get; set; }
        public bool IsMuted { get; set; }
        public float OriginalVolume { get; set; } = 1f;
    }

    public static partial class AudioSilencer
    {
        private static readonly HashSet<int> SilencedInstanceIds = new HashSet<int>();
        public static readonly List<TrackedAudio> DetectedSources = new List<TrackedAudio>();

        /// <summary>
        /// Besides the null test, rejects wrappers that Il2CppInterop reports as collected and
        /// those whose cached native pointer is zero. Any exception while reading them also counts
        /// as invalid.
        /// </summary>
        public static bool IsSourceValid(AudioSource source)
        {
            if (source == null)
                return false;

            try
            {
                if (source.WasCollected)
                    return false;

                if (source.m_CachedPtr == IntPtr.Zero)
                    return false;

                return source.gameObject != null;
            }
            catch
            {
                return false;
            }
        }

        public static void PurgeInvalidSources()
        {
            DetectedSources.RemoveAll(t => !IsSourceValid(t.Source));
        }

        public static void ResetForNewLevel()
        {
            SilencedInstanceIds.Clear();
            NotifiedClipNames.Clear();
            DetectedSources.Clear();
            MelonLogger.Msg("[MapCopyrightSilencer] Cleared all audio sources for new level.");
        }

        /// <summary>
        /// Skips sources without a clip or owned by the player, so radio and sweep calls keep the
        /// same player protection as ShouldMute.
        /// </summary>
        public static void SilenceSource(AudioSource source, string reason)
        {
            if (source == null)
                return;

            if (source.clip == null)
                return;

            if (AudioFilter.IsPlayerAudio(source.gameObject))
                return;

            try
            {
                int instanceId = source.GetInstanceID();
                AudioClip clip = source.clip;
                string clipName = clip != null ? clip.name : "(stream / unknown)";
                float length = clip != null ? clip.length : 0f;
                string goName = source.gameObject != null ? source.gameObject.name : "unknown";

                // Recorded before the volume is zeroed so a new entry captures the real volume. In
                // the other order it would capture 0 and UnmuteSource would fall back to 1.
                UpdateTrackedAudio(source, clipName, goName, length, true);

                if (ModConfig.HardStopInsteadOfMute.Value)
                {
                    source.Stop();
                }
                else
                {
                    source.mute = true;
                    source.volume = 0f;
                }

                // Sweeps and repeated Play calls silence the same source many times; the id set
                // keeps the log line to once per source.
                if (!SilencedInstanceIds.Contains(instanceId))
                {
                    SilencedInstanceIds.Add(instanceId);
                    MelonLogger.Msg($"[MapCopyrightSilencer] Silenced: '{goName}' | Clip: '{clipName}' ({Math.Round(length, 1)}s) -> Reason: {reason}");

                    if (ModConfig.ShowNotifications.Value && !NotifiedClipNames.Contains(clipName))
                    {
                        NotifiedClipNames.Add(clipName);
                        SendNotification(clipName, length);
                    }
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error while silencing AudioSource: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the volume remembered in DetectedSources, or 1 when the source is untracked or
        /// stored a non-positive value. Playback is not restarted, so a hard-stopped source stays
        /// stopped.
        /// </summary>
        public static void UnmuteSource(AudioSource source)
        {
            if (source == null)
                return;

            try
            {
                int id = source.GetInstanceID();
                SilencedInstanceIds.Remove(id);

                source.mute = false;

                var data = DetectedSources.Find(t => t.Source != null && t.Source.GetInstanceID() == id);
                if (data != null)
                {
                    source.volume = data.OriginalVolume > 0f ? data.OriginalVolume : 1f;
                    data.IsMuted = false;
                }
                else
                {
                    source.volume = 1f;
                }

                MelonLogger.Msg($"[MapCopyrightSilencer] Unmuted AudioSource: '{source.name}'");
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error while unmuting AudioSource: " + ex.Message);
            }
        }

        /// <summary>
        /// Covers every AudioSource, including inactive ones. Pruning runs before the enabled and
        /// map checks, so stale entries are removed even while the mod is off.
        /// </summary>
        public static void SweepScene()
        {
            PurgeInvalidSources();

            if (!ModConfig.Enabled.Value)
                return;

            if (ModConfig.MuteCustomMapsOnly.Value && !LevelTracker.IsCustomMap)
                return;

            try
            {
                var sources = UnityEngine.Object.FindObjectsOfType<AudioSource>(true);
                if (sources != null)
                {
                    foreach (var src in sources)
                    {
                        if (src == null)
                            continue;

                        var clip = src.clip;
                        var go = src.gameObject;
                        int id = src.GetInstanceID();

                        // Already-silenced sources are re-judged, not skipped. If the filter now
                        // says no, because of a config change, a swapped clip or no clip, they are
                        // unmuted. Otherwise a source whose mute was cleared or whose volume rose
                        // above 0.001 is forced silent again. As a result, panic-muted sources the
                        // filter would not mute are unmuted here.
                        if (SilencedInstanceIds.Contains(id))
                        {
                            string reasonCheck;
                            if (clip == null || !AudioFilter.ShouldMute(clip, go, out reasonCheck))
                            {
                                UnmuteSource(src);
                            }
                            else
                            {
                                if (!src.mute || src.volume > 0.001f)
                                {
                                    src.mute = true;
                                    src.volume = 0f;
                                }
                            }
                            continue;
                        }

                        if (clip == null)
                            continue;

                        string reason;
                        if (AudioFilter.ShouldMute(clip, go, out reason))
                        {
                            SilenceSource(src, reason);
                        }
                        else
                        {
                            // Sources that pass the filter are still recorded as unmuted, so the
                            // list shows everything inspected.
                            string clipName = clip != null ? clip.name : "(no clip)";
                            string goName = go != null ? go.name : "unknown";
                            float length = clip != null ? clip.length : 0f;
                            UpdateTrackedAudio(src, clipName, goName, length, false);
                        }
                    }
                }

                if (ModConfig.MuteRadios.Value)
                {
                    SweepRadios();
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error during SweepScene: " + ex.Message);
            }
        }

        public static void SweepRadios()
        {
            try
            {
                var radios = UnityEngine.Object.FindObjectsOfType<RadioPlayer>(true);
                if (radios != null)
                {
                    foreach (var radio in radios)
                    {
                        if (radio == null)
                            continue;

                        SilenceRadio(radio);
                    }
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error while sweeping radios: " + ex.Message);
            }
        }

        /// <summary>
        /// Zeroes the radio's own volume fields first. Its two players' sources then go through
        /// SilenceSource, which leaves a clipless source alone while the radio fields stay at zero.
        /// </summary>
        public static void SilenceRadio(RadioPlayer radio)
        {
            try
            {
                radio.mainVolume = 0f;
                radio.announcementVolume = 0f;
                radio.cashedBaseVolume = 0f;

                if (radio.mainAP != null && radio.mainAP.source != null)
                {
                    SilenceSource(radio.mainAP.source, "Map RadioPlayer");
                }

                if (radio.announcementAP != null && radio.announcementAP.source != null)
                {
                    SilenceSource(radio.announcementAP.source, "Map RadioPlayer Announcement");
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error muting RadioPlayer: " + ex.Message);
            }
        }

        /// <summary>
        /// Mutes every source without consulting the filter, player audio included, and records
        /// each id but adds nothing to DetectedSources. The radio sweep runs even when MuteRadios
        /// is off.
        /// </summary>
        public static void PanicMuteAll()
        {
            try
            {
                var sources = UnityEngine.Object.FindObjectsOfType<AudioSource>(true);
                if (sources != null)
                {
                    int count = 0;
                    foreach (var src in sources)
                    {
                        if (src == null)
                            continue;

                        src.mute = true;
                        src.volume = 0f;
                        SilencedInstanceIds.Add(src.GetInstanceID());
                        count++;
                    }
                    MelonLogger.Msg($"[MapCopyrightSilencer] PANIC: Force-muted {count} AudioSources!");
                    SendNotification("PANIC ACTIVATED", 0f, "Force-muted all scene audio!");
                }

                SweepRadios();
            }
            catch (Exception ex)
            {
                MelonLogger.Error($"Error in PanicMuteAll: {ex}");
            }
        }

        /// <summary>
        /// Sets every source and radio field to 1 rather than to recorded volumes. It then forgets
        /// the silenced ids, so the next SweepScene treats every source as new and may silence
        /// matching ones again.
        /// </summary>
        public static void RestoreAll()
        {
            try
            {
                var sources = UnityEngine.Object.FindObjectsOfType<AudioSource>(true);
                if (sources != null)
                {
                    foreach (var src in sources)
                    {
                        if (src == null)
                            continue;

                        src.mute = false;
                        src.volume = 1f;
                    }
                }

                SilencedInstanceIds.Clear();
                foreach (var t in DetectedSources)
                {
                    t.IsMuted = false;
                }

                var radios = UnityEngine.Object.FindObjectsOfType<RadioPlayer>(true);
                if (radios != null)
                {
                    foreach (var radio in radios)
                    {
                        if (radio == null)
                            continue;

                        radio.mainVolume = 1f;
                        radio.announcementVolume = 1f;
                        radio.cashedBaseVolume = 1f;
                    }
                }

                MelonLogger.Msg("[MapCopyrightSilencer] Restored all audio sources.");
            }
            catch (Exception ex)
            {
                MelonLogger.Error($"Error in RestoreAll: {ex}");
            }
        }

        /// <summary>
        /// Updates the entry with the same instance id in place, keeping its first OriginalVolume,
        /// or else appends one. With 61 entries the oldest unmuted one is dropped first (the oldest
        /// of all when every entry is muted), so the list never grows past 61 and muted sources keep
        /// the volume to restore. A volume at or below 0.001 is recorded as 1.
        /// </summary>
        private static void UpdateTrackedAudio(AudioSource source, string clipName, string goName, float length, bool isMuted)
        {
            int id = source.GetInstanceID();
            var existing = DetectedSources.Find(t => t.Source != null && t.Source.GetInstanceID() == id);
            if (existing != null)
            {
                existing.ClipName = clipName;
                existing.ObjectName = goName;
                existing.Duration = length;
                existing.IsMuted = isMuted;
            }
            else
            {
                if (DetectedSources.Count > 60)
                {
                    int oldestUnmuted = DetectedSources.FindIndex(t => !t.IsMuted);
                    DetectedSources.RemoveAt(oldestUnmuted >= 0 ? oldestUnmuted : 0);
                }

                DetectedSources.Add(new TrackedAudio
                {
                    Source = source,
                    ClipName = clipName,
                    ObjectName = goName,
                    Duration = length,
                    IsMuted = isMuted,
                    OriginalVolume = source.volume > 0.001f ? source.volume : 1f
                });
            }
        }
    }
}
