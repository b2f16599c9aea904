/*
 * The mod's settings: the four opinion thresholds, the scan radius and interval, one toggle per
 * buff kind plus bonds and lines, developer mode, the relation importance that makes a supporter
 * intimate, and a scale and a cap for each of the ten buff kinds. ExposeData saves and loads every
 * field, each with the default held by Defaults.
 */
using Verse;

namespace Zalvilor.SupportBuff
{
    public class SupportBuffSettings : ModSettings
    {
        /// <summary>
        /// Built once from the field initializers and never changed here, so each Look call below
        /// gets the initializer value as its default: a key missing from the settings file loads as
        /// that value, and Scribe_Values writes nothing for a value equal to its default.
        /// </summary>
        private static readonly SupportBuffSettings Defaults = new SupportBuffSettings();

        /// <summary>
        /// OpinionToLevel tests S, then A, B and C, and takes the first threshold the opinion
        /// reaches, so with these defaults an opinion of 30 is B (at least 22, below 45) and an
        /// opinion of 9 is None; the settings window limits each threshold to a whole number from 0
        /// to 100.
        /// </summary>
        public int thresholdC = 10;
        public int thresholdB = 22;
        public int thresholdA = 45;
        public int thresholdS = 95;
        /// <summary>
        /// The settings window offers 1 to 30 for the radius and whole numbers from 1 to 600 for
        /// the interval.
        /// </summary>
        public float searchRadius = 8f;
        public int scanIntervalTicks = 60;

        public bool applyMeleeHit = true;
        public bool applyMeleeDodge = true;
        public bool applyRangedHit = true;
        public bool applyMeleeDamage = true;
        public bool applyRangedDamage = true;
        public bool applyBond = true;
        public bool showSupportLines = true;
        public bool developerMode;
        /// <summary>
        /// The settings window rounds this to a whole number from 0 to 200; among the relations
        /// made at boot, Spouse has importance 150 and Bond 50.
        /// </summary>
        public int intimateImportanceThreshold = 100;

        /// <summary>
        /// When a scale and cap pair is passed to BuffCalculator.ComputeOffset, the offset is
        /// TotalLevel times the scale, held to the cap. One S and two B supporters give TotalLevel
        /// 4 + 2 * 2 = 8, so melee hit is 8 * 0.01 = 0.08 and melee damage is 8 * 0.02 = 0.16, both
        /// under their caps, while TotalLevel 12 gives a melee hit of 0.12, held to 0.1. The window
        /// allows 0 to 0.1 for each scale and 0 to 1 for each cap.
        /// </summary>
        public float meleeHitScale = 0.01f;
        public float meleeHitCap = 0.1f;
        public float meleeDodgeScale = 0.01f;
        public float meleeDodgeCap = 0.1f;
        public float rangedHitScale = 0.01f;
        public float rangedHitCap = 0.1f;
        public float meleeDamageScale = 0.02f;
        public float meleeDamageCap = 0.2f;
        public float rangedDamageScale = 0.02f;
        public float rangedDamageCap = 0.2f;
        /// <summary>
        /// The bond copies start with the same scales and caps as the five friendship kinds above,
        /// and each can be changed on its own.
        /// </summary>
        public float bondMeleeHitScale = 0.01f;
        public float bondMeleeHitCap = 0.1f;
        public float bondMeleeDodgeScale = 0.01f;
        public float bondMeleeDodgeCap = 0.1f;
        public float bondRangedHitScale = 0.01f;
        public float bondRangedHitCap = 0.1f;
        public float bondMeleeDamageScale = 0.02f;
        public float bondMeleeDamageCap = 0.2f;
        public float bondRangedDamageScale = 0.02f;
        public float bondRangedDamageCap = 0.2f;

