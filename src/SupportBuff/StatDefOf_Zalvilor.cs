/*
 * Holds static references to twenty StatDefs, which RimWorld's DefOf mechanism fills from loaded
 * defs whose names match the fields. Each of the five ordinary support kinds and each of their
 * five bond copies has a Scale and a Cap stat. StatPart_SupportBuff reads the pair for its kind as
 * per-pawn inputs to the offset.
 */
using RimWorld;
using Verse;

namespace Zalvilor.SupportBuff
{
    /// <summary>
    /// StatDef を参照するための DefOf。
    /// 命名は <see cref="SupportStat"/> と 1:1 対応
    /// （近接命中/近接回避/遠距離命中/近接ダメージ/遠距離ダメージ と、その絆版。
    /// それぞれ Scale と Cap の計 20 個）。
    /// </summary>
    [DefOf]
    public static class StatDefOf_Zalvilor
    {
        // 通常サポートノブ（10 個）
        public static StatDef Zalvilor_SupportBuff_MeleeHitScale;
        public static StatDef Zalvilor_SupportBuff_MeleeHitCap;
        public static StatDef Zalvilor_SupportBuff_MeleeDodgeScale;
        public static StatDef Zalvilor_SupportBuff_MeleeDodgeCap;
        public static StatDef Zalvilor_SupportBuff_RangedHitScale;
        public static StatDef Zalvilor_SupportBuff_RangedHitCap;
        public static StatDef Zalvilor_SupportBuff_MeleeDamageScale;
        public static StatDef Zalvilor_SupportBuff_MeleeDamageCap;
        public static StatDef Zalvilor_SupportBuff_RangedDamageScale;
        public static StatDef Zalvilor_SupportBuff_RangedDamageCap;

        // 絆ボーナスノブ（10 個・通常ノブのコピー）
        public static StatDef Zalvilor_SupportBuff_BondMeleeHitScale;
        public static StatDef Zalvilor_SupportBuff_BondMeleeHitCap;
        public static StatDef Zalvilor_SupportBuff_BondMeleeDodgeScale;
        public static StatDef Zalvilor_SupportBuff_BondMeleeDodgeCap;
        public static StatDef Zalvilor_SupportBuff_BondRangedHitScale;
        public static StatDef Zalvilor_SupportBuff_BondRangedHitCap;
        public static StatDef Zalvilor_SupportBuff_BondMeleeDamageScale;
        public static StatDef Zalvilor_SupportBuff_BondMeleeDamageCap;
        public static StatDef Zalvilor_SupportBuff_BondRangedDamageScale;
        public static StatDef Zalvilor_SupportBuff_BondRangedDamageCap;

        /// <summary>
        /// The fields stay null until defs are bound, and StatPart_SupportBuff treats a missing
        /// Scale or Cap as giving no offset.
        /// </summary>
        static StatDefOf_Zalvilor()
        {
            DefOfHelper.EnsureInitializedInCtor(typeof(StatDefOf_Zalvilor));
        }
    }
}
