/*
 * How many supporters of each tier a pawn has. TotalLevel weighs each tier by its rank, C = 1 up to
 * S = 4. SupportSummaryBuilder counts levels one at a time; levels outside C to S are not counted.
 */
namespace Zalvilor.SupportBuff.Core
{
    public readonly struct SupportSummary
    {
        public static readonly SupportSummary Empty = new SupportSummary(0, 0, 0, 0);

        public readonly int CountC;
        public readonly int CountB;
        public readonly int CountA;
        public readonly int CountS;

        public SupportSummary(int c, int b, int a, int s)
        {
            CountC = c;
            CountB = b;
            CountA = a;
            CountS = s;
        }

        public int TotalLevel => CountC + 2 * CountB + 3 * CountA + 4 * CountS;

        public bool IsEmpty => CountC == 0 && CountB == 0 && CountA == 0 && CountS == 0;
    }

    public sealed class SupportSummaryBuilder
    {
        private int c, b, a, s;

        public void Add(FriendshipLevel level)
        {
            switch (level)
            {
                case FriendshipLevel.C: c++; break;
                case FriendshipLevel.B: b++; break;
                case FriendshipLevel.A: a++; break;
                case FriendshipLevel.S: s++; break;
            }
        }

        public SupportSummary Build() => new SupportSummary(c, b, a, s);
    }
}
