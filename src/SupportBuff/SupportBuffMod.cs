/*
 * Mod entry point: loads the settings, sets up logging gated on the developer-mode setting, and
 * applies every Harmony patch in the assembly. Each time the settings window is drawn, it
 * re-applies the stat base values and raises OnSettingsChanged after the UI has run.
 */
using System;
using HarmonyLib;
using Zalvilor.Shared;
using UnityEngine;
using Verse;

namespace Zalvilor.SupportBuff
{
    public class SupportBuffMod : Mod
    {
        public static SupportBuffSettings Settings { get; private set; }
        public static Action OnSettingsChanged;

        public SupportBuffMod(ModContentPack content) : base(content)
        {
            Settings = GetSettings<SupportBuffSettings>();
            MyLog.Init("[Zalvilor.SupportBuff] ", () => Settings != null && Settings.developerMode);
            var harmony = new Harmony("zalvilor.supportbuff");
            harmony.PatchAll();
            MyLog.Message("initialized");
        }

        public override string SettingsCategory() => Content.Name;

        public override void DoSettingsWindowContents(Rect inRect)
        {
            SupportBuffSettingsUI.Draw(inRect);
            Config.ApplyStatBaseValues();
            OnSettingsChanged?.Invoke();
            base.DoSettingsWindowContents(inRect);
        }
    }
}