        /// <summary>
        /// The same method runs for both saving and loading. Each string key is the element name in
        /// the settings file, so renaming a key makes the value stored under the old name load as
        /// the default instead.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            SupportBuffSettings d = Defaults;
            Scribe_Values.Look(ref thresholdC, "thresholdC", d.thresholdC);
            Scribe_Values.Look(ref thresholdB, "thresholdB", d.thresholdB);
            Scribe_Values.Look(ref thresholdA, "thresholdA", d.thresholdA);
            Scribe_Values.Look(ref thresholdS, "thresholdS", d.thresholdS);
            Scribe_Values.Look(ref searchRadius, "searchRadius", d.searchRadius);
            Scribe_Values.Look(ref scanIntervalTicks, "scanIntervalTicks", d.scanIntervalTicks);
            Scribe_Values.Look(ref applyMeleeHit, "applyMeleeHit", d.applyMeleeHit);
            Scribe_Values.Look(ref applyMeleeDodge, "applyMeleeDodge", d.applyMeleeDodge);
            Scribe_Values.Look(ref applyRangedHit, "applyRangedHit", d.applyRangedHit);
            Scribe_Values.Look(ref applyMeleeDamage, "applyMeleeDamage", d.applyMeleeDamage);
            Scribe_Values.Look(ref applyRangedDamage, "applyRangedDamage", d.applyRangedDamage);
            Scribe_Values.Look(ref applyBond, "applyBond", d.applyBond);
            Scribe_Values.Look(ref showSupportLines, "showSupportLines", d.showSupportLines);
            Scribe_Values.Look(ref developerMode, "developerMode", d.developerMode);
            Scribe_Values.Look(ref intimateImportanceThreshold, "intimateImportanceThreshold", d.intimateImportanceThreshold);
            Scribe_Values.Look(ref meleeHitScale, "meleeHitScale", d.meleeHitScale);
            Scribe_Values.Look(ref meleeHitCap, "meleeHitCap", d.meleeHitCap);
            Scribe_Values.Look(ref meleeDodgeScale, "meleeDodgeScale", d.meleeDodgeScale);
            Scribe_Values.Look(ref meleeDodgeCap, "meleeDodgeCap", d.meleeDodgeCap);
            Scribe_Values.Look(ref rangedHitScale, "rangedHitScale", d.rangedHitScale);
            Scribe_Values.Look(ref rangedHitCap, "rangedHitCap", d.rangedHitCap);
            Scribe_Values.Look(ref meleeDamageScale, "meleeDamageScale", d.meleeDamageScale);
            Scribe_Values.Look(ref meleeDamageCap, "meleeDamageCap", d.meleeDamageCap);
            Scribe_Values.Look(ref rangedDamageScale, "rangedDamageScale", d.rangedDamageScale);
            Scribe_Values.Look(ref rangedDamageCap, "rangedDamageCap", d.rangedDamageCap);
            Scribe_Values.Look(ref bondMeleeHitScale, "bondMeleeHitScale", d.bondMeleeHitScale);
            Scribe_Values.Look(ref bondMeleeHitCap, "bondMeleeHitCap", d.bondMeleeHitCap);
            Scribe_Values.Look(ref bondMeleeDodgeScale, "bondMeleeDodgeScale", d.bondMeleeDodgeScale);
            Scribe_Values.Look(ref bondMeleeDodgeCap, "bondMeleeDodgeCap", d.bondMeleeDodgeCap);
            Scribe_Values.Look(ref bondRangedHitScale, "bondRangedHitScale", d.bondRangedHitScale);
            Scribe_Values.Look(ref bondRangedHitCap, "bondRangedHitCap", d.bondRangedHitCap);
            Scribe_Values.Look(ref bondMeleeDamageScale, "bondMeleeDamageScale", d.bondMeleeDamageScale);
            Scribe_Values.Look(ref bondMeleeDamageCap, "bondMeleeDamageCap", d.bondMeleeDamageCap);
            Scribe_Values.Look(ref bondRangedDamageScale, "bondRangedDamageScale", d.bondRangedDamageScale);
            Scribe_Values.Look(ref bondRangedDamageCap, "bondRangedDamageCap", d.bondRangedDamageCap);
        }
    }
}
