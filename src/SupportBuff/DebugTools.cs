/*
 * Provides debug tools for testing the friendship buff by hand. At startup it creates four social
 * memory thoughts, one per friendship level, each with an opinion offset equal to that level's
 * threshold, and it keeps those offsets in step when the settings change. Three dev-menu actions
 * build on this. One logs the buff hediff summaries of humanlikes and bonded animals, and one
 * lists same-faction opinion pairs at or above the lowest threshold. The third lets the user pick
 * two humanlikes and a level, clears their shared memories and A's relations to B, then stacks the
 * matching thought until each direction's opinion passes the threshold.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Verse;
using RimWorld;
using LudeonTK;
using Zalvilor.SupportBuff.Core;
using Zalvilor.Shared;

namespace Zalvilor.SupportBuff
{
    [StaticConstructorOnStartup]
    internal static class DebugThoughtBootstrap
    {
        internal static ThoughtDef OpinionC;
        internal static ThoughtDef OpinionB;
        internal static ThoughtDef OpinionA;
        internal static ThoughtDef OpinionS;
        /// <summary>
        /// Holds the four defs in the order C, B, A, S.
        /// </summary>
        internal static ThoughtDef[] All;

        static DebugThoughtBootstrap()
        {
            // The defs start from the thresholds set at startup; SyncOffsets updates them
            // afterwards.
            SupportBuffSettings s = SupportBuffMod.Settings;
            OpinionC = CreateAndRegister("Zalvilor_SupportBuff_Debug_OpinionC", s.thresholdC);
            OpinionB = CreateAndRegister("Zalvilor_SupportBuff_Debug_OpinionB", s.thresholdB);
            OpinionA = CreateAndRegister("Zalvilor_SupportBuff_Debug_OpinionA", s.thresholdA);
            OpinionS = CreateAndRegister("Zalvilor_SupportBuff_Debug_OpinionS", s.thresholdS);
            All = new[] { OpinionC, OpinionB, OpinionA, OpinionS };
            // Because of this subscription, every later settings change rewrites the four offsets
            // for the rest of the session.
            SupportBuffMod.OnSettingsChanged += SyncOffsets;
            MyLog.Message("DebugThoughtBootstrap: 4 ThoughtDef registered");
        }

        /// <summary>
        /// Label and description come from translation keys made by appending _Label and
        /// _Description to the defName. The def is then added straight to DefDatabase at runtime,
        /// so it does not come from a definition file.
        /// </summary>
        private static ThoughtDef CreateAndRegister(string defName, int offset)
        {
            string label = (defName + "_Label").Translate().Resolve();
            string desc = (defName + "_Description").Translate().Resolve();
            // A single stage holds the whole offset, so one gained memory contributes exactly the
            // level's threshold as baseOpinionOffset.
            ThoughtDef def = new ThoughtDef
            {
                defName = defName,
                label = label,
                description = desc,
                thoughtClass = typeof(Thought_MemorySocial),
                durationDays = 999f,
                stackLimit = -1,
                stages = new List<ThoughtStage>
                {
                    new ThoughtStage
                    {
                        label = label,
                        labelSocial = label,
                        description = desc,
                        baseOpinionOffset = offset
                    }
                }
            };
            // Registering the def makes it findable by defName like any loaded def.
            DefDatabase<ThoughtDef>.Add(def);
            return def;
        }

        /// <summary>
        /// Writes into stage 0 of the four existing defs. The static constructor must have run
        /// first, because the fields are null before then.
        /// </summary>
        [Reloadable]
        public static void SyncOffsets()
        {
            SupportBuffSettings s = SupportBuffMod.Settings;
            OpinionC.stages[0].baseOpinionOffset = s.thresholdC;
            OpinionB.stages[0].baseOpinionOffset = s.thresholdB;
            OpinionA.stages[0].baseOpinionOffset = s.thresholdA;
            OpinionS.stages[0].baseOpinionOffset = s.thresholdS;
        }
    }

    public static class DebugActions
    {
        // 目視検証用 Debug Action 群。
        // - DumpSupportSummaries       : humanlike と絆持ち動物の hediff 値を 1 行 1 人でログ出力
        // - DumpIntraFactionOpinionPairs: 同陣営ペアの A→B opinion（閾値 C 以上）を出力
        // - SetOpinionBetweenTwoPawns   : humanlike ペアの opinion を指定段階に強制設定（双方向対称）

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Dump support summaries", actionType = DebugActionType.Action)]
        public static void DumpSupportSummaries()
        {
            // With no map loaded, the action logs a skip and stops.
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](dump-support-summaries) return => result: SKIP, reason: no current map");
                return;
            }
            HediffDef hd = HediffDefOf_Zalvilor.Zalvilor_SupportBuff_Hediff;
            int withHediff = 0;
            int totalHumanlike = 0;
            foreach (Pawn pawn in map.mapPawns.AllPawnsSpawned)
            {
                if (pawn == null || pawn.health == null) continue;
                bool isHumanlike = pawn.RaceProps?.Humanlike ?? false;
                // An animal counts only if one of its direct relations is a Bond; every other
                // animal is passed over.
                bool isBonded = (pawn.RaceProps?.Animal ?? false) && pawn.relations != null && pawn.relations.DirectRelations.Any(r => r.def == PawnRelationDefOf.Bond);
                if (!isHumanlike && !isBonded) continue;
                // This counter also counts bonded animals and is logged as "eligible".
                totalHumanlike++;
                // The cast assumes that any hediff of this def is a Hediff_SupportBuff; pawns
                // without it are logged as "hediff: none".
                Hediff_SupportBuff h = (Hediff_SupportBuff)pawn.health.hediffSet.GetFirstHediffOfDef(hd);
                if (h == null)
                {
                    MyLog.Message($"[TEST](dump-support-summaries) return => pawn: {pawn.LabelShort}, faction: {pawn.Faction?.Name ?? "null"}, kind: {(isHumanlike ? "humanlike" : "animal")}, hediff: none");
                    continue;
                }
                withHediff++;
                SupportSummary s = h.summary;
                SupportSummary iS = h.intimateSummary;
                // One line per pawn holds the total and the counts per letter for summary and
                // intimateSummary, plus bondLevels.
                MyLog.Message($"[TEST](dump-support-summaries) return => pawn: {pawn.LabelShort}, faction: {pawn.Faction?.Name ?? "null"}, kind: {(isHumanlike ? "humanlike" : "animal")}, total: {s.TotalLevel}, c: {s.CountC}, b: {s.CountB}, a: {s.CountA}, s: {s.CountS}, iTotal: {iS.TotalLevel}, ic: {iS.CountC}, ib: {iS.CountB}, ia: {iS.CountA}, is: {iS.CountS}, bond: {h.bondLevels}");
            }
            MyLog.Message($"[TEST](dump-support-summaries) return => eligible: {totalHumanlike}, withHediff: {withHediff}");
        }

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Dump intra-faction opinion pairs", actionType = DebugActionType.Action)]
        public static void DumpIntraFactionOpinionPairs()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](dump-intra-faction-pairs) return => result: SKIP, reason: no current map");
                return;
            }
            SupportBuffSettings s = SupportBuffMod.Settings;
            int thresholdC = s.thresholdC;
            // Only spawned humanlikes with a faction and a relations tracker take part, so pawns
            // without a faction never appear in a pair.
            List<Pawn> humanlikes = map.mapPawns.AllPawnsSpawned.Where(p => p != null && p.RaceProps?.Humanlike == true && p.Faction != null && p.relations != null).ToList();
            int pairs = 0;
            for (int i = 0; i < humanlikes.Count; i++)
            {
                Pawn a = humanlikes[i];
                // Both loops cover the full list, so each ordered pair is checked. A→B and B→A are
                // tested and logged separately because opinion need not be symmetric.
                for (int j = 0; j < humanlikes.Count; j++)
                {
                    if (i == j) continue;
                    Pawn b = humanlikes[j];
                    if (a.Faction != b.Faction) continue;
                    int opAB = a.relations.OpinionOf(b);
                    // Pairs below thresholdC are dropped: with thresholdC 20, an opinion of 19 is
                    // skipped and 20 is logged.
                    if (opAB < thresholdC) continue;
                    // A squared horizontal distance, like RadialQuery uses, so the value is in
                    // squared cells.
                    int distSq = (a.Position - b.Position).LengthHorizontalSquared;
                    MyLog.Message($"[TEST](dump-intra-faction-pairs) return => a: {a.LabelShort}, b: {b.LabelShort}, faction: {a.Faction.Name}, opAB: {opAB}, distSq: {distSq}");
                    pairs++;
                }
            }
            MyLog.Message($"[TEST](dump-intra-faction-pairs) return => pairs: {pairs}, threshold: {thresholdC}");
        }

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Set opinion between two pawns", actionType = DebugActionType.ToolMapForPawns)]
        public static void SetOpinionBetweenTwoPawns(Pawn a)
        {
            // A must have a mood need, because the memories used later are reached through
            // needs.mood.
            if (a == null || a.RaceProps?.Humanlike != true || a.needs?.mood == null)
            {
                MyLog.Message("[TEST](set-opinion) return => result: SKIP, reason: A is not a moodful humanlike");
                return;
            }
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](set-opinion) return => result: SKIP, reason: no current map");
                return;
            }
            // A itself is left out, and sorting by short label keeps the menu order stable between
            // openings.
            List<Pawn> candidates = map.mapPawns.AllPawnsSpawned
                .Where(p => p != a && p != null && p.RaceProps?.Humanlike == true && p.needs?.mood != null)
                .OrderBy(p => p.LabelShort)
                .ToList();
            if (candidates.Count == 0)
            {
                MyLog.Message("[TEST](set-opinion) return => result: SKIP, reason: no candidate B pawns on map");
                return;
            }
            List<DebugMenuOption> items = candidates.Select(b =>
            {
                // Choosing a B opens a second menu that picks the level for this A and B.
                return new DebugMenuOption(b.LabelShort, DebugMenuOptionMode.Action, () => OpenLevelMenu(a, b));
            }).ToList();
            Find.WindowStack.Add(new Dialog_DebugOptionListLister(items));
        }

        private static void OpenLevelMenu(Pawn a, Pawn b)
        {
            List<DebugMenuOption> items = new List<DebugMenuOption>();
            // Adds one option per FriendshipLevel value, in the order the enum declares them.
            foreach (FriendshipLevel level in Enum.GetValues(typeof(FriendshipLevel)))
            {
                items.Add(new DebugMenuOption(level.ToString(), DebugMenuOptionMode.Action, () =>
                {
                    // The same level is applied in both directions.
                    bool ok = ApplyOpinionLevel(a, b, level);
                    if (!ok)
                    {
                        MyLog.Message($"[TEST](set-opinion) return => result: SKIP, reason: memories handler is null, a: {a.LabelShort}, b: {b.LabelShort}");
                        return;
                    }
                    // Both opinions are read back after applying, so the log shows whether each
                    // side reached its target.
                    int opAB = a.relations.OpinionOf(b);
                    int opBA = b.relations.OpinionOf(a);
                    MyLog.Message($"[TEST](set-opinion) return => result: OK, a: {a.LabelShort}, b: {b.LabelShort}, level: {level}, opinionA: {opAB}, opinionB: {opBA}");
                }));
            }
            Find.WindowStack.Add(new Dialog_DebugOptionListLister(items));
        }

        internal static bool ApplyOpinionLevel(Pawn a, Pawn b, FriendshipLevel level)
        {
            return ApplyOpinionLevelAsymmetric(a, b, level, level);
        }

        // 非対称: A→B と B→A で異なる level を指定可能。
        internal static bool ApplyOpinionLevelAsymmetric(Pawn a, Pawn b, FriendshipLevel aToB, FriendshipLevel bToA)
        {
            // Both pawns need a memory handler; if either lacks one, nothing is changed and false
            // is returned.
            MemoryThoughtHandler memA = a.needs?.mood?.thoughts?.memories;
            MemoryThoughtHandler memB = b.needs?.mood?.thoughts?.memories;
            if (memA == null || memB == null) return false;

            // Each side's memories about the other are removed first, so the new thoughts start
            // from a baseline instead of adding to old ones.
            memA.RemoveMemoriesWhereOtherPawnIs(b);
            memB.RemoveMemoriesWhereOtherPawnIs(a);
            // Only the relations held in A's tracker are removed. ToList copies them first,
            // because removing entries changes DirectRelations while the loop runs.
            foreach (DirectPawnRelation rel in a.relations.DirectRelations.Where(r => r.otherPawn == b).ToList())
            {
                a.relations.RemoveDirectRelation(rel);
            }

            // A level that maps to null still gets its memories and relations cleared, but no
            // thought is added for that direction.
            ThoughtDef defAtoB = ResolveDebugDef(aToB);
            ThoughtDef defBtoA = ResolveDebugDef(bToA);
            // Each direction is raised on its own, toward the threshold of its own level.
            if (defAtoB != null) EnsureOpinionAtLeast(memA, defAtoB, a, b, ThresholdOf(aToB));
            if (defBtoA != null) EnsureOpinionAtLeast(memB, defBtoA, b, a, ThresholdOf(bToA));
            return true;
        }

        private static void EnsureOpinionAtLeast(MemoryThoughtHandler mem, ThoughtDef def, Pawn self, Pawn other, int targetThreshold)
        {
            // The target is 5 above the threshold, so a threshold of 40 needs an opinion of 45.
            // The loop stops as soon as OpinionOf reaches the target. After ten gains it ends even
            // if the target was not met, and only the caller's logged opinions show the result.
            int needed = targetThreshold + 5;
            const int maxTries = 10;
            for (int i = 0; i < maxTries; i++)
            {
                mem.TryGainMemory(def, other);
                if (self.relations.OpinionOf(other) >= needed) return;
            }
        }

        /// <summary>
        /// Reads the current settings on each call; any level other than C, B, A or S gives 0.
        /// </summary>
        private static int ThresholdOf(FriendshipLevel level)
        {
            SupportBuffSettings s = SupportBuffMod.Settings;
            switch (level)
            {
                case FriendshipLevel.C: return s.thresholdC;
                case FriendshipLevel.B: return s.thresholdB;
                case FriendshipLevel.A: return s.thresholdA;
                case FriendshipLevel.S: return s.thresholdS;
                default: return 0;
            }
        }

        /// <summary>
        /// Returns the defs created at startup; any other level gives null, and the caller then
        /// adds no thought.
        /// </summary>
        private static ThoughtDef ResolveDebugDef(FriendshipLevel level)
        {
            switch (level)
            {
                case FriendshipLevel.C: return DebugThoughtBootstrap.OpinionC;
                case FriendshipLevel.B: return DebugThoughtBootstrap.OpinionB;
                case FriendshipLevel.A: return DebugThoughtBootstrap.OpinionA;
                case FriendshipLevel.S: return DebugThoughtBootstrap.OpinionS;
                default: return null;
            }
        }
    }
}
