/*
 * At game start, copies the scale and cap settings into the buff's own stat definitions. It then
 * hooks a buff stat part into the vanilla melee hit, melee dodge, shooting accuracy and melee
 * damage stats, once for friendship and once for bonds. Ranged-damage parts go onto a separately
 * defined stat, and only when that stat exists. Attaching is skipped for a stat that already holds
 * a part of the same kind, so running it again adds no duplicates.
 */
using System.Collections.Generic;
using Verse;
using RimWorld;

namespace Zalvilor.SupportBuff
{
    [StaticConstructorOnStartup]
    internal static class Bootstrap
    {
        static Bootstrap()
        {
            Config.ApplyStatBaseValues();
            AttachStatParts();
        }

        private static void AttachStatParts()
        {
            TryAttach(StatDefOf.MeleeHitChance, SupportStat.MeleeHit);
            TryAttach(StatDefOf.MeleeDodgeChance, SupportStat.MeleeDodge);
            TryAttach(StatDefOf.ShootingAccuracyPawn, SupportStat.RangedHit);
            TryAttach(StatDefOf.MeleeDamageFactor, SupportStat.MeleeDamage);
            // Each vanilla stat gets a second part of a different kind; the duplicate check
            // compares statKind, so the two parts do not block each other.
            TryAttach(StatDefOf.MeleeHitChance, SupportStat.BondMeleeHit);
            TryAttach(StatDefOf.MeleeDodgeChance, SupportStat.BondMeleeDodge);
            TryAttach(StatDefOf.ShootingAccuracyPawn, SupportStat.BondRangedHit);
            TryAttach(StatDefOf.MeleeDamageFactor, SupportStat.BondMeleeDamage);

            // Looked up without throwing; a missing def only logs, and both ranged-damage kinds
            // are left out.
            StatDef rangedDmg = DefDatabase<StatDef>.GetNamed("Zalvilor_RangedDamageFactor", false);
            if (rangedDmg != null)
            {
                TryAttach(rangedDmg, SupportStat.RangedDamage);
                TryAttach(rangedDmg, SupportStat.BondRangedDamage);
            }
            else
            {
                Zalvilor.Shared.MyLog.Message("Zalvilor_RangedDamageFactor StatDef not found, intimate/bond ranged-damage buffs skipped.");
            }
        }

        private static void TryAttach(StatDef stat, SupportStat kind)
        {
            if (stat == null)
            {
                Zalvilor.Shared.MyLog.Warning($"StatDef for {kind} is null, StatPart attach skipped.");
                return;
            }
            // A stat defined without parts gets an empty list here, so the Add below cannot fail
            // on null.
            if (stat.parts == null)
            {
                stat.parts = new List<StatPart>();
            }
            if (stat.parts.Any(p => p is StatPart_SupportBuff spb && spb.statKind == kind))
            {
                return;
            }
            StatPart_SupportBuff part = new StatPart_SupportBuff
            {
                statKind = kind,
                parentStat = stat
            };
            stat.parts.Add(part);
            Zalvilor.Shared.MyLog.Message($"StatPart attached: stat={stat.defName} kind={kind}");
        }
    }
}
