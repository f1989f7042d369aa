using HarmonyLib;
using MelonLoader;
using System;
using UnityEngine;

namespace MapCopyrightSilencer
{
    [HarmonyPatch]
    public static class AudioPatches
    {
        // 1. Intercept standard AudioSource.Play()
        [HarmonyPatch(typeof(AudioSource), nameof(AudioSource.Play), new Type[] { })]
        [HarmonyPrefix]
        public static bool Prefix_AudioSource_Play(AudioSource __instance)
        {
            try
            {
                if (__instance == null)
                    return true;

                if (AudioFilter.ShouldMute(__instance.clip, __instance.gameObject, out string reason))
                {
                    AudioSilencer.SilenceSource(__instance, reason);

                    if (ModConfig.HardStopInsteadOfMute.Value)
                    {
                        return false; // Skip original if hard stopping
                    }
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error in Prefix_AudioSource_Play: " + ex.Message);
            }

            return true;
        }

        // 2. Intercept AudioSource.Play(double delay)
        [HarmonyPatch(typeof(AudioSource), nameof(AudioSource.Play), new Type[] { typeof(double) })]
        [HarmonyPrefix]
        public static bool Prefix_AudioSource_Play_Double(AudioSource __instance)
        {
            return Prefix_AudioSource_Play(__instance);
        }

        // 3. Intercept AudioSource.PlayDelayed()
        [HarmonyPatch(typeof(AudioSource), nameof(AudioSource.PlayDelayed), new Type[] { typeof(float) })]
        [HarmonyPrefix]
        public static bool Prefix_AudioSource_PlayDelayed(AudioSource __instance)
        {
            return Prefix_AudioSource_Play(__instance);
        }

        // 4. Intercept AudioSource.PlayScheduled()
        [HarmonyPatch(typeof(AudioSource), nameof(AudioSource.PlayScheduled), new Type[] { typeof(double) })]
        [HarmonyPrefix]
        public static bool Prefix_AudioSource_PlayScheduled(AudioSource __instance)
        {
            return Prefix_AudioSource_Play(__instance);
        }

        // 5. Intercept AudioSource.PlayOneShot(AudioClip)
        [HarmonyPatch(typeof(AudioSource), nameof(AudioSource.PlayOneShot), new Type[] { typeof(AudioClip) })]
        [HarmonyPrefix]
        public static bool Prefix_AudioSource_PlayOneShot1(AudioSource __instance, AudioClip clip)
        {
            return HandleOneShot(__instance, clip);
        }

        // 6. Intercept AudioSource.PlayOneShot(AudioClip, float)
        [HarmonyPatch(typeof(AudioSource), nameof(AudioSource.PlayOneShot), new Type[] { typeof(AudioClip), typeof(float) })]
        [HarmonyPrefix]
        public static bool Prefix_AudioSource_PlayOneShot2(AudioSource __instance, AudioClip clip, float volumeScale)
        {
            return HandleOneShot(__instance, clip);
        }

        private static bool HandleOneShot(AudioSource __instance, AudioClip clip)
        {
            try
            {
                if (clip != null)
                {
                    if (AudioFilter.ShouldMute(clip, __instance != null ? __instance.gameObject : null, out string reason))
                    {
                        AudioSource source = __instance;
                        if (source != null)
                        {
                            AudioSilencer.SilenceSource(source, reason);
                        }
                        return false; // Skip PlayOneShot
                    }
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error in HandleOneShot: " + ex.Message);
            }

            return true;
        }

        // 7. Intercept Il2CppSLZ.Bonelab.RadioPlayer Start/MainTrigger
        [HarmonyPatch(typeof(Il2CppSLZ.Bonelab.RadioPlayer), nameof(Il2CppSLZ.Bonelab.RadioPlayer.Start))]
        [HarmonyPostfix]
        public static void Postfix_RadioPlayer_Start(Il2CppSLZ.Bonelab.RadioPlayer __instance)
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

        [HarmonyPatch(typeof(Il2CppSLZ.Bonelab.RadioPlayer), nameof(Il2CppSLZ.Bonelab.RadioPlayer.MainTrigger))]
        [HarmonyPrefix]
        public static bool Prefix_RadioPlayer_MainTrigger(Il2CppSLZ.Bonelab.RadioPlayer __instance)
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
                        return false; // Prevent radio from activating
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
