/*
 * Hooks Unity's AudioSource play calls and the game's RadioPlayer through Harmony, so playback
 * passes through AudioFilter first. A Harmony prefix that returns false skips the original method.
 * Every hook catches and logs its own errors, and prefixes then return true so the game's call
 * still runs.
 */
using System;
using UnityEngine;
using HarmonyLib;
using MelonLoader;
using Il2CppSLZ.Bonelab;

namespace MapCopyrightSilencer
{
    [HarmonyPatch]
    public static class AudioPatches
    {
        /// <summary>
        /// A null source or one without a clip plays untouched. When the clip is muted,
        /// SilenceSource has already stopped the source or zeroed its volume. With
        /// HardStopInsteadOfMute, returning false keeps Play from restarting it; otherwise Play
        /// runs and the source plays muted.
        /// </summary>
        [HarmonyPatch(typeof(AudioSource), "Play", new Type[] { })]
        [HarmonyPrefix]
        public static bool Prefix_AudioSource_Play(AudioSource __instance)
        {
            try
            {
                if (__instance == null || __instance.clip == null)
                    return true;

                string reason;
                if (AudioFilter.ShouldMute(__instance.clip, __instance.gameObject, out reason))
                {
                    AudioSilencer.SilenceSource(__instance, reason);
                    if (ModConfig.HardStopInsteadOfMute.Value)
                    {
                        return false; // Ultra secure: skip playing entirely
                    }
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error in Prefix_AudioSource_Play: " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// The delayed and scheduled variants reuse the same decision; their time arguments are not
        /// inspected.
        /// </summary>
        [HarmonyPatch(typeof(AudioSource), "Play", new Type[] { typeof(ulong) })]
        [HarmonyPrefix]
        public static bool Prefix_AudioSource_Play_Ulong(AudioSource __instance)
        {
            return Prefix_AudioSource_Play(__instance);
        }

        [HarmonyPatch(typeof(AudioSource), "PlayDelayed", new Type[] { typeof(float) })]
        [HarmonyPrefix]
        public static bool Prefix_AudioSource_PlayDelayed(AudioSource __instance)
        {
            return Prefix_AudioSource_Play(__instance);
        }

        [HarmonyPatch(typeof(AudioSource), "PlayScheduled", new Type[] { typeof(double) })]
        [HarmonyPrefix]
        public static bool Prefix_AudioSource_PlayScheduled(AudioSource __instance)
        {
            return Prefix_AudioSource_Play(__instance);
        }

        [HarmonyPatch(typeof(AudioSource), "PlayOneShot", new Type[] { typeof(AudioClip) })]
        [HarmonyPrefix]
        public static bool Prefix_AudioSource_PlayOneShot1(AudioSource __instance, AudioClip clip)
        {
            return HandleOneShot(__instance, clip);
        }

        [HarmonyPatch(typeof(AudioSource), "PlayOneShot", new Type[] { typeof(AudioClip), typeof(float) })]
        [HarmonyPrefix]
        public static bool Prefix_AudioSource_PlayOneShot2(AudioSource __instance, AudioClip clip, float volumeScale)
        {
            return HandleOneShot(__instance, clip);
        }

        /// <summary>
        /// A one-shot plays a clip passed as an argument, not the source's own clip, so the filter
        /// judges that argument and only this call is skipped. The source is not muted or recorded
        /// in AudioSilencer, and its later sounds are judged afresh.
        /// </summary>
        private static bool HandleOneShot(AudioSource __instance, AudioClip clip)
        {
            try
            {
                if (clip != null)
                {
                    string reason;
                    GameObject go = __instance != null ? __instance.gameObject : null;
                    if (AudioFilter.ShouldMute(clip, go, out reason))
                    {
                        MelonLogger.Msg($"[MapCopyrightSilencer] Blocked OneShot track: '{clip.name}' ({reason})");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error in HandleOneShot: " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Silences each radio as it starts, under the same enabled and custom-map conditions as
        /// ShouldMute but without any clip checks.
        /// </summary>
        [HarmonyPatch(typeof(RadioPlayer), "Start")]
        [HarmonyPostfix]
        public static void Postfix_RadioPlayer_Start(RadioPlayer __instance)
        {
            try
            {
                if (__instance == null)
                    return;

                if (ModConfig.Enabled.Value && ModConfig.MuteRadios.Value)
                {
                    if (!ModConfig.MuteCustomMapsOnly.Value || LevelTracker.IsCustomMap)
                    {
                        AudioSilencer.SilenceRadio(__instance);
                    }
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error in Postfix_RadioPlayer_Start: " + ex.Message);
            }
        }

        /// <summary>
        /// While radios are being muted, a press on the radio re-zeroes it and is swallowed by
        /// returning false; otherwise the original MainTrigger runs.
        /// </summary>
        [HarmonyPatch(typeof(RadioPlayer), "MainTrigger")]
        [HarmonyPrefix]
        public static bool Prefix_RadioPlayer_MainTrigger(RadioPlayer __instance)
        {
            try
            {
                if (__instance == null)
                    return true;

                if (ModConfig.Enabled.Value && ModConfig.MuteRadios.Value)
                {
                    if (!ModConfig.MuteCustomMapsOnly.Value || LevelTracker.IsCustomMap)
                    {
                        AudioSilencer.SilenceRadio(__instance);
                        return false; // Prevent manual button triggers
                    }
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error in Prefix_RadioPlayer_MainTrigger: " + ex.Message);
            }

            return true;
        }
    }
}
