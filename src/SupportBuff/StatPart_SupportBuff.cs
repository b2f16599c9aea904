/*
 * Adds the support bonus to whatever stat this part is attached to, the kind being set per
 * instance by statKind. For a pawn with the support hediff, it picks the level that feeds that
 * kind: the general total for hit and dodge, the intimate total for damage and the bond count for
 * bond kinds. It then reads the pawn's Scale and Cap stats for the kind and lets BuffCalculator
 * turn level, scale and cap into an additive offset. TransformValue and ExplanationPart share one
 * computation, so the explanation shown always matches the change applied, and a zero offset is
 * neither applied nor explained.
 */
using Zalvilor.Shared;
using Zalvilor.SupportBuff.Core;
using RimWorld;
using Verse;

namespace Zalvilor.SupportBuff
{
    public class StatPart_SupportBuff : StatPart
    {
        public SupportStat statKind;

        public override void TransformValue(StatRequest req, ref float val)
        {
            if (!TryComputeOffset(req, out float offset))
            {
                return;
            }
            // The offset is added to the stat value, not multiplied with it.
            val += offset;
        }

        public override string ExplanationPart(StatRequest req)
        {
            if (!TryComputeOffset(req, out float offset))
            {
                return null;
            }
            return offset > 0f
                ? (string)"Zalvilor_SupportBuff_Stat_Explanation".Translate(offset.ToStringPercent())
                : null;
        }

        private bool TryComputeOffset(StatRequest req, out float offset)
        {
            offset = 0f;
            // The settings toggle is checked first, so a disabled kind costs no hediff lookup or
            // stat reads.
            if (!IsAllowed()) return false;
            if (!req.HasThing) return false;
            if (!(req.Thing is Pawn p)) return false;
            if (p.health == null) return false;
            // If the stat itself is disabled for this pawn, no bonus is added to it either.
            if (parentStat != null && parentStat.Worker != null && parentStat.Worker.IsDisabledFor(p))
            {
                return false;
            }
            if (!(p.health.hediffSet.GetFirstHediffOfDef(HediffDefOf_Zalvilor.Zalvilor_SupportBuff_Hediff) is Hediff_SupportBuff hediff))
            {
                return false;
            }
            int total = ResolveTotalLevel(hediff);
            // A hediff whose relevant level is zero gives nothing, even if it is kept alive by
            // another category such as bond partners.
            if (total <= 0) return false;
            (StatDef scale, StatDef cap) = ResolveStats();
            // A null pair comes from an unknown kind or from DefOf fields that are not bound.
            if (scale == null || cap == null) return false;
            // Scale and Cap are the pawn's own stat values, so whatever changes those stats for
            // this pawn also changes the offset.
            float scaleValue = p.GetStatValue(scale);
            float capValue = p.GetStatValue(cap);
            offset = BuffCalculator.ComputeOffset(total, scaleValue, capValue);
            return offset > 0f;
        }

        [Reloadable]
        private bool IsAllowed()
        {
            // Each bond kind needs both the bond toggle and its ordinary toggle. For example,
            // BondMeleeHit stays off while melee hit is off, even if bond bonuses are on.
            switch (statKind)
            {
                case SupportStat.MeleeHit: return Config.IsMeleeHitAllowed();
                case SupportStat.MeleeDodge: return Config.IsMeleeDodgeAllowed();
                case SupportStat.RangedHit: return Config.IsRangedHitAllowed();
                case SupportStat.MeleeDamage: return Config.IsMeleeDamageAllowed();
                case SupportStat.RangedDamage: return Config.IsRangedDamageAllowed();
                case SupportStat.BondMeleeHit: return Config.IsBondAllowed() && Config.IsMeleeHitAllowed();
                case SupportStat.BondMeleeDodge: return Config.IsBondAllowed() && Config.IsMeleeDodgeAllowed();
                case SupportStat.BondRangedHit: return Config.IsBondAllowed() && Config.IsRangedHitAllowed();
                case SupportStat.BondMeleeDamage: return Config.IsBondAllowed() && Config.IsMeleeDamageAllowed();
                case SupportStat.BondRangedDamage: return Config.IsBondAllowed() && Config.IsRangedDamageAllowed();
                default: return false;
            }
        }

