/*
 * Stand-in for BoneLib: the player's rig, the level-loaded hook, BoneMenu pages of functions,
 * bools and sub-pages that the stand-in game prints and presses, and notifications written to the
 * console instead of shown as popups.
 */
using System;
using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace BoneLib
{
    public static class Player
    {
        /// <summary>The current level's rig; the stand-in game sets it when a level loads.</summary>
        public static RigManager RigManager { get; set; }
    }

    public struct LevelInfo
    {
        public string barcode;
        public string title;

        public LevelInfo(string barcode, string title)
        {
            this.barcode = barcode;
            this.title = title;
        }
    }

    public static class Hooking
    {
        public static event Action<LevelInfo> OnLevelLoaded;

        /// <summary>Called by the stand-in game after it loads a level.</summary>
        public static void RaiseLevelLoaded(LevelInfo info)
        {
            OnLevelLoaded?.Invoke(info);
        }
    }
}

namespace BoneLib.BoneMenu
{
    public abstract class Element
    {
        protected Element(string name, Color color)
        {
            Name = name;
            Color = color;
        }

        public string Name { get; }
        public Color Color { get; }

        /// <summary>The player's press on the element.</summary>
        public abstract void Press();
    }

    public class FunctionElement : Element
    {
        private readonly Action _action;

        internal FunctionElement(string name, Color color, Action action) : base(name, color)
        {
            _action = action;
        }

        public override void Press()
        {
            _action();
        }
    }

    public class BoolElement : Element
    {
        private readonly Action<bool> _callback;

        internal BoolElement(string name, Color color, bool value, Action<bool> callback) : base(name, color)
        {
            Value = value;
            _callback = callback;
        }

        public bool Value { get; private set; }

        public override void Press()
        {
            Value = !Value;
            _callback(Value);
        }
    }

    /// <summary>A page is also the element that links it from its parent page.</summary>
    public class Page : Element
    {
        private Page _parent;

        private Page(string name, Color color, Page parent) : base(name, color)
        {
            _parent = parent;
        }

        public static Page Root { get; } = new Page("Root", Color.white, null);

        public List<Element> Elements { get; } = new List<Element>();

        public Page CreatePage(string name, Color color)
        {
            return Add(new Page(name, color, this));
        }

        public FunctionElement CreateFunction(string name, Color color, Action action)
        {
            return Add(new FunctionElement(name, color, action));
        }

        public BoolElement CreateBool(string name, Color color, bool value, Action<bool> callback)
        {
            return Add(new BoolElement(name, color, value, callback));
        }

        public void RemoveAll()
        {
            Elements.Clear();
        }

        /// <summary>Opening a page does nothing here; the stand-in game walks into it by name.</summary>
        public override void Press()
        {
        }

        internal void Unlink()
        {
            _parent?.Elements.Remove(this);
            _parent = null;
        }

        private T Add<T>(T element) where T : Element
        {
            Elements.Add(element);
            return element;
        }
    }

    public static class Menu
    {
        public static void DestroyPage(Page page)
        {
            page.Unlink();
        }
    }
}

namespace BoneLib.Notifications
{
    public enum NotificationType
    {
        Warning
    }

    public class Notification
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public NotificationType Type { get; set; }
        public float PopupLength { get; set; }
        public bool ShowTitleOnPopup { get; set; }
    }

    public static class Notifier
    {
        public static void Send(Notification notification)
        {
            Console.WriteLine($"[Notification] {notification.Title}: {notification.Message.Replace('\n', ' ')}");
        }
    }
}
