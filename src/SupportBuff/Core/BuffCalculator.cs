/*
 * Turns a support level into a stat offset: the level times the scale, but never above the cap.
 */
using System;

namespace Zalvilor.SupportBuff.Core
{
    public static class BuffCalculator
    {
        public static float ComputeOffset(int totalLevel, float scale, float cap)
        {
            return Math.Min(totalLevel * scale, cap);
        }
    }
}
