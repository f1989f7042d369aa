/*
 * Stand-in for Unity's engine: objects with instance ids that live until Destroy, game objects in
 * a transform hierarchy with components, audio clips and sources, colours and the game clock. It
 * plays no sound; a source only keeps its state, and a one-shot writes a line to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, no equality operator is overloaded here, so a destroyed object still compares
    /// unequal to null; only WasCollected and a zero m_CachedPtr mark it.
    /// </summary>
    public class Object
    {
        private static readonly List<Object> LiveObjects = new List<Object>();
        private static int _lastInstanceId;
        private readonly int _instanceId;
        private string _name = string.Empty;

        protected Object()
        {
            _instanceId = ++_lastInstanceId;
            m_CachedPtr = new IntPtr(_instanceId);
            LiveObjects.Add(this);
        }

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool WasCollected { get; private set; }

        public IntPtr m_CachedPtr { get; private set; }

        public int GetInstanceID()
        {
            return _instanceId;
        }

        /// <summary>
        /// includeInactive is ignored: every live object of the type is returned, in creation
        /// order.
        /// </summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return LiveObjects.OfType<T>().ToArray();
        }

        /// <summary>
        /// Removal is immediate and touches only this object, whereas Unity destroys at the end of
        /// the frame and takes a game object's components and children with it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            LiveObjects.Remove(obj);
            obj.WasCollected = true;
            obj.m_CachedPtr = IntPtr.Zero;
        }
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return new T { gameObject = this };
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }

        public void SetParent(Transform parent)
        {
            this.parent = parent;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parent)
            {
                if (t == parent)
                    return true;
            }
            return false;
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class AudioClip : Object
    {
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    public class AudioSource : MonoBehaviour
    {
        public AudioClip clip { get; set; }

        public bool mute { get; set; }

        public float volume { get; set; } = 1f;

        /// <summary>Settable so that the stand-in game can start a play-on-awake source.</summary>
        public bool isPlaying { get; set; }

        public void Stop()
        {
            isPlaying = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Play()
        {
            isPlaying = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Play(ulong delay)
        {
            isPlaying = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayDelayed(float delay)
        {
            isPlaying = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayScheduled(double time)
        {
            isPlaying = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayOneShot(AudioClip clip)
        {
            Console.WriteLine($"[AudioSource] '{name}' played one-shot '{clip.name}'");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Console.WriteLine($"[AudioSource] '{name}' played one-shot '{clip.name}'");
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color cyan => new Color(0f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
    }

    public static class Time
    {
        /// <summary>The game clock in seconds; the stand-in game moves it on.</summary>
        public static float time { get; set; }
    }
}
