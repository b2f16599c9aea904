/*
 * One supporter of a pawn and the tier of their pair, kept in the hediff for the line renderer.
 */
using Verse;

namespace Zalvilor.SupportBuff.Core
{
    public readonly struct SupporterEntry
    {
        public readonly Pawn Pawn;
        public readonly FriendshipLevel Level;

        public SupporterEntry(Pawn pawn, FriendshipLevel level)
        {
            Pawn = pawn;
            Level = level;
        }
    }
}
