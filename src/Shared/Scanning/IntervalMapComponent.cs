/*
 * Runs Scan on the game ticks that divide evenly by the subclass's interval. The interval is read
 * again on every tick, so a settings change takes effect at once, and a zero or negative interval
 * turns scanning off.
 */
using Verse;

namespace Zalvilor.Shared.Scanning
{
    /// <summary>
    /// Shared base for per-map scanners that do a fixed amount of work every
    /// N game ticks. Subclasses implement GetIntervalTicks() and Scan().
    /// </summary>
    public abstract class IntervalMapComponent : MapComponent
    {
        protected IntervalMapComponent(Map map) : base(map)
        {
        }

        public sealed override void MapComponentTick()
        {
            int interval = GetIntervalTicks();
            if (interval <= 0) return;
            if (Find.TickManager.TicksGame % interval != 0) return;
            Scan();
        }

        protected abstract int GetIntervalTicks();
        protected abstract void Scan();
    }
}
