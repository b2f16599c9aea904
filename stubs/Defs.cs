/*
 * Stand-in of the game (defs, the def database, DefOf binding, stats) for running the mod here,
 * not the game. Only the def kinds and fields that the mod and the start use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        public string description;

        public override string ToString() => defName;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defsList = new List<T>();
        private static readonly Dictionary<string, T> defsByName = new Dictionary<string, T>();

        public static IEnumerable<T> AllDefs => defsList;

        public static void Add(T def)
        {
            if (defsByName.TryGetValue(def.defName, out T old)) defsList.Remove(old);
            defsList.Add(def);
            defsByName[def.defName] = def;
        }

        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            if (defName != null && defsByName.TryGetValue(defName, out T def)) return def;
            if (errorOnFail) Log.Error($"Failed to find {typeof(T).Name} named {defName}.");
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StaticConstructorOnStartup : Attribute
    {
    }

    public class StatCategoryDef : Def
    {
    }

    public class StatDef : Def
    {
        public StatCategoryDef category;
        public float defaultBaseValue;
        public List<StatPart> parts;
        /// <summary>The stat does not apply to a pawn incapable of violence.</summary>
        public bool disabledForNonViolent;
        private StatWorker worker;

        public StatWorker Worker => worker ?? (worker = new StatWorker(this));
    }

    public class StatWorker
    {
        private readonly StatDef stat;

        public StatWorker(StatDef stat)
        {
            this.stat = stat;
        }

        public bool IsDisabledFor(Thing thing) =>
            stat.disabledForNonViolent && thing is Pawn p && p.incapableOfViolence;

        /// <summary>The base value passed through each stat part in order.</summary>
        public float GetValue(StatRequest req)
        {
            // The game's StatWorker also adds skill, trait, gear and other offsets and factors and
            // clamps the result to the stat's minimum and maximum; this stub starts from
            // defaultBaseValue and applies only the stat parts.
            float val = stat.defaultBaseValue;
            if (stat.parts == null) return val;
            for (int i = 0; i < stat.parts.Count; i++)
            {
                stat.parts[i].TransformValue(req, ref val);
            }
            return val;
        }
    }

    public abstract class StatPart
    {
        public StatDef parentStat;

        public abstract void TransformValue(StatRequest req, ref float val);

        public abstract string ExplanationPart(StatRequest req);
    }

    public struct StatRequest
    {
        private Thing thing;

        public Thing Thing => thing;

        public bool HasThing => thing != null;

        public static StatRequest For(Thing thing) => new StatRequest { thing = thing };
    }

    public static class StatExtension
    {
        public static float GetStatValue(this Thing thing, StatDef stat) => stat.Worker.GetValue(StatRequest.For(thing));
    }

    public class RaceProperties
    {
        public bool Humanlike;
        public bool Animal;
    }

    public class PawnKindDef : Def
    {
        public RaceProperties race = new RaceProperties();
    }

    public class PawnRelationDef : Def
    {
        public float importance;
        public bool reflexive;
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(Hediff);
        public bool isBad = true;
    }

    public class FactionDef : Def
    {
        public bool isPlayer;
        public bool humanlikeFaction;
        public bool permanentEnemy;
        public PawnKindDef basicMemberKind;
    }

    public class ThoughtStage
    {
        public string label;
        public string labelSocial;
        public string description;
        public float baseOpinionOffset;
    }

    public class ThoughtDef : Def
    {
        public Type thoughtClass;
        public float durationDays;
        public int stackLimit = 1;
        public List<ThoughtStage> stages = new List<ThoughtStage>();
    }
}

namespace RimWorld
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefOfAttribute : Attribute
    {
    }

    public static class DefOfHelper
    {
        internal static bool bound;

        /// <summary>Called from a DefOf class's static constructor; it must not run before binding.</summary>
        public static void EnsureInitializedInCtor(Type defOf)
        {
            if (!bound) Log.Warning($"Tried to use an uninitialized DefOf of type {defOf.Name}.");
        }
    }

    [DefOf]
    public static class StatDefOf
    {
        public static StatDef MeleeHitChance;
        public static StatDef MeleeDodgeChance;
        public static StatDef ShootingAccuracyPawn;
        public static StatDef MeleeDamageFactor;
    }

    [DefOf]
    public static class PawnKindDefOf
    {
        public static PawnKindDef Colonist;
        public static PawnKindDef Villager;
        public static PawnKindDef Muffalo;
    }

    [DefOf]
    public static class PawnRelationDefOf
    {
        public static PawnRelationDef Bond;
        public static PawnRelationDef Spouse;
    }

    [DefOf]
    public static class HediffDefOf
    {
        public static HediffDef Anesthetic;
    }
}
