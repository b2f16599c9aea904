/*
 * The four opinion thresholds that start the friendship tiers C, B, A and S. Config.Thresholds
 * builds a new value from the settings on every call.
 */
namespace Zalvilor.SupportBuff.Core
{
    public readonly struct OpinionThresholds
    {
        public readonly int C;
        public readonly int B;
        public readonly int A;
        public readonly int S;

        public OpinionThresholds(int c, int b, int a, int s)
        {
            C = c;
            B = b;
            A = a;
            S = s;
        }
    }
}
