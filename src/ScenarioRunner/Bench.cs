/*
 * Times an action run a fixed number of times and logs one result line through MyLog with the
 * total and the average milliseconds.
 */
using System;
using System.Diagnostics;
using Zalvilor.Shared;

namespace Zalvilor.ScenarioRunner.Core.Benchmark
{
    public static class Bench
    {
        public static void Run(string label, int iterations, Action action)
        {
            Stopwatch watch = Stopwatch.StartNew();
            for (int i = 0; i < iterations; i++)
            {
                action();
            }
            watch.Stop();
            double totalMs = watch.Elapsed.TotalMilliseconds;
            double avgMs = iterations > 0 ? totalMs / iterations : 0;
            MyLog.Message($"[TEST]({label}) return => result: OK, iterations: {iterations}, totalMs: {totalMs:F3}, avgMs: {avgMs:F4}");
        }
    }
}
