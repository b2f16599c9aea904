/*
 * Stores on one pawn the latest support results the scanner hands in: the general and intimate
 * tier counts, the number of bond partners nearby, and the pawn lists the line renderer draws
 * from. UpdateSummary replaces all of these at once and sets Severity to the summed levels.
 * ShouldRemove turns true once both summaries are empty and the bond count is zero. Only the tier
 * counts and the bond count are saved, so after loading the pawn lists stay empty until the next
 * scan refills them.
 */
using System.Collections.Generic;
using Zalvilor.SupportBuff.Core;
using Verse;

namespace Zalvilor.SupportBuff
{
    public class Hediff_SupportBuff : HediffWithComps
    {
        public SupportSummary summary = SupportSummary.Empty;
        public SupportSummary intimateSummary = SupportSummary.Empty;
        public int bondLevels;

        public List<SupporterEntry> generalSupporters = new List<SupporterEntry>();
        public List<SupporterEntry> intimateSupporters = new List<SupporterEntry>();
        public List<Pawn> bondPartners = new List<Pawn>();

        public override bool ShouldRemove =>
            summary.IsEmpty && intimateSummary.IsEmpty && bondLevels <= 0;

        /// <summary>
        /// Only the general total is shown in the label, so a pawn with only intimate or bond
        /// levels gets no bracket text.
        /// </summary>
        public override string LabelInBrackets =>
            !summary.IsEmpty ? summary.TotalLevel.ToString() : null;
        public override string TipStringExtra
        {
            get
            {
                // This is the same condition as ShouldRemove, so a hediff that is about to be
                // removed shows no extra tooltip.
                if (summary.IsEmpty && intimateSummary.IsEmpty && bondLevels <= 0)
                {
                    return null;
                }

                var parts = new List<string>();
                if (!summary.IsEmpty)
                {
                    parts.Add("Zalvilor_SupportBuff_Hediff_Tip".Translate(
                        summary.CountC, summary.CountB, summary.CountA, summary.CountS).Resolve());
                }
                if (!intimateSummary.IsEmpty)
                {
                    parts.Add("Zalvilor_SupportBuff_Hediff_TipIntimate".Translate(
                        intimateSummary.CountC, intimateSummary.CountB,
                        intimateSummary.CountA, intimateSummary.CountS).Resolve());
                }
                if (bondLevels > 0)
                {
                    parts.Add("Zalvilor_SupportBuff_Hediff_TipBond".Translate(bondLevels).Resolve());
                }
                return string.Join("\n", parts);
            }
        }

        public void UpdateSummary(SupportSummary general, SupportSummary intimate, int bond,
            List<SupporterEntry> generalList, List<SupporterEntry> intimateList, List<Pawn> bondList)
        {
            summary = general;
            intimateSummary = intimate;
            bondLevels = bond;
            // Null lists are swapped for empty ones, so the renderer and stat code can loop over
            // them without their own null handling.
            generalSupporters = generalList ?? new List<SupporterEntry>();
            intimateSupporters = intimateList ?? new List<SupporterEntry>();
            bondPartners = bondList ?? new List<Pawn>();
            // Severity is the sum of both summary totals and the bond count. For example, a
            // general total of 3, an intimate total of 1 and 2 bond partners give 6.
            Severity = general.TotalLevel + intimate.TotalLevel + bond;
        }

        public override void ExposeData()
        {
            base.ExposeData();
            // Scribe_Values needs ref variables, so the counts are copied into locals. When
            // saving, the locals carry the current values. When loading, Scribe overwrites them
            // and the summaries are rebuilt from them below.
            int cC = summary.CountC, cB = summary.CountB, cA = summary.CountA, cS = summary.CountS;
            Scribe_Values.Look(ref cC, "supportC");
            Scribe_Values.Look(ref cB, "supportB");
            Scribe_Values.Look(ref cA, "supportA");
            Scribe_Values.Look(ref cS, "supportS");

            int iC = intimateSummary.CountC, iB = intimateSummary.CountB,
                iA = intimateSummary.CountA, iS = intimateSummary.CountS;
            Scribe_Values.Look(ref iC, "intimateC");
            Scribe_Values.Look(ref iB, "intimateB");
            Scribe_Values.Look(ref iA, "intimateA");
            Scribe_Values.Look(ref iS, "intimateS");

            Scribe_Values.Look(ref bondLevels, "bondLevels");
            // 新規フィールドは次回のスキャンで再計算する（セーブに保持しない）

            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                // The summaries are rebuilt only in LoadingVars, the pass in which the locals have
                // just received the saved counts.
                summary = new SupportSummary(cC, cB, cA, cS);
                intimateSummary = new SupportSummary(iC, iB, iA, iS);
            }
        }
    }
}
