/*
 * One test per job of the mod, run through its own code booted as the start boots it.
 */
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;
using Zalvilor.SupportBuff.Core;

namespace Zalvilor.SupportBuff.Tests
{
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so every test gets a fresh game
        /// from TestGame.Start with the settings restored to the booted values.
        /// </summary>
        public JobTests() => TestGame.Start();

        [Fact]
        public void ModLoad_BindsDefsAndAttachesStatParts()
        {
            // The first two asserts check that the defs were bound to their static holders at
            // load: the hediff def uses the mod's hediff class, and the melee hit scale stat
            // starts at 0.01.
            Assert.Equal(typeof(Hediff_SupportBuff), HediffDefOf_Zalvilor.Zalvilor_SupportBuff_Hediff.hediffClass);
            Assert.Equal(0.01f, StatDefOf_Zalvilor.Zalvilor_SupportBuff_MeleeHitScale.defaultBaseValue);
            // Two StatPart_SupportBuff parts sit on melee hit chance, in this order: the plain
            // melee hit kind, then the bond kind.
            var kinds = StatDefOf.MeleeHitChance.parts.OfType<StatPart_SupportBuff>().Select(p => p.statKind).ToList();
            Assert.Equal(new[] { SupportStat.MeleeHit, SupportStat.BondMeleeHit }, kinds);
            Assert.Equal("debug: good friend (tier B)", DefDatabase<ThoughtDef>.GetNamed("Zalvilor_SupportBuff_Debug_OpinionB").label);
        }

        [Fact]
        public void SettingsWindow_AppliesSyncsAndSaves()
        {
            // The dictionary maps field labels in the settings window to typed values; the
            // returned path is the settings file written on close, which is read back below and
            // deleted at the end.
            string path = GameHost.OpenSettings(GameHost.Mods.OfType<SupportBuffMod>().Single(), new System.Collections.Generic.Dictionary<string, string>
            {
                ["Opinion threshold, tier B"] = "30",
                ["Melee hit per level"] = "0.05",
            });
            Assert.Equal(30, TestGame.Settings.thresholdB);
            // The window's values must reach the live state as well as the settings object: the
            // scale stat's default base value, and the debug tier B thought's opinion offset,
            // which follows thresholdB.
            Assert.Equal(0.05f, StatDefOf_Zalvilor.Zalvilor_SupportBuff_MeleeHitScale.defaultBaseValue);
            Assert.Equal(30f, DefDatabase<ThoughtDef>.GetNamed("Zalvilor_SupportBuff_Debug_OpinionB").stages[0].baseOpinionOffset);
            var next = new SupportBuffSettings();
            Scribe.LoadFromFile(next, path);
            Assert.Equal(30, next.thresholdB);
            Assert.Equal(0.05f, next.meleeHitScale);
            // A field the window left alone keeps its default on reload; thresholdC defaults to
            // 10.
            Assert.Equal(10, next.thresholdC);
            File.Delete(path);
        }

        [Fact]
        public void Scan_GivesUpdatesAndRemovesTheHediff()
        {
            TestGame.ThreeFriends();
            Hediff_SupportBuff h = TestGame.Buff("Colonist1");
            // Colonist1 has two tier-B friends, so CountB is 2; each B weighs 2, so the severity
            // is 2 × 2 = 4.
            Assert.Equal(new[] { 0, 2, 0, 0 }, new[] { h.summary.CountC, h.summary.CountB, h.summary.CountA, h.summary.CountS });
            Assert.Equal(4f, h.Severity);

            TestGame.Run("Test: set first two opinion to S", "tick 60");
            // With Colonist2 now at S (weight 4) and Colonist3 still at B (weight 2), the total is
            // 4 + 2 = 6.
            Assert.Equal(6, TestGame.Buff("Colonist1").summary.TotalLevel);

            // Once the colonists are scattered out of range, a later scan removes the hediff
            // rather than leaving it at zero.
            TestGame.Run("Test: scatter colonists", "tick 60");
            Assert.Null(TestGame.Buff("Colonist1"));
            Assert.Null(TestGame.Buff("Colonist2"));
        }

        [Fact]
        public void StatOffsets_AddTheBonusAndExplainIt()
        {
            TestGame.ThreeFriends();
            Pawn p = TestGame.P("Colonist1");
            // Base melee hit is 0.6 (see the toggle test), plus a total of 4 × scale 0.01 = 0.04,
            // which gives 0.64; shooting is 0.9 + 0.04 = 0.94, and damage stays 1 because there
            // are no intimate supporters.
            Assert.Equal(0.64f, p.GetStatValue(StatDefOf.MeleeHitChance), 4);
            Assert.Equal(0.94f, p.GetStatValue(StatDefOf.ShootingAccuracyPawn), 4);
            Assert.Equal(1f, p.GetStatValue(StatDefOf.MeleeDamageFactor), 4);
            string[] explanations = StatDefOf.MeleeHitChance.parts.Select(part => part.ExplanationPart(StatRequest.For(p))).ToArray();
            // The bond part has nothing to add without bonds, so its explanation is null rather
            // than an empty line.
            Assert.Equal(new[] { "Support from friends nearby: +4%", null }, explanations);
        }

