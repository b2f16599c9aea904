/*
 * Holds a static reference to the support buff HediffDef, which RimWorld's DefOf mechanism fills
 * by matching the field name to a loaded def.
 */
using RimWorld;
using Verse;

namespace Zalvilor.SupportBuff
{
    /// <summary>
    /// HediffDef を参照するための DefOf。
    /// </summary>
    [DefOf]
    public static class HediffDefOf_Zalvilor
    {
        public static HediffDef Zalvilor_SupportBuff_Hediff;

        static HediffDefOf_Zalvilor()
        {
            DefOfHelper.EnsureInitializedInCtor(typeof(HediffDefOf_Zalvilor));
        }
    }
}
