/*
 * The kinds of bonus a StatPart_SupportBuff adds: five from friendship and their five bond copies.
 * It sits in the mod's main namespace, where Bootstrap and StatDefOf_Zalvilor name it without the
 * Core namespace.
 */
namespace Zalvilor.SupportBuff
{
    public enum SupportStat
    {
        MeleeHit,
        MeleeDodge,
        RangedHit,
        MeleeDamage,
        RangedDamage,
        BondMeleeHit,
        BondMeleeDodge,
        BondRangedHit,
        BondMeleeDamage,
        BondRangedDamage
    }
}
