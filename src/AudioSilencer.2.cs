using BoneLib.Notifications;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using MelonLoader;
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppSLZ.Bonelab;
using UnityEngine;

namespace MapCopyrightSilencer
{
    public class TrackedAudio
    {
        public AudioSource Source { get; set; }
        public string ClipName { get; set; } = string.Empty;
        public string ObjectName { get; set; } = string.Empty;
        public float Duration { get; set; }
        public bool IsMuted { get; set; }
        public float OriginalVolume { get; set; } = 1f;
    }

    public static class AudioSilencer
    {
        private static readonly HashSet<int> SilencedInstanceIds = new HashSet<int>();
        private static readonly HashSet<string> NotifiedClipNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public static readonly List<TrackedAudio> DetectedSources = new List<TrackedAudio>();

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

        public static void SilenceSource(AudioSource source, string reason)
        {
            if (source == null)
                return;

            try
            {
                int instanceId = source.GetInstanceID();
                AudioClip clip = source.clip;
                string clipName = clip != null ? clip.name : "(stream / unknown)";
                float length = clip != null ? clip.length : 0f;
                string goName = source.gameObject != null ? source.gameObject.name : "unknown";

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

        public static void UnmuteSource(AudioSource source)
        {
            if (source == null)
                return;

            try
            {
                int instanceId = source.GetInstanceID();
                SilencedInstanceIds.Remove(instanceId);
                source.mute = false;

                var tracked = DetectedSources.Find(t => t.Source != null && t.Source.GetInstanceID() == instanceId);
                if (tracked != null)
                {
                    source.volume = tracked.OriginalVolume > 0f ? tracked.OriginalVolume : 1f;
                    tracked.IsMuted = false;
                }
                else
                {
                    source.volume = 1f;
                }

                MelonLogger.Msg("[MapCopyrightSilencer] Unmuted AudioSource: '" + source.name + "'");
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error while unmuting AudioSource: " + ex.Message);
            }
        }

        public static void SweepScene()
        {
            PurgeInvalidSources();
            if (!ModConfig.Enabled.Value)
                return;

            if (ModConfig.MuteCustomMapsOnly.Value && !LevelTracker.IsCustomMap)
                return;

            try
            {
                Il2CppArrayBase<AudioSource> allSources = UnityEngine.Object.FindObjectsOfType<AudioSource>(true);
                if (allSources != null)
                {
                    foreach (AudioSource source in allSources)
                    {
                        if (source == null)
                            continue;

                        AudioClip clip = source.clip;
                        GameObject go = source.gameObject;
                        int instanceId = source.GetInstanceID();

                        if (SilencedInstanceIds.Contains(instanceId))
                        {
                            if (!source.mute || source.volume > 0.001f)
                            {
                                source.mute = true;
                                source.volume = 0f;
                            }
                            continue;
                        }

                        if (AudioFilter.ShouldMute(clip, go, out string reason))
                        {
                            SilenceSource(source, reason);
                        }
                        else
                        {
                            string clipName = clip != null ? clip.name : "(no clip)";
                            string goName = go != null ? go.name : "unknown";
                            float length = clip != null ? clip.length : 0f;
                            UpdateTrackedAudio(source, clipName, goName, length, false);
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
                Il2CppArrayBase<RadioPlayer> radios = UnityEngine.Object.FindObjectsOfType<RadioPlayer>(true);
                if (radios != null)
                {
                    foreach (RadioPlayer radio in radios)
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

        public static void PanicMuteAll()
        {
            try
            {
                Il2CppArrayBase<AudioSource> allSources = UnityEngine.Object.FindObjectsOfType<AudioSource>(true);
                if (allSources != null)
                {
                    int count = 0;
                    foreach (AudioSource source in allSources)
                    {
                        if (source == null)
                            continue;

                        source.mute = true;
                        source.volume = 0f;
                        SilencedInstanceIds.Add(source.GetInstanceID());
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

        public static void RestoreAll()
        {
            try
            {
                Il2CppArrayBase<AudioSource> allSources = UnityEngine.Object.FindObjectsOfType<AudioSource>(true);
                if (allSources != null)
                {
                    foreach (AudioSource source in allSources)
                    {
                        if (source == null)
                            continue;

                        source.mute = false;
                        source.volume = 1f;
                    }
                }

                SilencedInstanceIds.Clear();
                foreach (var tracked in DetectedSources)
                {
                    tracked.IsMuted = false;
                }

                Il2CppArrayBase<RadioPlayer> radios = UnityEngine.Object.FindObjectsOfType<RadioPlayer>(true);
                if (radios != null)
                {
                    foreach (RadioPlayer radio in radios)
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
                if (DetectedSources.Count > 60) DetectedSources.RemoveAt(0);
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

        private static void SendNotification(string clipName, float length, string customMsg = null)
        {
            try
            {
                string message = customMsg ?? $"Blocked music:\n{clipName} ({Math.Round(length)}s)";
                Notifier.Send(new Notification
                {
                    Title = "Copyright Silencer",
                    Message = message,
                    Type = NotificationType.Warning,
                    PopupLength = 3.5f,
                    ShowTitleOnPopup = true
                });
            }
            catch
            {
                // Ignore errors if BoneLib notifications fail or are not loaded yet
            }
        }
    }
}
