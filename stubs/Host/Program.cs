/*
 * Stand-in for BONELAB with MelonLoader: loads the mod as the loader does, then builds levels,
 * audio sources and radios, moves the game clock and drives BoneMenu from typed commands, one a
 * line on standard input, until the input ends. The working directory is the game folder, where
 * UserData/ lies. See the README for the commands.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BoneLib;
using BoneLib.BoneMenu;
using HarmonyLib;
using Il2CppSLZ.Bonelab;
using Il2CppSLZ.Marrow;
using MelonLoader;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Program
    {
        private const int FramesPerSecond = 60;

        private static MelonMod _melon;

        public static void Main()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            LoadMod();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Run(line);
            }
        }

        /// <summary>
        /// As MelonLoader does: the mod assembly's MelonInfo names the melon class, which is
        /// created; the assembly's Harmony patches are applied, then OnInitializeMelon is called.
        /// </summary>
        public static void LoadMod()
        {
            Assembly mod = Assembly.Load("MapCopyrightSilencer");
            var info = mod.GetCustomAttribute<MelonInfoAttribute>();
            _melon = (MelonMod)Activator.CreateInstance(info.SystemType);
            new Harmony(info.Name).PatchAll(mod);
            _melon.OnInitializeMelon();
            Console.WriteLine($"Loaded {info.Name} {info.Version}");
        }

        public static void Run(string line)
        {
            string[] args = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0 || args[0].StartsWith("#"))
                return;

            try
            {
                switch (args[0])
                {
                    case "level":
                        LoadLevel(args[1], args.Length > 2 ? string.Join(" ", args.Skip(2)) : args[1]);
                        break;
                    case "source":
                        var clip = new AudioClip(args[2], ParseFloat(args[3]));
                        var source = MakeObject(args[1]).AddComponent<AudioSource>();
                        source.clip = clip;
                        source.volume = args.Length > 4 ? ParseFloat(args[4]) : 1f;
                        source.isPlaying = true;
                        break;
                    case "play":
                        Play(Find<AudioSource>(args[1]), args.Length > 2 ? args[2] : string.Empty);
                        break;
                    case "oneshot":
                        Find<AudioSource>(args[1]).PlayOneShot(new AudioClip(args[2], ParseFloat(args[3])));
                        break;
                    case "radio":
                        MakeRadio(args[1], new AudioClip(args[2], ParseFloat(args[3])));
                        break;
                    case "trigger":
                        Find<RadioPlayer>(args[1]).MainTrigger();
                        break;
                    case "wait":
                        Wait(ParseFloat(args[1]));
                        break;
                    case "menu":
                        PrintPage(Page.Root, 0);
                        break;
                    case "click":
                        Click(line.Trim().Substring("click".Length).Trim());
                        break;
                    case "sources":
                        PrintSources();
                        break;
                    default:
                        Console.WriteLine($"unknown command: {args[0]}");
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"'{line.Trim()}' failed: {(ex is IndexOutOfRangeException ? "an argument is missing" : ex.Message)}");
            }
        }

        /// <summary>The first live component of that type on the object at path a/b/c.</summary>
        public static T Find<T>(string path) where T : Component
        {
            return Object.FindObjectsOfType<T>(true).FirstOrDefault(c => PathOf(c.transform) == path)
                ?? throw new ArgumentException($"no {typeof(T).Name} at '{path}'");
        }

        private static void LoadLevel(string barcode, string title)
        {
            // Every live object is destroyed, the old rig and all clips included, whereas a Unity
            // scene load spares objects marked to survive it.
            foreach (var obj in Object.FindObjectsOfType<Object>(true))
            {
                Object.Destroy(obj);
            }

            Player.RigManager = new GameObject("RigManager").AddComponent<RigManager>();
            Hooking.RaiseLevelLoaded(new LevelInfo(barcode, title));
        }

        private static void Play(AudioSource source, string variant)
        {
            switch (variant)
            {
                case "":
                    source.Play();
                    break;
                case "ulong":
                    source.Play(0UL);
                    break;
                case "delayed":
                    source.PlayDelayed(0f);
                    break;
                case "scheduled":
                    source.PlayScheduled(0d);
                    break;
                default:
                    throw new ArgumentException($"unknown play variant '{variant}'");
            }
        }

        private static void MakeRadio(string path, AudioClip clip)
        {
            var radio = MakeObject(path).AddComponent<RadioPlayer>();
            radio.mainAP = new AudioPlayer { source = MakeObject(path + "/MainAP").AddComponent<AudioSource>() };
            radio.mainAP.source.clip = clip;
            radio.announcementAP = new AudioPlayer { source = MakeObject(path + "/AnnouncementAP").AddComponent<AudioSource>() };
            // Unity calls Start itself before the object's first frame; here it runs at once, so
            // the main source plays at mainVolume as soon as the radio is made.
            radio.Start();
        }

        private static void Wait(float seconds)
        {
            // The clock moves in fixed 1/60 s frames, unlike the game's varying frame times. For
            // example, wait 2.5 gives 150 frames, each adding about 0.0167 s to Time.time and
            // calling OnUpdate once. A wait of 0.005 rounds to zero frames and does nothing.
            int frames = (int)Math.Round(seconds * FramesPerSecond);
            for (int i = 0; i < frames; i++)
            {
                Time.time += 1f / FramesPerSecond;
                _melon.OnUpdate();
            }
        }

        private static void PrintPage(Page page, int depth)
        {
            string indent = new string(' ', depth * 2);
            foreach (var element in page.Elements)
            {
                Console.WriteLine(element is BoolElement toggle ? $"{indent}{toggle.Name} = {toggle.Value}" : indent + element.Name);
                if (element is Page subPage)
                    PrintPage(subPage, depth + 1);
            }
        }

        private static void Click(string path)
        {
            Element element = null;
            Page page = Page.Root;
            foreach (string name in path.Split('/'))
            {
                element = page?.Elements.FirstOrDefault(e => e.Name == name) ?? throw new ArgumentException($"no menu element '{name}'");
                page = element as Page;
            }
            element.Press();
        }

        private static void PrintSources()
        {
            foreach (var s in Object.FindObjectsOfType<AudioSource>(true))
            {
                Console.WriteLine($"{PathOf(s.transform)} clip={s.clip?.name ?? "(none)"} length={s.clip?.length ?? 0f}s playing={s.isPlaying} mute={s.mute} volume={s.volume}");
            }
            foreach (var r in Object.FindObjectsOfType<RadioPlayer>(true))
            {
                Console.WriteLine($"{PathOf(r.transform)} mainVolume={r.mainVolume} announcementVolume={r.announcementVolume} cashedBaseVolume={r.cashedBaseVolume}");
            }
        }

        /// <summary>The object at path a/b/c, with the missing ones along it made.</summary>
        private static GameObject MakeObject(string path)
        {
            Transform parent = null;
            string[] names = path.Split('/');
            for (int i = 0; i < names.Length; i++)
            {
                string subPath = string.Join("/", names.Take(i + 1));
                var go = Object.FindObjectsOfType<GameObject>(true).FirstOrDefault(g => PathOf(g.transform) == subPath) ?? new GameObject(names[i]);
                go.transform.SetParent(parent);
                parent = go.transform;
            }
            return parent.gameObject;
        }

        private static string PathOf(Transform t)
        {
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }

        private static float ParseFloat(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
