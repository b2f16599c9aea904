/*
 * Boots the mod once through the stand-in the way the start does, then gives each test a new game
 * with the settings the boot read (developer mode on, so the mod's log lines can be checked). Run
 * takes the start's commands and returns what they printed.
 */
using System;
using System.IO;
using System.Reflection;
using Verse;
using Xunit;
using Zalvilor.SupportBuff;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalvilor.SupportBuff.Tests
{
    internal static class TestGame
    {
        internal static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "supportbuff-tests-" + Guid.NewGuid().ToString("N"));
        private static SupportBuffSettings booted;

        internal static SupportBuffSettings Settings => SupportBuffMod.Settings;

        internal static void Start()
        {
            if (booted == null)
            {
                GameHost.Boot(GameHost.FindModFolder(AppContext.BaseDirectory), ConfigFolder);
                booted = new SupportBuffSettings();
                CopyFields(Settings, booted);
            }
            CopyFields(booted, Settings);
            Settings.developerMode = true;
            Config.ApplyStatBaseValues();
            SupportBuffMod.OnSettingsChanged?.Invoke();
            GameHost.NewGame();
        }

        private static void CopyFields(SupportBuffSettings from, SupportBuffSettings to)
        {
            foreach (FieldInfo f in typeof(SupportBuffSettings).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                f.SetValue(to, f.GetValue(from));
            }
        }

        /// <summary>Runs debug action labels, "pick X" and "tick N"; returns the console output.</summary>
        internal static string Run(params string[] commands)
        {
            TextWriter old = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                foreach (string command in commands)
                {
                    if (command.StartsWith("tick ")) GameHost.Tick(int.Parse(command.Substring(5)));
                    else if (command.StartsWith("pick ")) GameHost.Pick(command.Substring(5));
                    else GameHost.RunDebugAction(command);
                }
            }
            finally
            {
                Console.SetOut(old);
            }
            return output.ToString();
        }

        internal static Pawn P(string label) => GameHost.PawnNamed(label);

        internal static Hediff_SupportBuff Buff(string label) =>
            (Hediff_SupportBuff)P(label).health.hediffSet.GetFirstHediffOfDef(HediffDefOf_Zalvilor.Zalvilor_SupportBuff_Hediff);

        /// <summary>Three colonists side by side, each pair at tier B, scanned once.</summary>
        internal static void ThreeFriends() =>
            Run("Setup: spawn 3 colonists", "Test: gather first three colonists", "Test: set first three opinion to B", "tick 60");
    }
}
