/*
 * Builds and inspects test situations on the current map from the dev-mode debug menu, and each
 * action ends by writing one result line through MyLog marked OK, SKIP or FAIL. Most actions read
 * Find.CurrentMap and copy its free colonists into a list, work on the first one, two or three by
 * list position, and return early with a SKIP line when the map or enough colonists are missing.
 * Opinion actions pass pawn pairs to DebugActions.ApplyOpinionLevel or its asymmetric form and
 * then read OpinionOf back in both directions. Movement actions overwrite Position and call
 * Notify_Teleported, picking neighbouring cells through FindAdjacentStandable or inline loops over
 * GenAdj.AdjacentCells. Static fields keep spawned pawns between separate menu clicks, so the
 * outsider-opinion action only works after the spawn-outsider action has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvilor.Shared;
using Zalvilor.SupportBuff.Core;
using HarmonyLib;
using LudeonTK;
using RimWorld;
using Verse;
using Verse.AI;

namespace Zalvilor.SupportBuff
{
    // 開発専用のデバッグアクション。Dev mode の Actions メニューから呼ぶ。
    public static class DebugTestActions
    {
        /// <summary>
        /// Fixed-count wrapper around SetupSpawnColonists, which does the spawning, the logging and
        /// the failure handling.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Setup: spawn 2 colonists", actionType = DebugActionType.Action)]
        public static void SetupSpawn2Colonists()
        {
            SetupSpawnColonists(2, "spawn-2-colonists");
        }

        /// <summary>
        /// Same as the two-colonist setup but asks for three; pawns already on the map are kept, so
        /// the colony ends up with three more than before.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Setup: spawn 3 colonists", actionType = DebugActionType.Action)]
        public static void SetupSpawn3Colonists()
        {
            SetupSpawnColonists(3, "spawn-3-colonists");
        }

        // シナリオの setup: フェーズから呼ばれる共通実装。現在マップに指定数の自由コロニストを生成する。
        // 既存コロニストは残す（追加スポーンのみ）。
        internal static void SetupSpawnColonists(int count, string label)
        {
            // Both failure paths below log FAIL rather than the SKIP used by the test actions, and
            // nothing is spawned on either path.
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message($"[SETUP]({label}) return => result: FAIL, reason: no current map");
                return;
            }
            // errorOnFail: false makes a missing def come back as null instead of raising an
            // error, and the next check turns that null into a FAIL log.
            var colonistKind = DefDatabase<PawnKindDef>.GetNamed("Colonist", errorOnFail: false);
            if (colonistKind == null)
            {
                MyLog.Message($"[SETUP]({label}) return => result: FAIL, reason: Colonist PawnKindDef not found");
                return;
            }
            // No step in the loop can leave it early, so spawned ends equal to count; with count 0
            // nothing spawns and the log reports spawned: 0.
            int spawned = 0;
            for (int i = 0; i < count; i++)
            {
                // マップ中央付近に散らして生成する（重なり回避のためランダムな歩行可能セル）
                IntVec3 near = CellFinder.RandomClosewalkCellNear(map.Center, map, radius: 6);
                // The pawns are generated for the player faction, which puts them among the map's
                // FreeColonists that the other actions index.
                Pawn p = PawnGenerator.GeneratePawn(colonistKind, Faction.OfPlayer);
                GenSpawn.Spawn(p, near, map, WipeMode.Vanish);
                spawned++;
            }
            MyLog.Message($"[SETUP]({label}) return => result: OK, spawned: {spawned}");
        }

        /// <summary>
        /// Moves the second colonist next to the first; the first colonist never moves.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: gather first two colonists", actionType = DebugActionType.Action)]
        public static void GatherFirstTwoColonists()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](gather-first-two) return => result: SKIP, reason: no current map");
                return;
            }
            // The collection is copied into a list so the first pawns can be indexed; through ?. a
            // null collection is reported as zero colonists.
            List<Pawn> colonists = map.mapPawns.FreeColonists?.ToList();
            if (colonists == null || colonists.Count < 2)
            {
                MyLog.Message($"[TEST](gather-first-two) return => result: SKIP, reason: not enough colonists, count: {colonists?.Count ?? 0}");
                return;
            }
            Pawn a = colonists[0];
            Pawn b = colonists[1];
            // Starting at a's own cell means that if no neighbour is in bounds and standable, b is
            // placed on a's cell.
            IntVec3 gatherCell = a.Position;
            // Neighbours are tried in GenAdj.AdjacentCells order and the first in-bounds standable
            // one is taken; whether b already stands there makes no difference, because both
            // branches take that cell and stop.
            for (int i = 0; i < GenAdj.AdjacentCells.Length; i++)
            {
                IntVec3 cand = a.Position + GenAdj.AdjacentCells[i];
                if (!cand.InBounds(map)) continue;
                if (!cand.Standable(map)) continue;
                if (cand == b.Position) { gatherCell = cand; break; }
                gatherCell = cand;
                break;
            }
            // Writing Position moves b in one step with no walking, and Notify_Teleported then
            // tells the pawn it has jumped to the new cell.
            b.Position = gatherCell;
            b.Notify_Teleported(true, true);
            MyLog.Message($"[TEST](gather-first-two) return => result: OK, a: {a.LabelShort}@{a.Position}, b: {b.LabelShort}@{b.Position}");
        }

        /// <summary>
        /// Each of these five entries passes one fixed FriendshipLevel to ApplyToFirstTwo, which
        /// also derives the log label from that level.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: set first two opinion to N", actionType = DebugActionType.Action)]
        public static void SetFirstTwoOpinionToN() => ApplyToFirstTwo(FriendshipLevel.N);

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: set first two opinion to C", actionType = DebugActionType.Action)]
        public static void SetFirstTwoOpinionToC() => ApplyToFirstTwo(FriendshipLevel.C);

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: set first two opinion to B", actionType = DebugActionType.Action)]
        public static void SetFirstTwoOpinionToB() => ApplyToFirstTwo(FriendshipLevel.B);

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: set first two opinion to A", actionType = DebugActionType.Action)]
        public static void SetFirstTwoOpinionToA() => ApplyToFirstTwo(FriendshipLevel.A);

        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: set first two opinion to S", actionType = DebugActionType.Action)]
        public static void SetFirstTwoOpinionToS() => ApplyToFirstTwo(FriendshipLevel.S);

        /// <summary>
        /// Unlike ApplyToFirstTwo, this sets the two directions to different levels: a toward b
        /// gets S and b toward a gets C. Logging both OpinionOf values afterwards shows whether
        /// each side was applied on its own.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: set first two opinion asymmetric a->b=S b->a=C", actionType = DebugActionType.Action)]
        public static void SetFirstTwoOpinionAsymmetricSC()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](set-first-two-asymmetric-s-c) return => result: SKIP, reason: no current map");
                return;
            }
            List<Pawn> colonists = map.mapPawns.FreeColonists?.ToList();
            if (colonists == null || colonists.Count < 2)
            {
                MyLog.Message($"[TEST](set-first-two-asymmetric-s-c) return => result: SKIP, reason: not enough colonists, count: {colonists?.Count ?? 0}");
                return;
            }
            Pawn a = colonists[0];
            Pawn b = colonists[1];
            // A false result is logged as SKIP with the memories-handler reason, and no opinions
            // are read back.
            if (!DebugActions.ApplyOpinionLevelAsymmetric(a, b, FriendshipLevel.S, FriendshipLevel.C))
            {
                MyLog.Message($"[TEST](set-first-two-asymmetric-s-c) return => result: SKIP, reason: memories handler is null, a: {a.LabelShort}, b: {b.LabelShort}");
                return;
            }
            // The values are read back after setting, so the log shows the opinions the game
            // actually computes and not just the requested levels.
            int opinionAOfB = a.relations.OpinionOf(b);
            int opinionBOfA = b.relations.OpinionOf(a);
            MyLog.Message($"[TEST](set-first-two-asymmetric-s-c) return => result: OK, a: {a.LabelShort}, b: {b.LabelShort}, opinionA: {opinionAOfB}, opinionB: {opinionBOfA}");
        }

        /// <summary>
        /// Logs the support-buff totals of the first two colonists and whether they are equal.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: compare first two support totals", actionType = DebugActionType.Action)]
        public static void CompareFirstTwoSupportTotals()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](compare-first-two-totals) return => result: SKIP, reason: no current map");
                return;
            }
            List<Pawn> colonists = map.mapPawns.FreeColonists?.ToList();
            if (colonists == null || colonists.Count < 2)
            {
                MyLog.Message($"[TEST](compare-first-two-totals) return => result: SKIP, reason: not enough colonists, count: {colonists?.Count ?? 0}");
                return;
            }
            Pawn a = colonists[0];
            Pawn b = colonists[1];
            HediffDef def = HediffDefOf_Zalvilor.Zalvilor_SupportBuff_Hediff;
            // This yields the first hediff of the support-buff def, or null when the pawn has
            // none. A null health or hediffSet also yields null through ?., and the cast passes
            // null through unchanged.
            Hediff_SupportBuff ha = (Hediff_SupportBuff)a.health?.hediffSet?.GetFirstHediffOfDef(def);
            Hediff_SupportBuff hb = (Hediff_SupportBuff)b.health?.hediffSet?.GetFirstHediffOfDef(def);
            // A missing buff counts as total 0. If a has a buff with TotalLevel 3 and b has none,
            // the log shows aTotal 3, bTotal 0, equal False; if neither has one, both totals are 0
            // and equal is True.
            int aTotal = ha != null ? ha.summary.TotalLevel : 0;
            int bTotal = hb != null ? hb.summary.TotalLevel : 0;
            bool equal = aTotal == bTotal;
            MyLog.Message($"[TEST](compare-first-two-totals) return => result: OK, a: {a.LabelShort}, b: {b.LabelShort}, aTotal: {aTotal}, bTotal: {bTotal}, equal: {equal}");
        }

        /// <summary>
        /// Shared body of the five fixed-level opinion actions. It finds the first two free
        /// colonists, applies one level between them through DebugActions.ApplyOpinionLevel, and
        /// logs both directions read back from OpinionOf.
        /// </summary>
        private static void ApplyToFirstTwo(FriendshipLevel level)
        {
            // The label is computed before the map check, so every log line from this call carries
            // the level-specific tag, the SKIP lines included.
            string logLabel = LogLabelFor(level);
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message($"[TEST]({logLabel}) return => result: SKIP, reason: no current map");
                return;
            }
            List<Pawn> colonists = map.mapPawns.FreeColonists?.ToList();
            if (colonists == null || colonists.Count < 2)
            {
                MyLog.Message($"[TEST]({logLabel}) return => result: SKIP, reason: not enough colonists, count: {colonists?.Count ?? 0}");
                return;
            }
            Pawn a = colonists[0];
            Pawn b = colonists[1];
            if (!DebugActions.ApplyOpinionLevel(a, b, level))
            {
                MyLog.Message($"[TEST]({logLabel}) return => result: SKIP, reason: memories handler is null, a: {a.LabelShort}, b: {b.LabelShort}");
                return;
            }
            int opinionAOfB = a.relations.OpinionOf(b);
            int opinionBOfA = b.relations.OpinionOf(a);
            MyLog.Message($"[TEST]({logLabel}) return => result: OK, a: {a.LabelShort}, b: {b.LabelShort}, level: {level}, opinionA: {opinionAOfB}, opinionB: {opinionBOfA}");
        }

        /// <summary>
        /// Maps each level to the tag used in its log lines; a value outside the five named levels,
        /// such as a cast integer that matches no member, gets the unknown tag instead of throwing.
        /// </summary>
        private static string LogLabelFor(FriendshipLevel level)
        {
            switch (level)
            {
                case FriendshipLevel.N: return "set-first-two-to-n";
                case FriendshipLevel.C: return "set-first-two-to-c";
                case FriendshipLevel.B: return "set-first-two-to-b";
                case FriendshipLevel.A: return "set-first-two-to-a";
                case FriendshipLevel.S: return "set-first-two-to-s";
                default: return "set-first-two-to-unknown";
            }
        }

        /// <summary>
        /// Pulls the second and third colonists onto cells next to the first and keeps the two of
        /// them off each other's cell.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: gather first three colonists", actionType = DebugActionType.Action)]
        public static void GatherFirstThreeColonists()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](gather-first-three) return => result: SKIP, reason: no current map");
                return;
            }
            List<Pawn> colonists = map.mapPawns.FreeColonists?.ToList();
            if (colonists == null || colonists.Count < 3)
            {
                MyLog.Message($"[TEST](gather-first-three) return => result: SKIP, reason: not enough colonists, count: {colonists?.Count ?? 0}");
                return;
            }
            Pawn a = colonists[0];
            // The fallback is b's own position, so b stays where it is when a has no standable
            // neighbour.
            IntVec3 cellB = FindAdjacentStandable(map, a.Position, colonists[1].Position);
            colonists[1].Position = cellB;
            colonists[1].Notify_Teleported(true, true);
            // Excluding cellB keeps c off b's new cell. If cellB was the only standable neighbour,
            // c's search finds nothing and c keeps its own position.
            IntVec3 cellC = FindAdjacentStandable(map, a.Position, colonists[2].Position, exclude: cellB);
            colonists[2].Position = cellC;
            colonists[2].Notify_Teleported(true, true);
            MyLog.Message($"[TEST](gather-first-three) return => result: OK, a: {a.LabelShort}@{a.Position}, b: {colonists[1].LabelShort}@{colonists[1].Position}, c: {colonists[2].LabelShort}@{colonists[2].Position}");
        }

        /// <summary>
        /// Returns the first neighbour of origin, in GenAdj.AdjacentCells order, that is inside the
        /// map, standable and not equal to exclude. When no neighbour qualifies it returns fallback
        /// unchanged, which callers set to the pawn's current cell or to the origin. With exclude
        /// left at its default, the zero cell is the one skipped.
        /// </summary>
        private static IntVec3 FindAdjacentStandable(Map map, IntVec3 origin, IntVec3 fallback, IntVec3 exclude = default)
        {
            for (int i = 0; i < GenAdj.AdjacentCells.Length; i++)
            {
                IntVec3 cand = origin + GenAdj.AdjacentCells[i];
                if (!cand.InBounds(map)) continue;
                if (!cand.Standable(map)) continue;
                if (cand == exclude) continue;
                return cand;
            }
            return fallback;
        }

        /// <summary>
        /// Sets level B on the three pairs a-b, a-c and b-c, in that order.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: set first three opinion to B", actionType = DebugActionType.Action)]
        public static void SetFirstThreeOpinionToB()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](set-first-three-to-b) return => result: SKIP, reason: no current map");
                return;
            }
            List<Pawn> colonists = map.mapPawns.FreeColonists?.ToList();
            if (colonists == null || colonists.Count < 3)
            {
                MyLog.Message($"[TEST](set-first-three-to-b) return => result: SKIP, reason: not enough colonists, count: {colonists?.Count ?? 0}");
                return;
            }
            Pawn a = colonists[0];
            Pawn b = colonists[1];
            Pawn c = colonists[2];
            // The && chain stops at the first false result. A failure on a-c therefore leaves a-b
            // already changed and b-c untouched, and the SKIP log does not say which pair stopped
            // it.
            bool ok = DebugActions.ApplyOpinionLevel(a, b, FriendshipLevel.B)
                && DebugActions.ApplyOpinionLevel(a, c, FriendshipLevel.B)
                && DebugActions.ApplyOpinionLevel(b, c, FriendshipLevel.B);
            if (!ok)
            {
                MyLog.Message("[TEST](set-first-three-to-b) return => result: SKIP, reason: memories handler is null on some pawn");
                return;
            }
            int opAB = a.relations.OpinionOf(b);
            int opAC = a.relations.OpinionOf(c);
            int opBC = b.relations.OpinionOf(c);
            MyLog.Message($"[TEST](set-first-three-to-b) return => result: OK, a: {a.LabelShort}, b: {b.LabelShort}, c: {c.LabelShort}, opAB: {opAB}, opAC: {opAC}, opBC: {opBC}");
        }

        /// <summary>
        /// Leaves the first colonist in place and sends every other colonist about 30 cells away
        /// from it, in one of six directions.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: scatter colonists", actionType = DebugActionType.Action)]
        public static void ScatterColonists()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](scatter-colonists) return => result: SKIP, reason: no current map");
                return;
            }
            List<Pawn> colonists = map.mapPawns.FreeColonists?.ToList();
            if (colonists == null || colonists.Count == 0)
            {
                MyLog.Message("[TEST](scatter-colonists) return => result: SKIP, reason: no colonists");
                return;
            }
            // The origin is read once, before any moves, so every target is measured from where
            // colonist 0 stood at the start.
            IntVec3 origin = colonists[0].Position;
            const int distance = 30;
            // Six offsets: four along the x and z axes and two on diagonals. y stays 0 because map
            // positions vary in x and z.
            IntVec3[] offsets = new IntVec3[]
            {
                new IntVec3(distance, 0, 0),
                new IntVec3(-distance, 0, 0),
                new IntVec3(0, 0, distance),
                new IntVec3(0, 0, -distance),
                new IntVec3(distance, 0, distance),
                new IntVec3(-distance, 0, -distance),
            };
            int placed = 0;
            for (int i = 1; i < colonists.Count; i++)
            {
                Pawn p = colonists[i];
                // Colonist i uses offset (i - 1) modulo 6. Colonist 1 gets (+30, 0, 0) and
                // colonist 6 gets (-30, 0, -30); colonist 7 wraps back to (+30, 0, 0) and shares a
                // target area with colonist 1.
                IntVec3 target = origin + offsets[(i - 1) % offsets.Length];
                IntVec3 chosen;
                // This looks for a random cell within 5 of the target that is in bounds and
                // standable. When none is found, the colonist stays where it was and is not
                // counted in placed.
                if (!CellFinder.TryFindRandomCellNear(target, map, 5, c => c.InBounds(map) && c.Standable(map), out chosen))
                {
                    continue;
                }
                p.Position = chosen;
                p.Notify_Teleported(true, true);
                placed++;
            }
            MyLog.Message($"[TEST](scatter-colonists) return => result: OK, origin: {origin}, distance: {distance}, placed: {placed}");
        }

        /// <summary>
        /// Holds the outsider from the latest spawn-outsider run so the outsider-opinion action,
        /// run as a separate click, can find it. Being static, it lasts between calls and is
        /// overwritten by the next spawn.
        /// </summary>
        private static Pawn _lastSpawnedOutsider;

        /// <summary>
        /// Spawns one pawn of a neutral humanlike faction beside the first colonist and stores it
        /// in _lastSpawnedOutsider.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: spawn outsider near first colonist", actionType = DebugActionType.Action)]
        public static void SpawnOutsiderNearFirstColonist()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](spawn-outsider) return => result: SKIP, reason: no current map");
                return;
            }
            List<Pawn> colonists = map.mapPawns.FreeColonists?.ToList();
            if (colonists == null || colonists.Count == 0)
            {
                MyLog.Message("[TEST](spawn-outsider) return => result: SKIP, reason: no colonists");
                return;
            }
            Pawn anchor = colonists[0];

            // Takes the first faction, in AllFactions order, that is not the player's, not hidden,
            // not hostile to the player and humanlike; when several fit, only that order decides.
            Faction neutral = Find.FactionManager.AllFactions
                .FirstOrDefault(f => !f.IsPlayer && !f.Hidden && !f.HostileTo(Faction.OfPlayer) && f.def.humanlikeFaction);
            if (neutral == null)
            {
                MyLog.Message("[TEST](spawn-outsider) return => result: SKIP, reason: no neutral humanlike faction available");
                return;
            }
            // When the faction def names no basic member kind, a villager is generated instead.
            PawnKindDef kind = neutral.def.basicMemberKind ?? PawnKindDefOf.Villager;
            Pawn outsider = PawnGenerator.GeneratePawn(new PawnGenerationRequest(kind, neutral));

            // Origin and fallback are both the anchor's cell, so with no standable neighbour the
            // outsider is spawned on the first colonist's own cell.
            IntVec3 cell = FindAdjacentStandable(map, anchor.Position, anchor.Position);
            GenSpawn.Spawn(outsider, cell, map, WipeMode.Vanish);
            _lastSpawnedOutsider = outsider;

            MyLog.Message($"[TEST](spawn-outsider) return => result: OK, outsider: {outsider.LabelShort}@{outsider.Position}, faction: {outsider.Faction?.Name ?? "null"}");
        }

        /// <summary>
        /// Needs spawn-outsider to have run first; it works on the first colonist and the stored
        /// outsider.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: set first opinion to outsider to B", actionType = DebugActionType.Action)]
        public static void SetFirstOpinionToOutsiderToB()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](set-first-to-outsider-to-b) return => result: SKIP, reason: no current map");
                return;
            }
            List<Pawn> colonists = map.mapPawns.FreeColonists?.ToList();
            if (colonists == null || colonists.Count == 0)
            {
                MyLog.Message("[TEST](set-first-to-outsider-to-b) return => result: SKIP, reason: no colonists");
                return;
            }
            Pawn a = colonists[0];
            Pawn outsider = _lastSpawnedOutsider;
            // The stored pawn may have been removed since it was spawned. A destroyed or dead
            // outsider is treated like no outsider, and the stored reference is left as it is.
            if (outsider == null || outsider.Destroyed || outsider.Dead)
            {
                MyLog.Message("[TEST](set-first-to-outsider-to-b) return => result: SKIP, reason: outsider not spawned (run spawn-outsider first)");
                return;
            }
            if (!DebugActions.ApplyOpinionLevel(a, outsider, FriendshipLevel.B))
            {
                MyLog.Message("[TEST](set-first-to-outsider-to-b) return => result: SKIP, reason: memories handler is null");
                return;
            }
            int opinionAOfO = a.relations.OpinionOf(outsider);
            int opinionOOfA = outsider.relations.OpinionOf(a);
            MyLog.Message($"[TEST](set-first-to-outsider-to-b) return => result: OK, a: {a.LabelShort}, outsider: {outsider.LabelShort}, opinionA: {opinionAOfO}, opinionO: {opinionOOfA}");
        }

        // 同じ中立陣営のアウトサイダー 2 人を隣接セルに生成し、互いの意見を S 段に直接設定する。
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: spawn two outsiders with S opinion", actionType = DebugActionType.Action)]
        public static void SpawnTwoOutsidersWithSOpinion()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](spawn-two-outsiders) return => result: SKIP, reason: no current map");
                return;
            }
            List<Pawn> colonists = map.mapPawns.FreeColonists?.ToList();
            if (colonists == null || colonists.Count == 0)
            {
                MyLog.Message("[TEST](spawn-two-outsiders) return => result: SKIP, reason: no colonists");
                return;
            }
            // Only the first colonist's cell is used here, as the anchor around which the outsider
            // pair is placed.
            IntVec3 anchor = colonists[0].Position;

            Faction neutral = Find.FactionManager.AllFactions
                .FirstOrDefault(f => !f.IsPlayer && !f.Hidden && !f.HostileTo(Faction.OfPlayer) && f.def.humanlikeFaction);
            if (neutral == null)
            {
                MyLog.Message("[TEST](spawn-two-outsiders) return => result: SKIP, reason: no neutral humanlike faction available");
                return;
            }

            // cell0 is a standable neighbour of the anchor. The exclude has no effect here because
            // a cell is not its own neighbour, but when no neighbour qualifies, cell0 falls back
            // to the anchor cell.
            IntVec3 cell0 = FindAdjacentStandable(map, anchor, anchor, exclude: anchor);
            // cell1 is searched around cell0, whose neighbours include the anchor, so the exclude
            // keeps the second outsider off the colonist's cell. If no cell is left, it falls back
            // to cell0.
            IntVec3 cell1 = FindAdjacentStandable(map, cell0, cell0, exclude: anchor);
            // Equality covers both failures: the anchor has no usable neighbour, so both cells
            // fall back to it, or cell0 has no usable neighbour besides the anchor. No pawn has
            // been generated yet, so this SKIP leaves the map unchanged.
            if (cell1 == cell0)
            {
                MyLog.Message("[TEST](spawn-two-outsiders) return => result: SKIP, reason: failed to find two adjacent standable cells");
                return;
            }

            PawnKindDef kind = neutral.def.basicMemberKind ?? PawnKindDefOf.Villager;
            // Both pawns come from the same faction and the same kind.
            Pawn p0 = PawnGenerator.GeneratePawn(new PawnGenerationRequest(kind, neutral));
            Pawn p1 = PawnGenerator.GeneratePawn(new PawnGenerationRequest(kind, neutral));
            GenSpawn.Spawn(p0, cell0, map, WipeMode.Vanish);
            GenSpawn.Spawn(p1, cell1, map, WipeMode.Vanish);
            // The pair is stored right after spawning and before the opinion step, so it is kept
            // even when that step fails.
            _lastSpawnedPair0 = p0;
            _lastSpawnedPair1 = p1;

            // If this fails, the two outsiders stay spawned on the map; only the opinion read-back
            // and the OK log are skipped.
            if (!DebugActions.ApplyOpinionLevel(p0, p1, FriendshipLevel.S))
            {
                MyLog.Message("[TEST](spawn-two-outsiders) return => result: SKIP, reason: memories handler is null on outsiders");
                return;
            }
            int op01 = p0.relations.OpinionOf(p1);
            int op10 = p1.relations.OpinionOf(p0);
            MyLog.Message($"[TEST](spawn-two-outsiders) return => result: OK, p0: {p0.LabelShort}@{p0.Position}, p1: {p1.LabelShort}@{p1.Position}, faction: {neutral.Name}, op01: {op01}, op10: {op10}");
        }

        /// <summary>
        /// Hold the pair from the latest two-outsider spawn; each run overwrites both.
        /// </summary>
        private static Pawn _lastSpawnedPair0;
        private static Pawn _lastSpawnedPair1;

        /// <summary>
        /// Logs one line of combat stats for each free colonist, then a line with the colonist
        /// count.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: dump combat stats", actionType = DebugActionType.Action)]
        public static void DumpCombatStats()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](dump-combat-stats) return => result: SKIP, reason: no current map");
                return;
            }
            List<Pawn> colonists = map.mapPawns.FreeColonists?.ToList();
            if (colonists == null || colonists.Count == 0)
            {
                MyLog.Message("[TEST](dump-combat-stats) return => result: SKIP, reason: no colonists");
                return;
            }
            // The ranged damage stat is looked up by name without raising an error, so the dump
            // still runs when that stat is not defined and shows n/a in that column.
            var damageFactorDef = DefDatabase<StatDef>.GetNamed("Zalvilor_RangedDamageFactor", errorOnFail: false);
            foreach (Pawn pawn in colonists)
            {
                // The melee values are read directly. Only shooting accuracy goes through
                // FormatStatOrDisabled, so a pawn for whom that stat is disabled shows "disabled"
                // instead of a number.
                float melee = pawn.GetStatValue(StatDefOf.MeleeHitChance);
                float dodge = pawn.GetStatValue(StatDefOf.MeleeDodgeChance);
                float damage = pawn.GetStatValue(StatDefOf.MeleeDamageFactor);
                string ranged = FormatStatOrDisabled(pawn, StatDefOf.ShootingAccuracyPawn);
                string rangedDmg = damageFactorDef != null ? pawn.GetStatValue(damageFactorDef).ToString("F4") : "n/a";
                MyLog.Message($"[TEST](dump-combat-stats) return => pawn: {pawn.LabelShort}, melee: {melee:F4}, dodge: {dodge:F4}, ranged: {ranged}, damage: {damage:F4}, rangedDamage: {rangedDmg}");
            }
            MyLog.Message($"[TEST](dump-combat-stats) return => colonists: {colonists.Count}");
        }

        /// <summary>
        /// Makes the first two colonists spouses after removing every direct relation that links
        /// them, in either direction.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: make first two spouses", actionType = DebugActionType.Action)]
        public static void MakeFirstTwoSpouses()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](make-first-two-spouses) return => result: SKIP, reason: no current map");
                return;
            }
            List<Pawn> colonists = map.mapPawns.FreeColonists?.ToList();
            if (colonists == null || colonists.Count < 2)
            {
                MyLog.Message($"[TEST](make-first-two-spouses) return => result: SKIP, reason: not enough colonists, count: {colonists?.Count ?? 0}");
                return;
            }
            Pawn a = colonists[0];
            Pawn b = colonists[1];
            // 既存の対関係（あれば）を整理してから配偶者を直接付ける
            foreach (var r in a.relations.DirectRelations.Where(r => r.otherPawn == b).ToList())
                a.relations.RemoveDirectRelation(r);
            // Both loops copy the filtered relations with ToList before removing any.
            // RemoveDirectRelation changes the DirectRelations list being filtered, and changing a
            // List while enumerating it throws.
            foreach (var r in b.relations.DirectRelations.Where(r => r.otherPawn == a).ToList())
                b.relations.RemoveDirectRelation(r);
            // The Spouse relation is added once, from a's side toward b.
            a.relations.AddDirectRelation(PawnRelationDefOf.Spouse, b);
            // The int cast is only for the log line.
            int importance = (int)PawnRelationDefOf.Spouse.importance;
            MyLog.Message($"[TEST](make-first-two-spouses) return => result: OK, a: {a.LabelShort}, b: {b.LabelShort}, def: Spouse, importance: {importance}");
        }

        /// <summary>
        /// Removes every Bond relation held by any free colonist on the current map and despawns
        /// the bonded animals that are on this map.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: clear pre-existing bonds", actionType = DebugActionType.Action)]
        public static void ClearPreExistingBonds()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](clear-pre-existing-bonds) return => result: SKIP, reason: no current map");
                return;
            }
            // 全コロニストの Bond 関係を消し、関係先の動物がこのマップにいれば despawn する。
            int removed = 0;
            int despawnedAnimals = 0;
            // Copying the collection gives the loop a fixed set of colonists. A null FreeColonists
            // becomes an empty list, so the action still logs OK with both counts at zero.
            foreach (Pawn colonist in (map.mapPawns.FreeColonists?.ToList() ?? new List<Pawn>()))
            {
                // Through ?. a colonist without a relations tracker yields an empty list, and
                // copying the filtered relations before removal keeps the removals from disturbing
                // this loop.
                foreach (var rel in colonist.relations?.DirectRelations?.Where(r => r.def == PawnRelationDefOf.Bond).ToList() ?? new List<DirectPawnRelation>())
                {
                    // The partner is read before the relation is removed, because the relation
                    // object is what names it.
                    Pawn other = rel.otherPawn;
                    colonist.relations.RemoveDirectRelation(rel);
                    removed++;
                    // Only spawned animals on this same map are despawned. An animal bonded to two
                    // colonists is despawned at the first relation and fails the Spawned check at
                    // the second, so removed counts 2 while despawned counts 1.
                    if (other != null && other.Spawned && other.Map == map && other.RaceProps?.Animal == true)
                    {
                        // DeSpawn takes the animal off the map without killing or destroying it.
                        other.DeSpawn(DestroyMode.Vanish);
                        despawnedAnimals++;
                    }
                }
            }
            MyLog.Message($"[TEST](clear-pre-existing-bonds) return => result: OK, removed: {removed}, despawned: {despawnedAnimals}");
        }

        /// <summary>
        /// Holds the animal from the latest bond action; each run overwrites it.
        /// </summary>
        private static Pawn _lastSpawnedBondAnimal;

        /// <summary>
        /// Gives the first colonist exactly one Bond, with a newly generated muffalo placed next to
        /// it.
        /// </summary>
        [Reloadable]
        [DebugAction("Zalvilor.SupportBuff", "Test: bond first colonist with new animal", actionType = DebugActionType.Action)]
        public static void BondFirstColonistWithNewAnimal()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Message("[TEST](bond-first-with-animal) return => result: SKIP, reason: no current map");
                return;
            }
            List<Pawn> colonists = map.mapPawns.FreeColonists?.ToList();
            if (colonists == null || colonists.Count == 0)
            {
                MyLog.Message("[TEST](bond-first-with-animal) return => result: SKIP, reason: no colonists");
                return;
            }
            Pawn a = colonists[0];
            // 対象コロニストの既存 Bond 関係を全て消す
            foreach (var rel in a.relations.DirectRelations.Where(r => r.def == PawnRelationDefOf.Bond).ToList())
                a.relations.RemoveDirectRelation(rel);

            // 動物（マファロー）を生成 → 隣接の立てるセルにスポーン → 直接 Bond 関係を作る
            PawnKindDef animalKind = PawnKindDefOf.Muffalo;
            // The animal is generated for the player faction.
            Pawn animal = PawnGenerator.GeneratePawn(new PawnGenerationRequest(animalKind, Faction.OfPlayer));
            // Starting at the colonist's cell means that with no in-bounds standable neighbour,
            // the animal is spawned on the colonist's own cell. The loop runs the same search as
            // FindAdjacentStandable, without an exclude.
            IntVec3 cell = a.Position;
            for (int i = 0; i < GenAdj.AdjacentCells.Length; i++)
            {
                IntVec3 cand = a.Position + GenAdj.AdjacentCells[i];
                if (!cand.InBounds(map)) continue;
                if (!cand.Standable(map)) continue;
                cell = cand;
                break;
            }
            GenSpawn.Spawn(animal, cell, map, WipeMode.Vanish);
            _lastSpawnedBondAnimal = animal;

            // The bond is added after spawning, so the animal is already on the map when the
            // relation is created.
            a.relations.AddDirectRelation(PawnRelationDefOf.Bond, animal);

            // 動物に麻酔を最大強度で付与して眠らせておく。
            Hediff anesthetic = HediffMaker.MakeHediff(HediffDefOf.Anesthetic, animal);
            // Severity is set before AddHediff, so the hediff enters the animal's health already
            // at that value.
            anesthetic.Severity = 1;
            animal.health.AddHediff(anesthetic);

            int importance = (int)PawnRelationDefOf.Bond.importance;
            MyLog.Message($"[TEST](bond-first-with-animal) return => result: OK, colonist: {a.LabelShort}, animal: {animal.LabelShort}@{animal.Position}, def: Bond, importance: {importance}");
        }

        /// <summary>
        /// Tests the stat worker's disabled check first, so GetStatValue is only called when the
        /// stat applies. The value is then formatted with four decimals, like the other columns.
        /// </summary>
        private static string FormatStatOrDisabled(Pawn p, StatDef stat)
        {
            if (stat.Worker.IsDisabledFor(p))
                return "disabled";
            return p.GetStatValue(stat).ToString("F4");
        }
    }
}
