/*
 * Rates an opinion into a friendship tier: the highest tier whose threshold the opinion reaches,
 * else None.
 */
namespace Zalvilor.SupportBuff.Core
{
    public static class OpinionToLevel
    {
        public static FriendshipLevel Compute(int opinion, OpinionThresholds thresholds)
        {
            if (opinion >= thresholds.S) return FriendshipLevel.S;
            if (opinion >= thresholds.A) return FriendshipLevel.A;
            if (opinion >= thresholds.B) return FriendshipLevel.B;
            if (opinion >= thresholds.C) return FriendshipLevel.C;
            return FriendshipLevel.None;
        }
    }
}
