/*
 * The rules the jobs rest on: tiers, totals, the offset cap, the toggles, which relations and
 * which pawns count, and disabled stats. Scenes are built in a new game with the mod booted.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;
using Zalvilor.SupportBuff.Core;

namespace Zalvilor.SupportBuff.Tests
{
    public class RuleTests
    {
        public RuleTests() => TestGame.Start();

        /// <summary>
        /// Spawns a generated pawn of the named kind at (x, z) on the given map, or on the current
        /// map when none is given.
        /// </summary>
        private static Pawn Spawn(string kind, Faction faction, int x, int z, Map map = null) =>
            (Pawn)GenSpawn.Spawn(PawnGenerator.GeneratePawn(DefDatabase<PawnKindDef>.GetNamed(kind), faction), new IntVec3(x, 0, z), map ?? Find.CurrentMap);

        /// <summary>
        /// The debug thoughts set opinion to the chosen tier; the suffix is a tier letter such as B
        /// or S.
        /// </summary>
        private static ThoughtDef Opinion(string tier) => DefDatabase<ThoughtDef>.GetNamed("Zalvilor_SupportBuff_Debug_Opinion" + tier);

        /// <summary>
        /// Adds the memory in both directions, because support needs each pawn's opinion of the
        /// other.
        /// </summary>
        private static void Like(Pawn a, Pawn b, ThoughtDef level)
        {
            a.needs.mood.thoughts.memories.TryGainMemory(level, b);
            b.needs.mood.thoughts.memories.TryGainMemory(level, a);
        }

        /// <summary>
        /// The first faction that is not the player's, used as the source of outsiders.
        /// </summary>
        private static Faction Outlanders => Find.FactionManager.AllFactions.First(f => !f.IsPlayer);

        [Fact]
        public void OpinionToLevel_TakesTheHighestTierReached()
        {
            var t = new OpinionThresholds(10, 22, 45, 95);
            int[] opinions = { 9, 10, 21, 22, 44, 45, 94, 95, 100 };
            FriendshipLevel[] expected =
            {
                FriendshipLevel.None, FriendshipLevel.C, FriendshipLevel.C, FriendshipLevel.B, FriendshipLevel.B,
                FriendshipLevel.A, FriendshipLevel.A, FriendshipLevel.S, FriendshipLevel.S,
            };
            // Each threshold is inclusive: 9 is None, 10 is C, and 21 is still C while 22 is B;
            // the same pattern holds at 45 and 95, and anything above 95 stays S.
            Assert.Equal(expected, opinions.Select(o => OpinionToLevel.Compute(o, t)));
        }

        [Fact]
        public void SummaryTotal_WeighsEachTier()
        {
            var builder = new SupportSummaryBuilder();
            foreach (FriendshipLevel level in new[] { FriendshipLevel.C, FriendshipLevel.B, FriendshipLevel.A, FriendshipLevel.S, FriendshipLevel.S })
            {
                builder.Add(level);
            }
            SupportSummary s = builder.Build();
            // The weights are C 1, B 2, A 3 and S 4, so two S tiers add 8.
            Assert.Equal(1 + 2 + 3 + 8, s.TotalLevel);
            Assert.False(s.IsEmpty);
            Assert.True(new SupportSummaryBuilder().Build().IsEmpty);
        }

        [Fact]
        public void Offset_IsCapped()
        {
            // 4 × 0.01 = 0.04 stays below the 0.1 cap, whereas 4 × 0.5 = 2 is clamped to 0.1.
            Assert.Equal(0.04f, BuffCalculator.ComputeOffset(4, 0.01f, 0.1f), 5);
            Assert.Equal(0.1f, BuffCalculator.ComputeOffset(4, 0.5f, 0.1f), 5);
            TestGame.ThreeFriends();
            TestGame.Settings.meleeHitScale = 0.5f;
            // Changing the scale field alone does nothing until ApplyStatBaseValues copies it into
            // the stat defs; after that, melee is 0.6 + 0.1 = 0.7.
            Config.ApplyStatBaseValues();
            Assert.Equal(0.7f, TestGame.P("Colonist1").GetStatValue(StatDefOf.MeleeHitChance), 4);
        }

        [Fact]
        public void Toggles_TurnOffTheirKindAndBondKindsNeedBoth()
        {
            TestGame.ThreeFriends();
            TestGame.Run("Test: bond first colonist with new animal", "tick 60");
            Pawn p = TestGame.P("Colonist1");
            // The bond adds 0.01 on top of the general 0.04: 0.6 + 0.04 + 0.01.
            Assert.Equal(0.65f, p.GetStatValue(StatDefOf.MeleeHitChance), 4);

            TestGame.Settings.applyBond = false;
            Assert.Equal(0.64f, p.GetStatValue(StatDefOf.MeleeHitChance), 4);

            TestGame.Settings.applyBond = true;
            TestGame.Settings.applyMeleeHit = false;
            // With melee hit turned off, the bond melee part drops out too, even though applyBond
            // is still on, so the bond kind needs both toggles.
            Assert.Equal(0.6f, p.GetStatValue(StatDefOf.MeleeHitChance), 4);
            Assert.Equal(0.1f, p.GetStatValue(StatDefOf.MeleeDodgeChance), 4);
        }

        [Fact]
        public void IntimateSupport_ComesFromImportantRelationsAndFeedsDamage()
        {
            TestGame.ThreeFriends();
            Pawn a = TestGame.P("Colonist1"), b = TestGame.P("Colonist2"), c = TestGame.P("Colonist3");
            a.relations.AddDirectRelation(PawnRelationDefOf.Spouse, b);
            // Colonist3 is a humanlike colonist here, so the relation tested is Bond between two
            // people.
            a.relations.AddDirectRelation(PawnRelationDefOf.Bond, c);
            TestGame.Run("tick 60");
            Assert.Equal(2, TestGame.Buff("Colonist1").intimateSummary.TotalLevel);
            // The relation reaches Colonist2 as well, whose damage factor gains 0.04.
            Assert.Equal(1.04f, b.GetStatValue(StatDefOf.MeleeDamageFactor), 4);

            // Raising the importance threshold to 200 leaves no relation qualifying, so after the
            // next scan the intimate summary is empty and the damage factor is back to 1.
            TestGame.Settings.intimateImportanceThreshold = 200;
            TestGame.Run("tick 60");
            Assert.True(TestGame.Buff("Colonist1").intimateSummary.IsEmpty);
            Assert.Equal(1f, b.GetStatValue(StatDefOf.MeleeDamageFactor), 4);
        }

        [Fact]
        public void BondPartners_CountOnlyWhenSpawnedOnTheSameMapAndFactionWithinRadius()
        {
            Pawn colonist = Spawn("Colonist", Faction.OfPlayer, 50, 50);
            Pawn near = Spawn("Muffalo", Faction.OfPlayer, 58, 50);
            // The animal at (58, 50) is exactly 8 cells away, while the one at (58, 51) is about
            // 8.06 away and falls outside the radius.
            Pawn beyond = Spawn("Muffalo", Faction.OfPlayer, 58, 51);
            Pawn stranger = Spawn("Muffalo", Outlanders, 51, 50);
            Pawn gone = Spawn("Muffalo", Faction.OfPlayer, 49, 50);
            // This pawn goes onto a separate 100 × 100 map, so it stays spawned but not on the
            // colonist's map.
            Pawn away = Spawn("Muffalo", Faction.OfPlayer, 50, 51, new Map(1, new IntVec3(100, 1, 100)));
            foreach (Pawn animal in new[] { near, beyond, stranger, gone, away })
            {
                colonist.relations.AddDirectRelation(PawnRelationDefOf.Bond, animal);
            }
            // This animal is despawned after the bond is added, so it is still related but no
            // longer counted.
            gone.DeSpawn();
            TestGame.Run("tick 60");
            Assert.Equal(1, TestGame.Buff("Colonist1").bondLevels);
            Assert.Equal(new[] { near }, TestGame.Buff("Colonist1").bondPartners);
            // The bond works both ways: the near animal also gets a hediff with one bond level,
            // while the animal just past the radius gets no hediff.
            Assert.Equal(1, TestGame.Buff("Muffalo1").bondLevels);
            Assert.Null(TestGame.Buff("Muffalo2"));
        }

        [Fact]
        public void OtherFactionsAndSelf_GiveNoSupport()
        {
            Pawn colonist = Spawn("Colonist", Faction.OfPlayer, 50, 50);
            Pawn outsider = Spawn("Villager", Outlanders, 51, 50);
            Like(colonist, outsider, Opinion("S"));
            // An opinion of oneself at S must not make a pawn its own supporter.
            colonist.needs.mood.thoughts.memories.TryGainMemory(Opinion("S"), colonist);
            TestGame.Run("tick 60");
            Assert.Null(TestGame.Buff("Colonist1"));
            Assert.Null(TestGame.Buff("Villager1"));
        }

        [Fact]
        public void LowerOpinion_DecidesAndADisabledStatGetsNoOffset()
        {
            Pawn a = Spawn("Colonist", Faction.OfPlayer, 50, 50);
            Pawn b = Spawn("Colonist", Faction.OfPlayer, 51, 50);
            a.needs.mood.thoughts.memories.TryGainMemory(Opinion("S"), b);
            b.needs.mood.thoughts.memories.TryGainMemory(Opinion("B"), a);
            TestGame.Run("tick 60");
            SupportSummary s = TestGame.Buff("Colonist1").summary;
            // a thinks S of b but b thinks only B of a, so the pair counts once at B.
            Assert.Equal(new[] { 0, 1, 0, 0 }, new[] { s.CountC, s.CountB, s.CountA, s.CountS });

            a.incapableOfViolence = true;
            Assert.Equal(0.9f, a.GetStatValue(StatDefOf.ShootingAccuracyPawn), 4);
            // Shooting loses its offset and falls to the base 0.9 once violence is disabled, while
            // melee still gets 0.6 + 2 × 0.01 = 0.62.
            Assert.Equal(0.62f, a.GetStatValue(StatDefOf.MeleeHitChance), 4);
        }
    }
}
