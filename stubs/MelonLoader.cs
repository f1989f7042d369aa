/*
 * Stand-in for MelonLoader: the melon base class and assembly attributes that the loader reads,
 * the console logger, and preferences kept in UserData/MelonPreferences.cfg under the working
 * directory (the game folder), a TOML table per category, read and written through Tomlet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tomlet;
using Tomlet.Models;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon()
        {
        }

        public virtual void OnUpdate()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }

        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonGameAttribute : Attribute
    {
        public MelonGameAttribute(string developer, string name)
        {
            Developer = developer;
            Name = name;
        }

        public string Developer { get; }
        public string Name { get; }
    }

    public static class MelonLogger
    {
        /// <summary>
        /// Writes only the bare text to the console; MelonLoader's own logger also stamps the time
        /// and the melon's name and keeps a log file.
        /// </summary>
        public static void Msg(string message)
        {
            Console.WriteLine(message);
        }

        public static void Warning(string message)
        {
            Console.WriteLine("[WARNING] " + message);
        }

        public static void Error(string message)
        {
            Console.WriteLine("[ERROR] " + message);
        }
    }

    public static class MelonPreferences
    {
        internal static readonly string FilePath = Path.Combine("UserData", "MelonPreferences.cfg");

        public static MelonPreferences_Category CreateCategory(string identifier, string displayName)
        {
            return new MelonPreferences_Category(identifier, displayName);
        }

        internal static TomlDocument ReadFile()
        {
            return File.Exists(FilePath) ? TomlParser.ParseFile(FilePath) : TomlDocument.CreateEmpty();
        }
    }

    public class MelonPreferences_Category
    {
        private readonly List<MelonPreferences_Entry> _entries = new List<MelonPreferences_Entry>();
        private readonly TomlTable _saved;

        internal MelonPreferences_Category(string identifier, string displayName)
        {
            Identifier = identifier;
            DisplayName = displayName;
            _saved = MelonPreferences.ReadFile().TryGetValue(identifier, out TomlValue table) ? table as TomlTable : null;
        }

        public string Identifier { get; }
        public string DisplayName { get; }

        /// <summary>Takes the value saved in the file when there is one, else the default.</summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName, string description)
        {
            var entry = new MelonPreferences_Entry<T>(identifier, description) { Value = defaultValue };
            if (_saved != null && _saved.TryGetValue(identifier, out TomlValue value))
            {
                entry.Value = TomletMain.To<T>(value);
            }
            _entries.Add(entry);
            return entry;
        }

        /// <summary>Rewrites this category's table and keeps the other categories in the file.</summary>
        public void SaveToFile()
        {
            var document = TomlDocument.CreateEmpty();
            foreach (var other in MelonPreferences.ReadFile())
            {
                if (other.Key != Identifier)
                    document.PutValue(other.Key, other.Value);
            }

            var table = new TomlTable();
            foreach (var entry in _entries)
            {
                table.PutValue(entry.Identifier, entry.ToToml());
            }
            document.PutValue(Identifier, table);

            Directory.CreateDirectory(Path.GetDirectoryName(MelonPreferences.FilePath));
            File.WriteAllText(MelonPreferences.FilePath, document.SerializedValue);
        }
    }

    public abstract class MelonPreferences_Entry
    {
        protected MelonPreferences_Entry(string identifier, string description)
        {
            Identifier = identifier;
            Description = description;
        }

        public string Identifier { get; }
        public string Description { get; }

        internal abstract TomlValue ToToml();
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        internal MelonPreferences_Entry(string identifier, string description) : base(identifier, description)
        {
        }

        public T Value { get; set; }

        internal override TomlValue ToToml()
        {
            TomlValue value = TomletMain.ValueFrom(Value);
            value.Comments.PrecedingComment = Description;
            return value;
        }
    }
}
