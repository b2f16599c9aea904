/*
 * Prefixes every message with a fixed string and forwards it to the game's Verse log. Only Message
 * is gated: it prints nothing until Init has run, and nothing while a given developer-mode
 * callback returns false. Warnings and errors are never suppressed.
 */
using System;
using Verse;

namespace Zalvilor.Shared
{
    internal static class MyLog
    {
        private static string _prefix = "";
        private static Func<bool> _developerMode;
        private static bool _initialized;

        public static void Init(string prefix, Func<bool> developerMode = null)
        {
            _prefix = prefix ?? "";
            _developerMode = developerMode;
            _initialized = true;
        }

        public static void Message(string msg)
        {
            if (!_initialized) return;
            if (_developerMode != null && !_developerMode()) return;
            Log.Message(_prefix + msg);
        }

        public static void Warning(string msg)
        {
            Log.Warning(_prefix + msg);
        }

        /// <summary>
        /// The hash is handed to Log.WarningOnce unchanged, so the prefix plays no part in deciding
        /// whether the message repeats.
        /// </summary>
        public static void WarningOnce(string msg, int hash)
        {
            Log.WarningOnce(_prefix + msg, hash);
        }

        public static void Error(string msg)
        {
            Log.Error(_prefix + msg);
        }

        public static void ErrorOnce(string msg, int hash)
        {
            Log.ErrorOnce(_prefix + msg, hash);
        }
    }
}
