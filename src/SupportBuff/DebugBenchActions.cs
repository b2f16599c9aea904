/*
 * Debug-menu actions, grouped under the mod's category, that set up a test colony and benchmark
 * the mod's map components. Each action runs on its own from the menu and keeps no state in this
 * class. Each one logs its outcome through Shared.MyLog with a [SETUP] or [TEST] tag and its
 * label. When something it needs is missing (map, tick manager, field, settings or component), it
 * logs FAIL and returns early. The opinion and speed actions work on the current game directly,
 * the toggle writes the mod's settings object, and the bench actions hand a closure to Bench.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zalvilor.Shared;
using Zalvilor.ScenarioRunner.Core.Benchmark;
using LudeonTK;
using Verse;

namespace Zalvilor.SupportBuff
{
    public static class DebugBenchActions
    {
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Setup: spawn 10 humanlikes", actionType = DebugActionType.Action)]
        public static void SetupSpawn10Humanlikes()
        {
            // The 10, 25 and 50 variants differ only in the count and the label passed here.
            DebugTestActions.SetupSpawnColonists(10, "spawn-10-humanlikes");
        }

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Setup: spawn 25 humanlikes", actionType = DebugActionType.Action)]
        public static void SetupSpawn25Humanlikes()
        {
            DebugTestActions.SetupSpawnColonists(25, "spawn-25-humanlikes");
        }

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Setup: spawn 50 humanlikes", actionType = DebugActionType.Action)]
        public static void SetupSpawn50Humanlikes()
        {
            DebugTestActions.SetupSpawnColonists(50, "spawn-50-humanlikes");
        }

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Setup: opinion all to B", actionType = DebugActionType.Action)]
        public static void SetupOpinionAllToB()
        {
            Map currentMap = Find.CurrentMap;
            if (currentMap == null)
            {
                Shared.MyLog.Message("[SETUP](opinion-all-to-b) return => result: FAIL, reason: no current map");
                return;
            }

            // FreeColonists may be null, so the null-conditional falls back to an empty list.
            // ToList gives the loops below a fixed list to index into.
            List<Pawn> colonists = currentMap.mapPawns.FreeColonists?.ToList() ?? new List<Pawn>();
            // Fewer than two colonists leaves no pair to set, so 0 or 1 colonists is logged as
            // FAIL rather than as an OK with zero pairs.
            if (colonists.Count < 2)
            {
                Shared.MyLog.Message("[SETUP](opinion-all-to-b) return => result: FAIL, reason: not enough colonists, count: " + colonists.Count);
                return;
            }

            int updated = 0;
            int failed = 0;
            for (int i = 0; i < colonists.Count; i++)
            {
                // Starting j at i + 1 visits each unordered pair once and never pairs a colonist
                // with itself. For example, 10 colonists give 10*9/2 = 45 calls.
                for (int j = i + 1; j < colonists.Count; j++)
                {
                    // A true return counts as updated and false as failed, so updated + failed
                    // always equals the number of pairs visited.
                    if (DebugActions.ApplyOpinionLevel(colonists[i], colonists[j], Zalvilor.SupportBuff.Core.FriendshipLevel.B))
                        updated++;
                    else
                        failed++;
                }
            }

            // The "pairs" figure is only the successful pairs, not the total visited.
            Shared.MyLog.Message("[SETUP](opinion-all-to-b) return => result: OK, colonists: " + colonists.Count + ", pairs: " + updated + ", failed: " + failed);
        }

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Setup: set speed Superfast", actionType = DebugActionType.Action)]
        public static void SetupSetSpeedSuperfast()
        {
            SetTimeSpeed(TimeSpeed.Superfast, "set-speed-superfast");
        }

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Setup: set speed Ultrafast", actionType = DebugActionType.Action)]
        public static void SetupSetSpeedUltrafast()
        {
            SetTimeSpeed(TimeSpeed.Ultrafast, "set-speed-ultrafast");
        }

        private static void SetTimeSpeed(TimeSpeed speed, string label)
        {
            TickManager tickManager = Find.TickManager;
            if (tickManager == null)
            {
                Shared.MyLog.Message("[SETUP](" + label + ") return => result: FAIL, reason: no tick manager");
                return;
            }

            // The speed is written to a non-public instance field found by name. If the lookup
            // finds nothing, the action logs FAIL instead of throwing.
            FieldInfo field = typeof(TickManager).GetField("curTimeSpeed", BindingFlags.Instance | BindingFlags.NonPublic);
            if (field == null)
            {
                Shared.MyLog.Message("[SETUP](" + label + ") return => result: FAIL, reason: curTimeSpeed field not found");
                return;
            }

            // The boxed TimeSpeed value must match the field's type, or SetValue throws.
            field.SetValue(tickManager, speed);
            Shared.MyLog.Message("[SETUP](" + label + ") return => result: OK, speed: " + speed);
        }

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Setup: enable support lines", actionType = DebugActionType.Action)]
        public static void SetupEnableSupportLines()
        {
            SetSupportLines(true, "enable-support-lines");
        }

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Setup: disable support lines", actionType = DebugActionType.Action)]
        public static void SetupDisableSupportLines()
        {
            SetSupportLines(false, "disable-support-lines");
        }

        private static void SetSupportLines(bool enable, string label)
        {
            SupportBuffSettings settings = SupportBuffMod.Settings;
            if (settings == null)
            {
                Shared.MyLog.Message("[SETUP](" + label + ") return => result: FAIL, reason: no settings");
                return;
            }

            // Only the in-memory flag on the settings object changes here. Nothing in this method
            // writes the settings to disk.
            settings.showSupportLines = enable;
            Shared.MyLog.Message("[SETUP](" + label + ") return => result: OK, enabled: " + enable);
        }

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: bench scan x100", actionType = DebugActionType.Action)]
        public static void TestBenchScan()
        {
            Map currentMap = Find.CurrentMap;
            if (currentMap == null)
            {
                Shared.MyLog.Message("[TEST](bench-scan) return => result: FAIL, reason: no current map");
                return;
            }

            // GetComponent returns null when the map carries no such component, which is checked
            // next.
            MapComponent_SupportScanner scanner = currentMap.GetComponent<MapComponent_SupportScanner>();
            if (scanner == null)
            {
                Shared.MyLog.Message("[TEST](bench-scan) return => result: FAIL, reason: no scanner component");
                return;
            }

            // The lambda captures this map's scanner, so every one of the 100 runs scans the same
            // map under the label "unit-scan-large".
            Bench.Run("unit-scan-large", 100, () => scanner.RunScanForBenchmark());
        }

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: bench renderer x500", actionType = DebugActionType.Action)]
        public static void TestBenchRenderer()
        {
            Map currentMap = Find.CurrentMap;
            if (currentMap == null)
            {
                Shared.MyLog.Message("[TEST](bench-renderer) return => result: FAIL, reason: no current map");
                return;
            }

            // The renderer is fetched the same way as the scanner in the scan bench.
            MapComponent_SupportLineRenderer renderer = currentMap.GetComponent<MapComponent_SupportLineRenderer>();
            if (renderer == null)
            {
                Shared.MyLog.Message("[TEST](bench-renderer) return => result: FAIL, reason: no renderer component");
                return;
            }

            // It runs 500 times, five times the scan bench's count, each on this map's renderer
            // and labelled "unit-renderer-large".
            Bench.Run("unit-renderer-large", 500, () => renderer.RunUpdateForBenchmark());
        }
    }
}
