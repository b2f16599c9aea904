/*
 * Stand-in of the game (log, keyed translations, text helpers) for running the mod here, not the
 * game. The log writes to the console; translations come from the mod's Languages/English/Keyed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Verse
{
    public static class Log
    {
        private static readonly HashSet<int> usedKeys = new HashSet<int>();

        /// <summary>
        /// All three levels only print to the console here, unlike the game, which sends them to
        /// its in-game debug log window.
        /// </summary>
        public static void Message(string text) => Console.WriteLine(text);

        public static void Warning(string text) => Console.WriteLine("WARNING: " + text);

        public static void Error(string text) => Console.WriteLine("ERROR: " + text);

        public static void WarningOnce(string text, int key)
        {
            if (usedKeys.Add(key)) Warning(text);
        }

        public static void ErrorOnce(string text, int key)
        {
            if (usedKeys.Add(key)) Error(text);
        }
    }

    public struct TaggedString
    {
        private readonly string rawText;

        public TaggedString(string rawText)
        {
            this.rawText = rawText;
        }

        public string RawText => rawText ?? "";

        public string Resolve() => RawText;

        public override string ToString() => RawText;

        public static implicit operator string(TaggedString s) => s.RawText;

        public static implicit operator TaggedString(string s) => new TaggedString(s);
    }

    public static class Translator
    {
        /// <summary>Keyed strings by key, loaded from the active language's Keyed files.</summary>
        public static readonly Dictionary<string, string> Keyed = new Dictionary<string, string>();

        public static TaggedString Translate(this string key)
        {
            if (Keyed.TryGetValue(key, out string text)) return text;
            Log.WarningOnce("Translation key not found: " + key, key.GetHashCode());
            return key;
        }

        /// <summary>Fills {0}, {1}.. with the arguments in order.</summary>
        public static TaggedString Translate(this string key, params object[] args)
        {
            string text = Translate(key).RawText;
            for (int i = 0; i < args.Length; i++)
            {
                text = text.Replace("{" + i + "}", Convert.ToString(args[i], CultureInfo.InvariantCulture));
            }
            return text;
        }
    }

    public static class GenText
    {
        public static string ToStringPercent(this float f) =>
            (f * 100f).ToString("0.#", CultureInfo.InvariantCulture) + "%";
    }

    public static class GenCollection
    {
        public static bool Any<T>(this List<T> list, Predicate<T> predicate)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (predicate(list[i])) return true;
            }
            return false;
        }
    }
}
