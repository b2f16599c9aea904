/*
 * Every configured number of ticks, walks all spawned pawns on the map and recomputes each
 * eligible pawn's support buff. Humanlike pawns get general and intimate tier summaries from
 * same-faction humanlike pawns within the search radius, each rated by the lower of the two mutual
 * opinions. Humanlike pawns and animals with a bond relation also get a count of bond partners in
 * range. The results go into the pawn's hediff. A new hediff is created only when something is
 * non-empty, while an existing one is always updated, even to empty, which makes its ShouldRemove
 * report true. Settings are read once per scan, so a change takes effect from the next one.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Zalvilor.Shared;
using Zalvilor.Shared.Scanning;
using Zalvilor.SupportBuff.Core;
using RimWorld;
using Verse;

namespace Zalvilor.SupportBuff
{
    public class MapComponent_SupportScanner : IntervalMapComponent
    {
        public MapComponent_SupportScanner(Map map) : base(map)
        {
            MyLog.Message($"scanner attached to map={map.uniqueID}");
        }

        protected override int GetIntervalTicks() => Config.ScanIntervalTicks();

        internal void RunScanForBenchmark() => Scan();

        [Reloadable]
        protected override void Scan()
        {
            // Radius, thresholds and the intimate importance are read once here and used for every
            // pawn in this pass.
            float radius = Config.SearchRadius();
            OpinionThresholds thresholds = Config.Thresholds();
            int intimateImportance = Config.IntimateImportanceThreshold();
            IReadOnlyList<Pawn> all = map.mapPawns.AllPawnsSpawned;

            int scannedCount = 0;
            int appliedCount = 0;
            for (int i = 0; i < all.Count; i++)
            {
                Pawn p = all[i];
                if (!IsEligibleForScan(p)) continue;
                scannedCount++;

                SupportSummary summary = SupportSummary.Empty;
                SupportSummary intimateSummary = SupportSummary.Empty;
                List<SupporterEntry> generalList = null;
                List<SupporterEntry> intimateList = null;
                // Bonded animals pass IsEligibleForScan but not IsEligible. They keep empty
                // summaries and null lists and only receive bond levels.
                if (IsEligible(p))
                {
                    ComputeFor(p, all, radius, thresholds, intimateImportance,
                        out summary, out intimateSummary, out generalList, out intimateList);
                }

                int bondLevels = ComputeBondLevels(p, radius, out List<Pawn> bondList);

                if (ApplyHediff(p, summary, intimateSummary, bondLevels, generalList, intimateList, bondList))
                {
                    appliedCount++;
                }
            }

            // The message is logged only when at least one pawn was eligible, so maps without
            // candidates stay quiet.
            if (scannedCount > 0)
            {
                MyLog.Message($"scan tick={Find.TickManager.TicksGame} eligible={scannedCount} applied={appliedCount}");
            }
        }

        /// <summary>
        /// The same test applies to the recipient and to every candidate supporter, so only
        /// humanlike pawns with a faction and relations can give or receive tier support.
        /// </summary>
        private static bool IsEligible(Pawn p)
        {
            if (p == null) return false;
            if (p.Destroyed || p.Dead) return false;
            if (p.RaceProps == null || !p.RaceProps.Humanlike) return false;
            if (p.Faction == null) return false;
            if (p.relations == null) return false;
            return true;
        }

        // サポート計算の対象は主に人間だが、絆を持つペットも受給側になりうるため、
        // DirectRelations に Bond 相手を 1 件以上持つ動物も含める。
        private static bool IsEligibleForScan(Pawn p)
        {
            if (p == null) return false;
            if (p.Destroyed || p.Dead) return false;
            if (p.RaceProps == null) return false;
            if (p.Faction == null) return false;
            if (p.relations == null) return false;
            if (p.RaceProps.Humanlike) return true;
            if (p.RaceProps.Animal && HasAnyBondRelation(p)) return true;
            return false;
        }

        private static bool HasAnyBondRelation(Pawn p)
        {
            var list = p.relations.DirectRelations;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].def == PawnRelationDefOf.Bond) return true;
            }
            return false;
        }

        /// <summary>
        /// 半径 <paramref name="radius"/> 内の同陣営データ持ちを列挙し、
        /// サポート用 (general) と親密サポート用 (intimate) の集計を返す。
        /// チェックは 1) 陣営 2) 距離 3) 双方 OpinionOf>(C) 4) relation.def.importance。
        /// 列挙本体は <see cref="RadialQuery.Within{T}"/> に委譲する。
        /// </summary>
        private static void ComputeFor(
            Pawn self,
            IReadOnlyList<Pawn> all,
            float radius,
            OpinionThresholds thresholds,
            int intimateImportance,
            out SupportSummary generalSummary,
            out SupportSummary intimateSummary,
            out List<SupporterEntry> generalList,
            out List<SupporterEntry> intimateList)
        {
            var builder = new SupportSummaryBuilder();
            var intimateBuilder = new SupportSummaryBuilder();
            generalList = new List<SupporterEntry>();
            intimateList = new List<SupporterEntry>();

            Faction selfFaction = self.Faction;
            // The predicate drops self, ineligible pawns and other factions. The distance filter
            // itself is left to RadialQuery.
            var inRadius = RadialQuery.Within(
                self.Position, all, radius,
                p => p != self && IsEligible(p) && p.Faction == selfFaction);
            foreach (Pawn other in inRadius)
            {
                int opinionOfRec = self.relations.OpinionOf(other);
                int opinionOfSupp = other.relations.OpinionOf(self);
                // The weaker side of the pair decides the tier. For example, if self thinks 60 of
                // the other and the other thinks 20 of self, 20 is used.
                int lowerOpinion = opinionOfRec < opinionOfSupp ? opinionOfRec : opinionOfSupp;

                FriendshipLevel level = OpinionToLevel.Compute(lowerOpinion, thresholds);
                // A pair below the lowest tier counts nowhere: not in the summaries and not in the
                // lists drawn as lines.
                if (level == FriendshipLevel.None) continue;

                builder.Add(level);
                generalList.Add(new SupporterEntry(other, level));

                // Intimate support is a subset of general support and reuses the same level, so
                // every intimate entry also appears in the general list.
                if (HasIntimateRelation(self, other, intimateImportance))
                {
                    intimateBuilder.Add(level);
                    intimateList.Add(new SupporterEntry(other, level));
                }
            }

            generalSummary = builder.Build();
            intimateSummary = intimateBuilder.Build();
        }

        /// <summary>
        /// Only self's direct relations are searched. Any relation kind whose def importance
        /// reaches the threshold counts, and the first match ends the loop.
        /// </summary>
        private static bool HasIntimateRelation(Pawn self, Pawn other, int importanceThreshold)
        {
            var relations = self.relations.DirectRelations;
            for (int i = 0; i < relations.Count; i++)
            {
                PawnRelationDef def = relations[i].def;
                if (relations[i].otherPawn == other && def != null && def.importance >= importanceThreshold)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 絆ボーナス参加数 = 探索半径内かつ同陣営の絆相手数。
        /// self の DirectRelations で Bond である相手だけを数え、上限なし。
        /// </summary>
        private static int ComputeBondLevels(Pawn self, float radius, out List<Pawn> bondList)
        {
            bondList = new List<Pawn>();
            // Comparing squared distances avoids a square root. With radius 5 the limit is 25, and
            // a partner 3 cells along x and 4 along z sits at exactly 25, so it is still counted.
            // Only x and z are used.
            float radiusSq = radius * radius;
            int count = 0;

            var relations = self.relations.DirectRelations;
            Faction selfFaction = self.Faction;
            IntVec3 selfPos = self.Position;
            Map map = self.Map;

            for (int i = 0; i < relations.Count; i++)
            {
                DirectPawnRelation rel = relations[i];
                if (rel.def != PawnRelationDefOf.Bond) continue;
                Pawn other = rel.otherPawn;
                if (other == null) continue;
                // Unlike the line renderer, which also accepts held pawns, a partner here must be
                // spawned itself to count.
                if (other.Destroyed || other.Dead || !other.Spawned) continue;
                if (other.Map != map) continue;
                if (other.Faction != selfFaction) continue;
                int dx = other.Position.x - selfPos.x;
                int dz = other.Position.z - selfPos.z;
                if (dx * dx + dz * dz > radiusSq) continue;
                count++;
                bondList.Add(other);
            }

            return count;
        }

        private static bool ApplyHediff(
            Pawn self,
            SupportSummary general,
            SupportSummary intimate,
            int bondLevels,
            List<SupporterEntry> generalList,
            List<SupporterEntry> intimateList,
            List<Pawn> bondList)
        {
            HediffDef def = HediffDefOf_Zalvilor.Zalvilor_SupportBuff_Hediff;
            var existing = (Hediff_SupportBuff)self.health.hediffSet.GetFirstHediffOfDef(def);
            // This mirrors Hediff_SupportBuff.ShouldRemove and only stops an empty result from
            // creating a new hediff.
            bool shouldRemove = general.IsEmpty && intimate.IsEmpty && bondLevels <= 0;

            // An existing hediff is updated even with empty results; clearing its values lets
            // ShouldRemove drop it, and the method reports false because it counts only newly
            // added hediffs.
            if (existing != null)
            {
                existing.UpdateSummary(general, intimate, bondLevels, generalList, intimateList, bondList);
                // Notify_HediffChanged tells the health tracker the hediff changed in place after
                // its Severity and counts were rewritten.
                self.health.Notify_HediffChanged(existing);
                return false;
            }

            if (shouldRemove) return false;

            var h = (Hediff_SupportBuff)HediffMaker.MakeHediff(def, self);
            // The summary is filled before AddHediff, so the hediff already has its Severity and
            // counts when it joins the pawn's health.
            h.UpdateSummary(general, intimate, bondLevels, generalList, intimateList, bondList);
            self.health.AddHediff(h);
            return true;
        }
    }
}
