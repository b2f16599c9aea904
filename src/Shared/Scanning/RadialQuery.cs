/*
 * Lazily yields the items of a list that pass an optional filter and lie within a radius of an
 * origin. It compares squared horizontal lengths, so no square root is taken.
 */
using System;
using System.Collections.Generic;
using Verse;

namespace Zalvilor.Shared.Scanning
{
    /// <summary>
    /// Radial filter over an already-collected list of things. Uses
    /// horizontal distance squared (Y ignored) to match RimWorld dist units.
    /// </summary>
    public static class RadialQuery
    {
        public static IEnumerable<T> Within<T>(
            IntVec3 origin,
            IReadOnlyList<T> all,
            float radius,
            Predicate<T> filter = null) where T : Thing
        {
            float radiusSquared = radius * radius;
            for (int i = 0; i < all.Count; i++)
            {
                T t = all[i];
                // The filter runs before the distance test, so a rejected thing never has its
                // position read.
                if (filter != null && !filter(t)) continue;
                IntVec3 diff = t.Position - origin;
                // The edge is inclusive: with radius 3, a thing at offset (3,0,0) has squared
                // length 9, which is not greater than 9, so it is kept.
                if (diff.LengthHorizontalSquared > radiusSquared) continue;
                yield return t;
            }
        }
    }
}
