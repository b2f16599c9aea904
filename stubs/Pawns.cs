/*
 * Stand-in of the game (things, pawns, relations, social memories, health and hediffs) for running
 * the mod here, not the game. Opinions are the sum of social memories only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public enum WipeMode
    {
        Vanish
    }

    public enum DestroyMode
    {
        Vanish
    }

    public abstract class Thing
    {
        private Map mapIndex;
        public string label;
        public bool Destroyed { get; protected set; }

        public IntVec3 Position { get; set; }

        public Faction Faction { get; internal set; }

        public bool Spawned => mapIndex != null;

        /// <summary>
        /// The same as Spawned here, so a thing held inside another counts as unspawned, unlike the
        /// game, where this is also true when a holder up the chain is spawned.
        /// </summary>
        public bool SpawnedOrAnyParentSpawned => Spawned;

        public Map Map => mapIndex;

        /// <summary>
        /// Null whenever the thing is not spawned itself, unlike the game, where a held thing gives
        /// the map of the spawned holder that carries it.
        /// </summary>
        public Map MapHeld => mapIndex;

        /// <summary>The centre of the thing's cell.</summary>
        public Vector3 DrawPos => new Vector3(Position.x + 0.5f, 0f, Position.z + 0.5f);

        public string LabelShort => label;

        internal void SpawnSetup(Map map, IntVec3 cell)
        {
            Position = cell;
            mapIndex = map;
            // The cast means only a Pawn can be spawned in this stub, unlike the game, where any
            // Thing can be spawned and is kept in the map's lists by its kind.
            map.mapPawns.AllPawnsSpawned.Add((Pawn)this);
        }

        public void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            mapIndex?.mapPawns.AllPawnsSpawned.Remove((Pawn)this);
            mapIndex = null;
        }

        public override string ToString() => label;
    }

    public class Pawn : Thing
    {
        public PawnKindDef kindDef;
        public Pawn_RelationsTracker relations;
        public Pawn_NeedsTracker needs;
        public Pawn_HealthTracker health;
        public bool incapableOfViolence;

        public RaceProperties RaceProps => kindDef.race;

        public bool Dead { get; internal set; }

        /// <summary>The stand-in has no jobs or tweened positions to reset after a jump.</summary>
        public void Notify_Teleported(bool endCurJob = true, bool resetTweenedPos = true)
        {
        }
    }

    public class DirectPawnRelation
    {
        public PawnRelationDef def;
        public Pawn otherPawn;

        public DirectPawnRelation(PawnRelationDef def, Pawn otherPawn)
        {
            this.def = def;
            this.otherPawn = otherPawn;
        }
    }

    public class Pawn_RelationsTracker
    {
        private readonly Pawn pawn;
        private readonly List<DirectPawnRelation> directRelations = new List<DirectPawnRelation>();

        public Pawn_RelationsTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public List<DirectPawnRelation> DirectRelations => directRelations;

        /// <summary>A reflexive relation is added to the other pawn as well.</summary>
        public void AddDirectRelation(PawnRelationDef def, Pawn otherPawn)
        {
            directRelations.Add(new DirectPawnRelation(def, otherPawn));
            if (def.reflexive) otherPawn.relations.directRelations.Add(new DirectPawnRelation(def, pawn));
        }

        public void RemoveDirectRelation(DirectPawnRelation relation)
        {
            directRelations.Remove(relation);
            if (relation.def.reflexive)
            {
                relation.otherPawn.relations.directRelations.RemoveAll(r => r.def == relation.def && r.otherPawn == pawn);
            }
        }

        /// <summary>The sum of this pawn's social memories about the other, clamped to -100..100.</summary>
        public int OpinionOf(Pawn other)
        {
            MemoryThoughtHandler memories = pawn.needs?.mood?.thoughts.memories;
            if (memories == null) return 0;
            float sum = memories.Memories.OfType<Thought_MemorySocial>()
                .Where(m => m.otherPawn == other).Sum(m => m.opinionOffset);
            return (int)Math.Round(Math.Max(-100f, Math.Min(100f, sum)));
        }
    }

    public class Pawn_NeedsTracker
    {
        public Need_Mood mood;
    }

    public class Need_Mood
    {
        public ThoughtHandler thoughts;
    }

    public class ThoughtHandler
    {
        public MemoryThoughtHandler memories;
    }

    public class Pawn_HealthTracker
    {
        private readonly Pawn pawn;
        public readonly HediffSet hediffSet = new HediffSet();

        public Pawn_HealthTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public void AddHediff(Hediff hediff)
        {
            hediff.pawn = pawn;
            hediffSet.hediffs.Add(hediff);
        }

        /// <summary>The stand-in keeps no health caches to refresh.</summary>
        public void Notify_HediffChanged(Hediff hediff)
        {
        }

        internal void RemoveFinishedHediffs() => hediffSet.hediffs.RemoveAll(h => h.ShouldRemove);
    }

    public class HediffSet
    {
        public readonly List<Hediff> hediffs = new List<Hediff>();

        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
    }

    public class Hediff : IExposable
    {
        public HediffDef def;
        public Pawn pawn;
        protected float severityInt;

        public virtual float Severity
        {
            get => severityInt;
            set => severityInt = value;
        }

        public virtual string Label => def.label;

        public virtual bool ShouldRemove => Severity <= 0f;

        public virtual string LabelInBrackets => null;

        public virtual string TipStringExtra => null;

        public virtual void ExposeData()
        {
            Scribe_Values.Look(ref severityInt, "severity");
        }
    }

    public class HediffWithComps : Hediff
    {
    }

    public static class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn)
        {
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            return hediff;
        }
    }

    public struct PawnGenerationRequest
    {
        public PawnKindDef KindDef;
        public Faction Faction;

        public PawnGenerationRequest(PawnKindDef kind, Faction faction)
        {
            KindDef = kind;
            Faction = faction;
        }
    }

    public static class PawnGenerator
    {
        private static readonly Dictionary<string, int> countsByKind = new Dictionary<string, int>();

        internal static void Reset() => countsByKind.Clear();

        public static Pawn GeneratePawn(PawnKindDef kind, Faction faction) =>
            GeneratePawn(new PawnGenerationRequest(kind, faction));

        /// <summary>Labels are the kind's defName and a number counted per game, e.g. Colonist1.</summary>
        public static Pawn GeneratePawn(PawnGenerationRequest request)
        {
            countsByKind.TryGetValue(request.KindDef.defName, out int n);
            countsByKind[request.KindDef.defName] = ++n;
            var pawn = new Pawn { kindDef = request.KindDef, Faction = request.Faction, label = request.KindDef.defName + n };
            pawn.relations = new Pawn_RelationsTracker(pawn);
            pawn.health = new Pawn_HealthTracker(pawn);
            pawn.needs = new Pawn_NeedsTracker();
            if (pawn.RaceProps.Humanlike)
            {
                pawn.needs.mood = new Need_Mood { thoughts = new ThoughtHandler { memories = new MemoryThoughtHandler(pawn) } };
            }
            return pawn;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish)
        {
            newThing.SpawnSetup(map, loc);
            return newThing;
        }
    }
}

namespace RimWorld
{
    using Verse;

    public class Thought_Memory
    {
        public ThoughtDef def;
        public Pawn pawn;
        public Pawn otherPawn;
    }

    public class Thought_MemorySocial : Thought_Memory
    {
        /// <summary>Taken from the def's first stage when the memory is gained.</summary>
        public float opinionOffset;
    }

    public class MemoryThoughtHandler
    {
        private readonly Pawn pawn;
        private readonly List<Thought_Memory> memories = new List<Thought_Memory>();

        public MemoryThoughtHandler(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public List<Thought_Memory> Memories => memories;

        /// <summary>Adds a memory of the def's class unless the def's stack limit is reached.</summary>
        public void TryGainMemory(ThoughtDef def, Pawn otherPawn = null)
        {
            if (def.stackLimit > 0 && memories.Count(m => m.def == def && m.otherPawn == otherPawn) >= def.stackLimit) return;
            var memory = (Thought_Memory)Activator.CreateInstance(def.thoughtClass ?? typeof(Thought_Memory));
            memory.def = def;
            memory.pawn = pawn;
            memory.otherPawn = otherPawn;
            if (memory is Thought_MemorySocial social) social.opinionOffset = def.stages[0].baseOpinionOffset;
            memories.Add(memory);
        }

        public void RemoveMemoriesWhereOtherPawnIs(Pawn otherPawn) => memories.RemoveAll(m => m.otherPawn == otherPawn);
    }
}
