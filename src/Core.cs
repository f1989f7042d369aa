/*
 * The melon class that MelonLoader creates. At start it reads the settings, builds the BoneMenu
 * page and hooks level loads. On each load it resets the mod's record and the sounds list, then
 * sweeps the scene a little later and again at a fixed interval while the level runs.
 */
using System;
using BoneLib;
using MapCopyrightSilencer;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(Core), "MapCopyrightSilencer", "1.0.0", "")]
[assembly: MelonGame("Stress Level Zero", "BONELAB")]

namespace MapCopyrightSilencer
{
    public class Core : MelonMod
    {
        private const float FirstSweepDelaySeconds = 2f;
        private const float SweepIntervalSeconds = 5f;

        private bool _levelLoaded;
        private bool _firstSweepDone;
        private float _nextSweepTime;

        public override void OnInitializeMelon()
        {
            ModConfig.Init();
            BoneMenuIntegration.SetupMenu();
            Hooking.OnLevelLoaded += OnLevelLoaded;
            MelonLogger.Msg("[MapCopyrightSilencer] Initialized.");
        }

        public override void OnUpdate()
        {
            if (!_levelLoaded || Time.time < _nextSweepTime)
                return;

            try
            {
                _nextSweepTime = Time.time + SweepIntervalSeconds;
                AudioSilencer.SweepScene();
                if (!_firstSweepDone)
                {
                    _firstSweepDone = true;
                    BoneMenuIntegration.RefreshAudioListPage();
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error in OnUpdate: " + ex.Message);
            }
        }

        private void OnLevelLoaded(LevelInfo info)
        {
            try
            {
                LevelTracker.OnLevelLoaded(info);
                AudioSilencer.ResetForNewLevel();
                BoneMenuIntegration.ClearAudioList();
                _levelLoaded = true;
                _firstSweepDone = false;
                _nextSweepTime = Time.time + FirstSweepDelaySeconds;
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Error in OnLevelLoaded: " + ex.Message);
            }
        }
    }
}