        [Fact]
        public void Hediff_ShowsTooltipAndSurvivesSaveAndLoad()
        {
            TestGame.ThreeFriends();
            TestGame.Run("Test: make first two spouses", "Test: bond first colonist with new animal", "tick 60");
            Hediff_SupportBuff before = TestGame.Buff("Colonist1");
            Assert.Equal("supported", before.Label);
            Assert.Equal("4", before.LabelInBrackets);
            // The spouse at tier B appears under intimate supporters as well as among the general
            // supporters.
            Assert.Equal("Supporters: C 0, B 2, A 0, S 0\nIntimate supporters: C 0, B 1, A 0, S 0\nBonded partners nearby: 1", before.TipStringExtra);

            GameHost.SaveAndReloadHediffs(Path.Combine(TestGame.ConfigFolder, "save.xml"));
            Hediff_SupportBuff after = TestGame.Buff("Colonist1");
            Assert.NotSame(before, after);
            Assert.Equal(before.TipStringExtra, after.TipStringExtra);
            // The 7 matches 4 + 2 + 1 from the tooltip's general, intimate and bond counts; the
            // pawn list of general supporters comes back empty after the reload while the
            // summaries remain.
            Assert.Equal(7f, after.Severity);
            Assert.Empty(after.generalSupporters);
        }

        [Fact]
        public void SupportLines_AreDrawnInTheTierColourAndCanBeTurnedOff()
        {
            TestGame.ThreeFriends();
            var lines = GameHost.Frame();
            // Three tier-B pairs yield six lines, all drawn in the tier B colour, whose green
            // channel is 0.55.
            Assert.Equal(6, lines.Count);
            Assert.All(lines, l => Assert.Equal(0.55f, l.Mat.color.g));
            // Positions are compared as strings, so the line ends must match the pawns' draw
            // positions as printed.
            Assert.Contains(lines, l => l.A.ToString() == TestGame.P("Colonist1").DrawPos.ToString() && l.B.ToString() == TestGame.P("Colonist2").DrawPos.ToString());

            TestGame.Run("Setup: disable support lines");
            Assert.Empty(GameHost.Frame());
        }

        [Fact]
        public void DebugActions_DumpAndSetOpinionThroughMenus()
        {
            TestGame.ThreeFriends();
            string log = TestGame.Run("Dump support summaries", "Dump intra-faction opinion pairs",
                "Set opinion between two pawns@Colonist1", "pick Colonist3", "pick A");
            // Each colonist has two tier-B friends, which gives a total of 4.
            Assert.Contains("pawn: Colonist2, faction: New Arrivals, kind: humanlike, total: 4, c: 0, b: 2", log);
            Assert.Contains("eligible: 3, withHediff: 3", log);
            // Six pairs are the 3 × 2 ordered pairs among three colonists, and 10 is the default
            // tier C threshold.
            Assert.Contains("pairs: 6, threshold: 10", log);
            // The menu sequence picks the first pawn in the action label and then the second pawn
            // and the tier through pick commands; tier A sets both directions to 90.
            Assert.Contains("[TEST](set-opinion) return => result: OK, a: Colonist1, b: Colonist3, level: A, opinionA: 90, opinionB: 90", log);
        }

        [Fact]
        public void DebugTestActions_BuildAndInspectScenes()
        {
            string log = TestGame.Run("Setup: spawn 2 colonists", "Test: gather first two colonists",
                "Test: set first two opinion asymmetric a->b=S b->a=C", "tick 60", "Test: compare first two support totals",
                "Test: spawn outsider near first colonist", "Test: set first opinion to outsider to B",
                "Test: spawn two outsiders with S opinion", "Test: bond first colonist with new animal", "tick 60",
                "Test: dump combat stats", "Test: clear pre-existing bonds", "Test: set first two opinion to N");
            // With the opinions set asymmetrically, a→b is 100 (S) and b→a is 20 (C).
            Assert.Contains("opinionA: 100, opinionB: 20", log);
            // The lower opinion decides the tier, so both sides count a single C, which weighs 1,
            // and their totals are equal.
            Assert.Contains("aTotal: 1, bTotal: 1, equal: True", log);
            Assert.Contains("[TEST](spawn-two-outsiders) return => result: OK, p0: Villager2", log);
            // Villager2 has one S supporter among the two outsiders, weight 4.
            Assert.Equal(4, TestGame.Buff("Villager2").summary.TotalLevel);
            // Melee is 0.6 + 0.01 from the C friend + 0.01 from the bonded animal; the outsider at
            // B is from another faction and adds nothing.
            Assert.Contains("pawn: Colonist1, melee: 0.6200, dodge: 0.0700, ranged: 0.9200, damage: 1.0200, rangedDamage: n/a", log);
            Assert.Contains("removed: 1, despawned: 1", log);
            Assert.Contains("set-first-two-to-n) return => result: OK, a: Colonist1, b: Colonist2, level: N, opinionA: 0, opinionB: 0", log);
        }

        [Fact]
        public void DebugBenchActions_SetUpAndBenchmark()
        {
            string log = TestGame.Run("Setup: spawn 10 humanlikes", "Setup: opinion all to B", "Setup: set speed Ultrafast",
                "Test: bench scan x100", "Test: bench renderer x500");
            // Ten colonists give 10 × 9 / 2 = 45 unordered pairs.
            Assert.Contains("colonists: 10, pairs: 45, failed: 0", log);
            Assert.Equal(TimeSpeed.Ultrafast, Find.TickManager.CurTimeSpeed);
            Assert.Matches(@"\[TEST\]\(unit-scan-large\) return => result: OK, iterations: 100, totalMs: [0-9.]+, avgMs: [0-9.]+", log);
            Assert.Contains("[TEST](unit-renderer-large) return => result: OK, iterations: 500", log);
            Assert.True(TestGame.Buff("Colonist1").summary.CountB > 0);
        }
    }
}
