/*
 * The start: does the game's part for the mod through the stand-in in stubs/ and no more. It boots
 * the mod folder (the repo root) with its settings in Config/, starts a new game, then runs each
 * command-line argument in order:
 *   settings [LABEL=VALUE ...]   open the mod's settings window with those inputs, then close it
 *   "<debug action label>"       run a debug action; "<label>@<pawn>" for a pawn-targeted one
 *   pick <option label>          choose in the debug menu the last action opened
 *   tick N | frame | health <pawn> | stats <pawn> | reload
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;

string root = GameHost.FindModFolder(AppContext.BaseDirectory);
GameHost.Boot(root, Path.Combine(root, "Config"));
GameHost.NewGame();

string[] commandWords = { "settings", "pick", "tick", "frame", "health", "stats", "reload" };
var actionLabels = new HashSet<string>(GameHost.DebugActions().Select(a => a.name));
bool IsCommand(string arg) => commandWords.Contains(arg) || actionLabels.Contains(arg.Split('@')[0]);

for (int i = 0; i < args.Length; i++)
{
    string arg = args[i];
    Console.WriteLine("> " + arg);
    switch (arg)
    {
        case "settings":
            var typed = new Dictionary<string, string>();
            while (i + 1 < args.Length && !IsCommand(args[i + 1]) && args[i + 1].Contains('='))
            {
                string[] pair = args[++i].Split('=', 2);
                typed[pair[0]] = pair[1];
            }
            Console.WriteLine("settings written to " + GameHost.OpenSettings(GameHost.Mods[0], typed));
            break;
        case "pick":
            GameHost.Pick(args[++i]);
            break;
        case "tick":
            GameHost.Tick(int.Parse(args[++i]));
            Console.WriteLine("ticks: " + Find.TickManager.TicksGame);
            break;
        case "frame":
            var lines = GameHost.Frame();
            foreach (DrawnLine line in lines) Console.WriteLine($"line {line.A} -> {line.B} colour {line.Mat.color}");
            Console.WriteLine("lines drawn: " + lines.Count);
            break;
        case "health":
            Pawn patient = GameHost.PawnNamed(args[++i]);
            foreach (Hediff h in patient.health.hediffSet.hediffs)
            {
                Console.WriteLine($"{patient.LabelShort}: {h.Label} ({h.LabelInBrackets}) severity {h.Severity}");
                if (h.TipStringExtra != null) Console.WriteLine("  " + h.TipStringExtra.Replace("\n", "\n  "));
            }
            Console.WriteLine($"{patient.LabelShort}: {patient.health.hediffSet.hediffs.Count} hediffs");
            break;
        case "stats":
            Pawn pawn = GameHost.PawnNamed(args[++i]);
            foreach (StatDef stat in new[] { StatDefOf.MeleeHitChance, StatDefOf.MeleeDodgeChance, StatDefOf.ShootingAccuracyPawn, StatDefOf.MeleeDamageFactor })
            {
                Console.WriteLine($"{pawn.LabelShort} {stat.label}: {pawn.GetStatValue(stat).ToStringPercent()} (base {stat.defaultBaseValue.ToStringPercent()})");
                foreach (StatPart part in stat.parts ?? new List<StatPart>())
                {
                    string explanation = part.ExplanationPart(StatRequest.For(pawn));
                    if (explanation != null) Console.WriteLine("  " + explanation);
                }
            }
            break;
        case "reload":
            string save = Path.Combine(root, "Saves", "hediffs.xml");
            GameHost.SaveAndReloadHediffs(save);
            Console.WriteLine("hediffs saved to and loaded from " + save);
            break;
        default:
            GameHost.RunDebugAction(arg);
            break;
    }
}
