/*
 * The friendship tier of a pair. None is an opinion below tier C, which gives no support and draws
 * no line. N is the neutral target of the debug actions, which only clears the pair's memories.
 * C, B, A and S are the support tiers, lowest first; the debug level menu lists them in this order.
 */
namespace Zalvilor.SupportBuff.Core
{
    public enum FriendshipLevel
    {
        None,
        N,
        C,
        B,
        A,
        S
    }
}
