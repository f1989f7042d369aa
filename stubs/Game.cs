/*
 * Stand-in for the game's own classes that the mod touches: the map radio with its two audio
 * players, and the player's rig. The radio keeps its volumes and starts or stops its main source.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Il2CppSLZ.Bonelab
{
    public class AudioPlayer
    {
        public AudioSource source;
    }

    public class RadioPlayer : MonoBehaviour
    {
        public float mainVolume = 1f;
        public float announcementVolume = 1f;
        public float cashedBaseVolume = 1f;
        public AudioPlayer mainAP;
        public AudioPlayer announcementAP;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            mainAP.source.volume = mainVolume;
            mainAP.source.Play();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MainTrigger()
        {
            if (mainAP.source.isPlaying)
            {
                mainAP.source.Stop();
            }
            else
            {
                Start();
            }
        }
    }
}

namespace Il2CppSLZ.Marrow
{
    public class RigManager : MonoBehaviour
    {
    }
}
