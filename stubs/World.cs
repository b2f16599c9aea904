/*
 * Stand-in of the game (game, map, ticks, factions, cells) for running the mod here, not the game.
 * One flat map of plain standable cells; the host (GameHost) sets up the current game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public static class Find
    {
        public static Map CurrentMap { get; internal set; }
        public static TickManager TickManager { get; internal set; }
        public static FactionManager FactionManager { get; internal set; }
        public static WindowStack WindowStack { get; internal set; } = new WindowStack();
    }

    public enum TimeSpeed
    {
        Paused,
        Normal,
        Fast,
        Superfast,
        Ultrafast
    }

    public sealed class TickManager
    {
        private int ticksGameInt;
        private TimeSpeed curTimeSpeed = TimeSpeed.Normal;

        public int TicksGame => ticksGameInt;

        /// <summary>
        /// Nothing in this stub changes this, so it stays Normal, unlike the game, where the
        /// player's speed controls change it.
        /// </summary>
        public TimeSpeed CurTimeSpeed => curTimeSpeed;

        /// <summary>Runs every map component's tick, then drops hediffs that ask to be removed.</summary>
        public void DoSingleTick()
        {
            ticksGameInt++;
            Map map = Find.CurrentMap;
            if (map == null) return;
            // Only the current map's components are ticked here, unlike the game, which also ticks
            // the world, every map, and the things and pawns on them.
            foreach (MapComponent component in map.components) component.MapComponentTick();
            foreach (Pawn pawn in map.mapPawns.AllPawnsSpawned.ToList()) pawn.health.RemoveFinishedHediffs();
        }
    }

    public sealed class Map
    {
        public readonly int uniqueID;
        public readonly IntVec3 Size;
        public readonly MapPawns mapPawns = new MapPawns();
        public readonly List<MapComponent> components = new List<MapComponent>();

        public Map(int uniqueID, IntVec3 size)
        {
            this.uniqueID = uniqueID;
            Size = size;
        }

        public IntVec3 Center => new IntVec3(Size.x / 2, 0, Size.z / 2);

        public T GetComponent<T>() where T : MapComponent => components.OfType<T>().FirstOrDefault();
    }

    public abstract class MapComponent
    {
        public Map map;

        protected MapComponent(Map map)
        {
            this.map = map;
        }

        public virtual void MapComponentTick()
        {
        }

        public virtual void MapComponentUpdate()
        {
        }
    }

    public sealed class MapPawns
    {
        private readonly List<Pawn> pawnsSpawned = new List<Pawn>();

        public List<Pawn> AllPawnsSpawned => pawnsSpawned;

        /// <summary>Spawned humanlikes of the player's faction, in spawn order.</summary>
        public List<Pawn> FreeColonists =>
            pawnsSpawned.Where(p => p.Faction != null && p.Faction.IsPlayer && p.RaceProps.Humanlike).ToList();
    }

    public struct IntVec3 : IEquatable<IntVec3>
    {
        public int x, y, z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public int LengthHorizontalSquared => x * x + z * z;

        public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;

        /// <summary>Every cell of the stand-in's map is plain open ground.</summary>
        public bool Standable(Map map) => InBounds(map);

        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static bool operator ==(IntVec3 a, IntVec3 b) => a.Equals(b);

        public static bool operator !=(IntVec3 a, IntVec3 b) => !a.Equals(b);

        public bool Equals(IntVec3 other) => x == other.x && y == other.y && z == other.z;

        public override bool Equals(object obj) => obj is IntVec3 other && Equals(other);

        public override int GetHashCode() => (x * 397 ^ y) * 397 ^ z;

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class GenAdj
    {
        public static readonly IntVec3[] AdjacentCells =
        {
            new IntVec3(0, 0, 1), new IntVec3(1, 0, 0), new IntVec3(0, 0, -1), new IntVec3(-1, 0, 0),
            new IntVec3(1, 0, 1), new IntVec3(1, 0, -1), new IntVec3(-1, 0, -1), new IntVec3(-1, 0, 1)
        };
    }

    /// <summary>The game's random source; the host reseeds it for each new game.</summary>
    public static class Rand
    {
        private static Random random = new Random(0);

        public static int Seed { set => random = new Random(value); }

        public static T Element<T>(List<T> list) => list[random.Next(list.Count)];
    }

    public static class CellFinder
    {
        public static IntVec3 RandomClosewalkCellNear(IntVec3 root, Map map, int radius)
        {
            TryFindRandomCellNear(root, map, radius, c => (c - root).LengthHorizontalSquared <= radius * radius, out IntVec3 result);
            return result;
        }

        /// <summary>A random standable cell in the square around root that passes the validator.</summary>
        public static bool TryFindRandomCellNear(IntVec3 root, Map map, int squareRadius, Predicate<IntVec3> validator, out IntVec3 result)
        {
            var cells = new List<IntVec3>();
            for (int dx = -squareRadius; dx <= squareRadius; dx++)
            {
                for (int dz = -squareRadius; dz <= squareRadius; dz++)
                {
                    IntVec3 c = root + new IntVec3(dx, 0, dz);
                    if (c.Standable(map) && (validator == null || validator(c))) cells.Add(c);
                }
            }
            result = cells.Count > 0 ? Rand.Element(cells) : root;
            return cells.Count > 0;
        }
    }
}

namespace RimWorld
{
    using Verse;

    public class Faction
    {
        public FactionDef def;
        public string Name;
        public bool Hidden;

        public bool IsPlayer => def.isPlayer;

        public static Faction OfPlayer => Find.FactionManager.AllFactions.First(f => f.IsPlayer);

        /// <summary>
        /// Hostility comes only from a permanentEnemy flag on either def, unlike the game, where it
        /// follows the relation kind the two factions hold with each other.
        /// </summary>
        public bool HostileTo(Faction other) =>
            other != null && other != this && (def.permanentEnemy || other.def.permanentEnemy);
    }

    public sealed class FactionManager
    {
        private readonly List<Faction> allFactions = new List<Faction>();

        public IEnumerable<Faction> AllFactions => allFactions;

        public void Add(Faction faction) => allFactions.Add(faction);
    }
}