        private int ResolveTotalLevel(Hediff_SupportBuff hediff)
        {
            switch (statKind)
            {
                // Damage kinds draw only on the intimate total, so friends without a qualifying
                // relation add hit and dodge but no damage.
                case SupportStat.MeleeDamage:
                case SupportStat.RangedDamage:
                    return hediff.intimateSummary.TotalLevel;
                case SupportStat.BondMeleeHit:
                case SupportStat.BondMeleeDodge:
                case SupportStat.BondRangedHit:
                case SupportStat.BondMeleeDamage:
                case SupportStat.BondRangedDamage:
                    return hediff.bondLevels;
                // MeleeHit, MeleeDodge and RangedHit use the general total. Unknown kinds also
                // land here, but IsAllowed has already rejected them.
                default:
                    return hediff.summary.TotalLevel;
            }
        }

        /// <summary>
        /// Every kind maps to its own Scale and Cap pair of the same name; a kind with no entry
        /// returns nulls, which TryComputeOffset treats as no offset.
        /// </summary>
        private (StatDef scale, StatDef cap) ResolveStats()
        {
            switch (statKind)
            {
                case SupportStat.MeleeHit:
                    return (StatDefOf_Zalvilor.Zalvilor_SupportBuff_MeleeHitScale,
                            StatDefOf_Zalvilor.Zalvilor_SupportBuff_MeleeHitCap);
                case SupportStat.MeleeDodge:
                    return (StatDefOf_Zalvilor.Zalvilor_SupportBuff_MeleeDodgeScale,
                            StatDefOf_Zalvilor.Zalvilor_SupportBuff_MeleeDodgeCap);
                case SupportStat.RangedHit:
                    return (StatDefOf_Zalvilor.Zalvilor_SupportBuff_RangedHitScale,
                            StatDefOf_Zalvilor.Zalvilor_SupportBuff_RangedHitCap);
                case SupportStat.MeleeDamage:
                    return (StatDefOf_Zalvilor.Zalvilor_SupportBuff_MeleeDamageScale,
                            StatDefOf_Zalvilor.Zalvilor_SupportBuff_MeleeDamageCap);
                case SupportStat.RangedDamage:
                    return (StatDefOf_Zalvilor.Zalvilor_SupportBuff_RangedDamageScale,
                            StatDefOf_Zalvilor.Zalvilor_SupportBuff_RangedDamageCap);
                case SupportStat.BondMeleeHit:
                    return (StatDefOf_Zalvilor.Zalvilor_SupportBuff_BondMeleeHitScale,
                            StatDefOf_Zalvilor.Zalvilor_SupportBuff_BondMeleeHitCap);
                case SupportStat.BondMeleeDodge:
                    return (StatDefOf_Zalvilor.Zalvilor_SupportBuff_BondMeleeDodgeScale,
                            StatDefOf_Zalvilor.Zalvilor_SupportBuff_BondMeleeDodgeCap);
                case SupportStat.BondRangedHit:
                    return (StatDefOf_Zalvilor.Zalvilor_SupportBuff_BondRangedHitScale,
                            StatDefOf_Zalvilor.Zalvilor_SupportBuff_BondRangedHitCap);
                case SupportStat.BondMeleeDamage:
                    return (StatDefOf_Zalvilor.Zalvilor_SupportBuff_BondMeleeDamageScale,
                            StatDefOf_Zalvilor.Zalvilor_SupportBuff_BondMeleeDamageCap);
                case SupportStat.BondRangedDamage:
                    return (StatDefOf_Zalvilor.Zalvilor_SupportBuff_BondRangedDamageScale,
                            StatDefOf_Zalvilor.Zalvilor_SupportBuff_BondRangedDamageCap);
                default:
                    return (null, null);
            }
        }
    }
}
