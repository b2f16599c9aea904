/*
 * Each frame, when the line setting is on, draws lines from every spawned pawn that carries the
 * support hediff to the bond partners and general supporters recorded in it by the last scan. Bond
 * partners are drawn first in the bond colour and collected in a reused set. A supporter who is
 * also a bond partner therefore gets only the bond line, and the remaining supporters are coloured
 * by their friendship tier. The line materials are shared statics built from MaterialPool, which
 * is why the class is marked to run its static constructor on startup.
 */
using System.Collections.Generic;
using Zalvilor.SupportBuff.Core;
using RimWorld;
using UnityEngine;
using Verse;

namespace Zalvilor.SupportBuff
{
    [StaticConstructorOnStartup]
    public class MapComponent_SupportLineRenderer : MapComponent
    {
        private const float DefaultThickness = 0.2f;

        // 好感度ティア別（サポート）の線色: C=緑 / B=青 / A=紫 / S=金
        private static readonly Material MatLevelC = MakeMat(new Color(0.3f, 0.85f, 0.3f));
        private static readonly Material MatLevelB = MakeMat(new Color(0.3f, 0.55f, 1.0f));
        private static readonly Material MatLevelA = MakeMat(new Color(0.75f, 0.35f, 1.0f));
        private static readonly Material MatLevelS = MakeMat(new Color(1.0f, 0.82f, 0.2f));
        // 絆（ボンド）の線色: 絆は LevelB に類似する好感度ティアから流用（青）
        private static readonly Material MatBond = MatLevelB;

        /// <summary>
        /// The set is reused for every recipient and cleared at the start of each DrawLinesFor, so
        /// no new set is allocated per pawn per frame.
        /// </summary>
        private readonly HashSet<Pawn> bondSetTmp = new HashSet<Pawn>();

        private static Material MakeMat(Color c) =>
            MaterialPool.MatFrom(GenDraw.OneSidedLineTexPath, ShaderDatabase.Transparent, c);

        public MapComponent_SupportLineRenderer(Map map) : base(map)
        {
        }

        /// <summary>
        /// Runs one frame of drawing outside the game loop for benchmarking; it still returns early
        /// when lines are turned off.
        /// </summary>
        internal void RunUpdateForBenchmark() => MapComponentUpdate();

        public override void MapComponentUpdate()
        {
            if (!Config.ShowSupportLines())
            {
                return;
            }

            var all = map.mapPawns.AllPawnsSpawned;
            for (int i = 0; i < all.Count; i++)
            {
                Pawn pawn = all[i];
                if (pawn?.health?.hediffSet == null)
                {
                    continue;
                }
                // The pattern test also rejects pawns with no support hediff, because
                // GetFirstHediffOfDef then returns null.
                if (!(pawn.health.hediffSet.GetFirstHediffOfDef(HediffDefOf_Zalvilor.Zalvilor_SupportBuff_Hediff) is Hediff_SupportBuff hediff))
                {
                    continue;
                }
                DrawLinesFor(pawn, hediff);
            }
        }

        private void DrawLinesFor(Pawn recipient, Hediff_SupportBuff h)
        {
            Vector3 p = recipient.DrawPos;
            bondSetTmp.Clear();

            // 絆ライン（絆 Lv >= 1 のとき）
            if (h.bondPartners != null)
            {
                for (int i = 0; i < h.bondPartners.Count; i++)
                {
                    Pawn partner = h.bondPartners[i];
                    // The lists date from the last scan, so a partner may since have died,
                    // despawned or left the map; such entries are skipped rather than removed.
                    if (!IsDrawable(partner, recipient)) continue;
                    bondSetTmp.Add(partner);
                    GenDraw.DrawLineBetween(p, partner.DrawPos, MatBond, DefaultThickness);
                }
            }

            // サポートライン（ティア別配色）。絆ラインを描いた相手
            // （bondSetTmp に含まれる相手）のラインは描かない。
            if (h.generalSupporters != null)
            {
                for (int i = 0; i < h.generalSupporters.Count; i++)
                {
                    SupporterEntry entry = h.generalSupporters[i];
                    Pawn supporter = entry.Pawn;
                    if (!IsDrawable(supporter, recipient)) continue;
                    // When a pawn is both a bond partner and a general supporter, the bond line
                    // drawn above stands for both, so no second line goes over it.
                    if (bondSetTmp.Contains(supporter)) continue; // 絆線優先・ソロ線は描かない
                    Material mat = MatForLevel(entry.Level);
                    // A level outside C to S, such as None, has no material and draws nothing.
                    if (mat == null) continue;
                    GenDraw.DrawLineBetween(p, supporter.DrawPos, mat, DefaultThickness);
                }
            }
        }

        /// <summary>
        /// SpawnedOrAnyParentSpawned also accepts a pawn held inside a spawned container or
        /// carrier, and MapHeld then gives that holder's map. The line still ends at the pawn's
        /// DrawPos.
        /// </summary>
        private bool IsDrawable(Pawn supporter, Pawn recipient)
        {
            if (supporter == null || supporter.Destroyed) return false;
            if (!supporter.SpawnedOrAnyParentSpawned) return false;
            if (supporter.MapHeld != map) return false;
            if (supporter == recipient) return false;
            return true;
        }

        private static Material MatForLevel(FriendshipLevel level)
        {
            switch (level)
            {
                case FriendshipLevel.C: return MatLevelC;
                case FriendshipLevel.B: return MatLevelB;
                case FriendshipLevel.A: return MatLevelA;
                case FriendshipLevel.S: return MatLevelS;
                default: return null;
            }
        }
    }
}
