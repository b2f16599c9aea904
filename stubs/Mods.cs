/*
 * Stand-in of the game (mods, their settings, and saving through Scribe) for running the mod here,
 * not the game. Settings and saves are plain XML files.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    public interface IExposable
    {
        void ExposeData();
    }

    public class ModContentPack
    {
        public readonly string RootDir;
        public readonly string Name;

        /// <summary>Reads the mod's name from About/About.xml in its folder.</summary>
        public ModContentPack(string rootDir)
        {
            RootDir = rootDir;
            string about = Path.Combine(rootDir, "About", "About.xml");
            Name = File.Exists(about) ? XDocument.Load(about).Root?.Element("name")?.Value : null;
            Name = Name ?? Path.GetFileName(rootDir);
        }

        public string FolderName => Path.GetFileName(Path.GetFullPath(RootDir).TrimEnd(Path.DirectorySeparatorChar));
    }

    public abstract class ModSettings : IExposable
    {
        public virtual void ExposeData()
        {
        }
    }

    public abstract class Mod
    {
        private readonly ModContentPack intContent;
        private ModSettings modSettings;

        protected Mod(ModContentPack content)
        {
            intContent = content;
        }

        public ModContentPack Content => intContent;

        /// <summary>Made once; read from the settings file when there is one.</summary>
        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T();
                string path = SettingsFilePath(typeof(T));
                if (File.Exists(path)) Scribe.LoadFromFile(modSettings, path);
            }
            return (T)modSettings;
        }

        /// <summary>Writes the settings file and returns its path.</summary>
        public string WriteSettings()
        {
            if (modSettings == null) return null;
            string path = SettingsFilePath(modSettings.GetType());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Scribe.SaveToFile(modSettings, path, "SettingsBlock");
            return path;
        }

        private string SettingsFilePath(Type settingsType) =>
            Path.Combine(GenFilePaths.ConfigFolderPath, $"Mod_{intContent.FolderName}_{settingsType.Name}.xml");

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }
    }

    public static class GenFilePaths
    {
        /// <summary>
        /// A fixed path relative to the working directory, unlike the game, which keeps its Config
        /// folder under the user's save data folder.
        /// </summary>
        public static string ConfigFolderPath = "Config";
    }

    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars
    }

    public static class Scribe
    {
        public static LoadSaveMode mode = LoadSaveMode.Inactive;
        internal static XElement curNode;

        public static void SaveToFile(IExposable obj, string path, string rootName)
        {
            var root = new XElement(rootName);
            Save(obj, root);
            new XDocument(root).Save(path);
        }

        public static void LoadFromFile(IExposable obj, string path) => Load(obj, XDocument.Load(path).Root);

        /// <summary>Writes the object's values as children of the node.</summary>
        public static void Save(IExposable obj, XElement node)
        {
            mode = LoadSaveMode.Saving;
            curNode = node;
            try { obj.ExposeData(); }
            finally { mode = LoadSaveMode.Inactive; curNode = null; }
        }

        /// <summary>Reads the object's values from the children of the node.</summary>
        public static void Load(IExposable obj, XElement node)
        {
            mode = LoadSaveMode.LoadingVars;
            curNode = node;
            try { obj.ExposeData(); }
            finally { mode = LoadSaveMode.Inactive; curNode = null; }
        }
    }

    public static class Scribe_Values
    {
        /// <summary>A value equal to its default is not written; a missing one loads as the default.</summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (!Equals(value, defaultValue))
                {
                    Scribe.curNode.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
                }
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement e = Scribe.curNode.Element(label);
                value = e == null ? defaultValue : Parse<T>(e.Value);
            }
        }

        private static T Parse<T>(string text)
        {
            if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), text);
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
