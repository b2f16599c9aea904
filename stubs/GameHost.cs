/*
 * Stand-in of the game (the host's loading and game loop) for running the mod here, not the game.
 * Boots a mod folder as the game does (settings, Mod subclasses, the game's own defs, the mod's
 * Defs and keyed strings, DefOf binding, static constructors on startup), starts a game with one
 * map, and runs ticks, frames, debug actions, the settings window and a save and load of hediffs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using LudeonTK;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public static class GameHost
    {
        public static readonly List<Mod> Mods = new List<Mod>();
        private static readonly List<Assembly> modAssemblies = new List<Assembly>();

        /// <summary>Walks up from the start folder to the first folder holding About/About.xml.</summary>
        public static string FindModFolder(string start)
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "About", "About.xml"))) return dir.FullName;
            }
            throw new DirectoryNotFoundException("No mod folder (About/About.xml) above " + start);
        }

        public static void Boot(string modFolder, string configFolder)
        {
            GenFilePaths.ConfigFolderPath = configFolder;
            var content = new ModContentPack(modFolder);
            foreach (string dll in Directory.GetFiles(Path.Combine(modFolder, "Assemblies"), "*.dll"))
            {
                Assembly asm;
                try { asm = Assembly.Load(AssemblyName.GetAssemblyName(dll)); }
                catch (FileNotFoundException) { asm = Assembly.LoadFrom(dll); }
                modAssemblies.Add(asm);
            }
            foreach (Type t in ModTypes().Where(t => typeof(Mod).IsAssignableFrom(t) && !t.IsAbstract))
            {
                Mods.Add((Mod)Activator.CreateInstance(t, content));
            }
            CoreDefs.MakeAll();
            foreach (string file in FilesUnder(modFolder, "Defs")) LoadDefs(XDocument.Load(file).Root);
            foreach (string file in FilesUnder(modFolder, Path.Combine("Languages", "English", "Keyed")))
            {
                foreach (XElement e in XDocument.Load(file).Root.Elements()) Translator.Keyed[e.Name.LocalName] = e.Value;
            }
            var allTypes = typeof(GameHost).Assembly.GetTypes().Concat(ModTypes()).ToList();
            DefOfHelper.bound = true;
            foreach (Type t in allTypes.Where(t => t.IsDefined(typeof(DefOfAttribute), false)))
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    f.SetValue(null, DatabaseOf(f.FieldType).GetMethod("GetNamed").Invoke(null, new object[] { f.Name, true }));
                }
            }
            foreach (Type t in allTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            }
        }

        private static IEnumerable<Type> ModTypes() => modAssemblies.SelectMany(a => a.GetTypes());

        private static IEnumerable<string> FilesUnder(string root, string sub)
        {
            string dir = Path.Combine(root, sub);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f) : Enumerable.Empty<string>();
        }

        private static Type DatabaseOf(Type defType) => typeof(DefDatabase<>).MakeGenericType(defType);

        internal static void AddDef(Def def) => DatabaseOf(def.GetType()).GetMethod("Add").Invoke(null, new object[] { def });

        /// <summary>Each element names a def class; each child sets the field of the same name.</summary>
        private static void LoadDefs(XElement root)
        {
            foreach (XElement defNode in root.Elements())
            {
                Type defType = FindType(defNode.Name.LocalName);
                if (defType == null || !typeof(Def).IsAssignableFrom(defType))
                {
                    Log.Error("Unknown def type " + defNode.Name.LocalName);
                    continue;
                }
                var def = (Def)Activator.CreateInstance(defType);
                foreach (XElement field in defNode.Elements())
                {
                    FieldInfo f = defType.GetField(field.Name.LocalName);
                    if (f == null)
                    {
                        Log.Error($"{defType.Name} has no field {field.Name.LocalName}");
                        continue;
                    }
                    f.SetValue(def, ParseValue(f.FieldType, field.Value));
                }
                AddDef(def);
            }
        }

        private static object ParseValue(Type type, string text)
        {
            if (type == typeof(Type)) return FindType(text);
            // A field that names another def is looked up at once, so that def must already be
            // loaded, either among CoreDefs or earlier in the sorted file order. The game instead
            // resolves such cross-references after all defs have loaded. List fields such as
            // stages or parts cannot be given in XML here, unlike the game's li lists.
            if (typeof(Def).IsAssignableFrom(type)) return DatabaseOf(type).GetMethod("GetNamed").Invoke(null, new object[] { text, true });
            return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static Type FindType(string name) =>
            typeof(GameHost).Assembly.GetTypes().Concat(ModTypes()).FirstOrDefault(t => t.FullName == name || t.Name == name);

        /// <summary>A new game: the two factions and one 100 x 100 map with every map component.</summary>
        public static void NewGame(int seed = 1)
        {
            Rand.Seed = seed;
            PawnGenerator.Reset();
            Find.WindowStack = new WindowStack();
            Find.TickManager = new TickManager();
            Find.FactionManager = new FactionManager();
            Find.FactionManager.Add(new Faction { def = DefDatabase<FactionDef>.GetNamed("PlayerColony"), Name = "New Arrivals" });
            Find.FactionManager.Add(new Faction { def = DefDatabase<FactionDef>.GetNamed("OutlanderCivil"), Name = "Outlander Union" });
            var map = new Map(0, new IntVec3(100, 1, 100));
            Find.CurrentMap = map;
            foreach (Type t in ModTypes().Where(t => typeof(MapComponent).IsAssignableFrom(t) && !t.IsAbstract))
            {
                map.components.Add((MapComponent)Activator.CreateInstance(t, map));
            }
        }

        public static void Tick(int ticks)
        {
            for (int i = 0; i < ticks; i++) Find.TickManager.DoSingleTick();
        }

        /// <summary>Runs one frame of every map component and returns the lines drawn in it.</summary>
        public static List<DrawnLine> Frame()
        {
            GenDraw.LinesThisFrame.Clear();
            foreach (MapComponent component in Find.CurrentMap.components) component.MapComponentUpdate();
            return GenDraw.LinesThisFrame.ToList();
        }

        public static IEnumerable<DebugActionAttribute> DebugActions() =>
            DebugActionMethods().Select(m => m.GetCustomAttribute<DebugActionAttribute>());

        private static IEnumerable<MethodInfo> DebugActionMethods() =>
            ModTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                .Where(m => m.IsDefined(typeof(DebugActionAttribute), false));

        /// <summary>Runs a debug action by label; a pawn-targeted one is written "label@pawn".</summary>
        public static void RunDebugAction(string command)
        {
            string[] parts = command.Split('@');
            MethodInfo method = DebugActionMethods().FirstOrDefault(m => m.GetCustomAttribute<DebugActionAttribute>().name == parts[0])
                ?? throw new ArgumentException("No debug action labelled " + parts[0]);
            if (method.GetCustomAttribute<DebugActionAttribute>().actionType == DebugActionType.ToolMapForPawns)
            {
                Pawn target = parts.Length > 1 ? PawnNamed(parts[1]) : null;
                method.Invoke(null, new object[] { target });
            }
            else
            {
                method.Invoke(null, null);
            }
        }

        /// <summary>Chooses an option in the debug menu window opened last and closes that window.</summary>
        public static void Pick(string label)
        {
            var lister = Find.WindowStack.Windows.OfType<Dialog_DebugOptionListLister>().LastOrDefault()
                ?? throw new InvalidOperationException("No debug menu is open");
            DebugMenuOption option = lister.options.FirstOrDefault(o => o.label == label);
            if (option.method == null) throw new ArgumentException("No menu option labelled " + label);
            Find.WindowStack.Windows.Remove(lister);
            option.method();
        }

        public static Pawn PawnNamed(string label) =>
            Find.CurrentMap.mapPawns.AllPawnsSpawned.FirstOrDefault(p => p.LabelShort == label)
            ?? throw new ArgumentException("No pawn labelled " + label);

        /// <summary>Opens the mod's settings window once with the typed values; closing it writes the settings.</summary>
        public static string OpenSettings(Mod mod, IDictionary<string, string> typed)
        {
            Listing_Standard.TypedValues.Clear();
            foreach (var pair in typed) Listing_Standard.TypedValues[pair.Key] = pair.Value;
            Console.WriteLine("Settings: " + mod.SettingsCategory());
            // The game redraws DoSettingsWindowContents every frame while its settings window is
            // open and writes the settings when the window closes. Here the contents are drawn
            // once, with the inputs supplied in advance through Listing_Standard.TypedValues, and
            // the settings are then written at once.
            mod.DoSettingsWindowContents(new Rect(0f, 0f, 860f, 640f));
            Listing_Standard.TypedValues.Clear();
            // The game's Mod.WriteSettings returns nothing. This one returns a string, which the
            // start prints as the place the settings were written.
            return mod.WriteSettings();
        }

        /// <summary>Saves every spawned pawn's hediffs to a file and loads them back into fresh hediffs.</summary>
        public static void SaveAndReloadHediffs(string path)
        {
            var root = new XElement("savegame");
            foreach (Pawn pawn in Find.CurrentMap.mapPawns.AllPawnsSpawned)
            {
                var pawnNode = new XElement("pawn", new XAttribute("label", pawn.LabelShort));
                foreach (Hediff hediff in pawn.health.hediffSet.hediffs)
                {
                    var node = new XElement("hediff", new XAttribute("def", hediff.def.defName));
                    Scribe.Save(hediff, node);
                    pawnNode.Add(node);
                }
                root.Add(pawnNode);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            new XDocument(root).Save(path);

            foreach (XElement pawnNode in XDocument.Load(path).Root.Elements("pawn"))
            {
                Pawn pawn = PawnNamed(pawnNode.Attribute("label").Value);
                pawn.health.hediffSet.hediffs.Clear();
                foreach (XElement node in pawnNode.Elements("hediff"))
                {
                    Hediff hediff = HediffMaker.MakeHediff(DefDatabase<HediffDef>.GetNamed(node.Attribute("def").Value), pawn);
                    Scribe.Load(hediff, node);
                    // A game load rebuilds hediffs inside the health tracker's own data without
                    // calling AddHediff. Here each loaded hediff is made through HediffMaker and
                    // added through AddHediff, so whatever AddHediff does also runs after loading.
                    pawn.health.AddHediff(hediff);
                }
            }
        }
    }

    /// <summary>The game's own defs that the mod names, made as the game's core content would.</summary>
    internal static class CoreDefs
    {
        internal static void MakeAll()
        {
            var basics = new StatCategoryDef { defName = "BasicsPawn", label = "basics" };
            GameHost.AddDef(basics);
            GameHost.AddDef(new StatDef { defName = "MeleeHitChance", label = "melee hit chance", category = basics, defaultBaseValue = 0.6f });
            GameHost.AddDef(new StatDef { defName = "MeleeDodgeChance", label = "melee dodge chance", category = basics, defaultBaseValue = 0.05f });
            GameHost.AddDef(new StatDef { defName = "ShootingAccuracyPawn", label = "shooting accuracy", category = basics, defaultBaseValue = 0.9f, disabledForNonViolent = true });
            GameHost.AddDef(new StatDef { defName = "MeleeDamageFactor", label = "melee damage multiplier", category = basics, defaultBaseValue = 1f });
            var colonist = new PawnKindDef { defName = "Colonist", label = "colonist", race = new RaceProperties { Humanlike = true } };
            var villager = new PawnKindDef { defName = "Villager", label = "villager", race = new RaceProperties { Humanlike = true } };
            GameHost.AddDef(colonist);
            GameHost.AddDef(villager);
            GameHost.AddDef(new PawnKindDef { defName = "Muffalo", label = "muffalo", race = new RaceProperties { Animal = true } });
            GameHost.AddDef(new PawnRelationDef { defName = "Bond", label = "bond", importance = 50f, reflexive = true });
            GameHost.AddDef(new PawnRelationDef { defName = "Spouse", label = "spouse", importance = 150f, reflexive = true });
            GameHost.AddDef(new HediffDef { defName = "Anesthetic", label = "anesthetic", hediffClass = typeof(HediffWithComps) });
            GameHost.AddDef(new FactionDef { defName = "PlayerColony", label = "New Arrivals", isPlayer = true, humanlikeFaction = true, basicMemberKind = colonist });
            GameHost.AddDef(new FactionDef { defName = "OutlanderCivil", label = "outlander union", humanlikeFaction = true, basicMemberKind = villager });
        }
    }
}
