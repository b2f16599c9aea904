/*
 * Gives the rest of the add-on the current settings through small accessors. Each accessor reads
 * SupportBuffMod.Settings anew on every call and keeps no cache, so changed settings show up on
 * the next call. ApplyStatBaseValues copies the twenty scale and cap values, one pair per buff
 * kind, into the defaultBaseValue of matching stat definitions found by defName.
 */
using Verse;
using Zalvilor.SupportBuff.Core;
using Zalvilor.Shared;

namespace Zalvilor.SupportBuff
{
    public static class Config
    {
        /// <summary>
        /// Builds a new value on every call, passing the thresholds in the order C, B, A, S. A
        /// caller that stores the result keeps the old numbers until it calls again.
        /// </summary>
        [Reloadable]
        public static OpinionThresholds Thresholds()
        {
            SupportBuffSettings s = SupportBuffMod.Settings;
            return new OpinionThresholds(s.thresholdC, s.thresholdB, s.thresholdA, s.thresholdS);
        }

        [Reloadable]
        public static float SearchRadius() => SupportBuffMod.Settings.searchRadius;

        [Reloadable]
        public static int ScanIntervalTicks() => SupportBuffMod.Settings.scanIntervalTicks;

        [Reloadable]
        public static bool IsMeleeHitAllowed() => SupportBuffMod.Settings.applyMeleeHit;

        [Reloadable]
        public static bool IsMeleeDodgeAllowed() => SupportBuffMod.Settings.applyMeleeDodge;

        [Reloadable]
        public static bool IsRangedHitAllowed() => SupportBuffMod.Settings.applyRangedHit;

        [Reloadable]
        public static bool IsMeleeDamageAllowed() => SupportBuffMod.Settings.applyMeleeDamage;

        [Reloadable]
        public static bool IsRangedDamageAllowed() => SupportBuffMod.Settings.applyRangedDamage;

        [Reloadable]
        public static int IntimateImportanceThreshold() => SupportBuffMod.Settings.intimateImportanceThreshold;

        [Reloadable]
        public static bool IsBondAllowed() => SupportBuffMod.Settings.applyBond;

        [Reloadable]
        public static bool ShowSupportLines() => SupportBuffMod.Settings.showSupportLines;

        /// <summary>
        /// Overwrites defaultBaseValue on each stat def, which changes that stat's base for every
        /// pawn evaluated afterwards. Bootstrap calls this before it attaches the stat parts. Each
        /// of the ten kinds gets a scale line and a cap line, with names built from the same prefix
        /// plus the kind.
        /// </summary>
        public static void ApplyStatBaseValues()
        {
            SupportBuffSettings s = SupportBuffMod.Settings;
            SetBase("Zalvilor_SupportBuff_MeleeHitScale", s.meleeHitScale);
            SetBase("Zalvilor_SupportBuff_MeleeHitCap", s.meleeHitCap);
            SetBase("Zalvilor_SupportBuff_MeleeDodgeScale", s.meleeDodgeScale);
            SetBase("Zalvilor_SupportBuff_MeleeDodgeCap", s.meleeDodgeCap);
            SetBase("Zalvilor_SupportBuff_RangedHitScale", s.rangedHitScale);
            SetBase("Zalvilor_SupportBuff_RangedHitCap", s.rangedHitCap);
            SetBase("Zalvilor_SupportBuff_MeleeDamageScale", s.meleeDamageScale);
            SetBase("Zalvilor_SupportBuff_MeleeDamageCap", s.meleeDamageCap);
            SetBase("Zalvilor_SupportBuff_RangedDamageScale", s.rangedDamageScale);
            SetBase("Zalvilor_SupportBuff_RangedDamageCap", s.rangedDamageCap);
            SetBase("Zalvilor_SupportBuff_BondMeleeHitScale", s.bondMeleeHitScale);
            SetBase("Zalvilor_SupportBuff_BondMeleeHitCap", s.bondMeleeHitCap);
            SetBase("Zalvilor_SupportBuff_BondMeleeDodgeScale", s.bondMeleeDodgeScale);
            SetBase("Zalvilor_SupportBuff_BondMeleeDodgeCap", s.bondMeleeDodgeCap);
            SetBase("Zalvilor_SupportBuff_BondRangedHitScale", s.bondRangedHitScale);
            SetBase("Zalvilor_SupportBuff_BondRangedHitCap", s.bondRangedHitCap);
            SetBase("Zalvilor_SupportBuff_BondMeleeDamageScale", s.bondMeleeDamageScale);
            SetBase("Zalvilor_SupportBuff_BondMeleeDamageCap", s.bondMeleeDamageCap);
            SetBase("Zalvilor_SupportBuff_BondRangedDamageScale", s.bondRangedDamageScale);
            SetBase("Zalvilor_SupportBuff_BondRangedDamageCap", s.bondRangedDamageCap);
        }

        /// <summary>
        /// The false argument makes a missing def return null instead of throwing. A missing def
        /// then keeps the base value from its definition file, and the only sign is a logged
        /// warning.
        /// </summary>
        private static void SetBase(string defName, float value)
        {
            StatDef d = DefDatabase<StatDef>.GetNamed(defName, false);
            if (d == null)
            {
                MyLog.Warning($"StatDef '{defName}' not found, base value override skipped.");
                return;
            }
            d.defaultBaseValue = value;
        }
    }
}
