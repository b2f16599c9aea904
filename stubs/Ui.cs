/*
 * Stand-in of the game (drawing, settings widgets, windows and the debug menu) for running the mod
 * here, not the game. Nothing is rendered: lines drawn in a frame are recorded, widgets print
 * their rows and take the values the start typed, and windows are kept in a list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public struct DrawnLine
    {
        public Vector3 A, B;
        public Material Mat;
        public float Width;
    }

    public static class GenDraw
    {
        public const string OneSidedLineTexPath = "UI/Overlays/OneSidedLine";

        /// <summary>The lines drawn since the current frame began.</summary>
        public static readonly List<DrawnLine> LinesThisFrame = new List<DrawnLine>();

        public static void DrawLineBetween(Vector3 A, Vector3 B, Material mat, float lineWidth)
        {
            LinesThisFrame.Add(new DrawnLine { A = A, B = B, Mat = mat, Width = lineWidth });
        }
    }

    public static class MaterialPool
    {
        private static readonly Dictionary<(string, Shader, Color), Material> matDictionary =
            new Dictionary<(string, Shader, Color), Material>();

        /// <summary>One shared material per texture, shader and colour.</summary>
        public static Material MatFrom(string texPath, Shader shader, Color color)
        {
            var key = (texPath, shader, color);
            if (!matDictionary.TryGetValue(key, out Material mat))
            {
                mat = new Material { mainTexturePath = texPath, shader = shader, color = color };
                matDictionary[key] = mat;
            }
            return mat;
        }
    }

    public static class ShaderDatabase
    {
        public static readonly Shader Transparent = new Shader("Transparent");
    }

    /// <summary>Prints each row drawn; a row takes the value typed for its label, else keeps its value.</summary>
    public class Listing_Standard
    {
        /// <summary>The user's input for the window being drawn, by row label.</summary>
        public static readonly Dictionary<string, string> TypedValues = new Dictionary<string, string>();

        /// <summary>The width of one column; the stand-in prints rows and does no layout.</summary>
        public float ColumnWidth { get; set; }

        public void Begin(Rect rect)
        {
        }

        public void End()
        {
        }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            if (TypedValues.TryGetValue(label, out string typed)) checkOn = bool.Parse(typed);
            Console.WriteLine($"  [{(checkOn ? "x" : " ")}] {label}");
        }

        public float SliderLabeled(string label, float val, float min, float max)
        {
            if (TypedValues.TryGetValue(label, out string typed))
            {
                val = Math.Max(min, Math.Min(max, float.Parse(typed, CultureInfo.InvariantCulture)));
            }
            Console.WriteLine($"  {label}: {val.ToString(CultureInfo.InvariantCulture)} ({min.ToString(CultureInfo.InvariantCulture)}..{max.ToString(CultureInfo.InvariantCulture)})");
            return val;
        }
    }

    public abstract class Window
    {
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>();

        public void Add(Window window) => Windows.Add(window);
    }
}

namespace Verse.AI
{
    /// <summary>The game's job namespace; the stand-in has no jobs, only this marker.</summary>
    public static class JobsNamespace
    {
    }
}

namespace LudeonTK
{
    using Verse;

    public enum DebugActionType
    {
        Action,
        ToolMapForPawns
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DebugActionAttribute : Attribute
    {
        public readonly string category;
        public readonly string name;
        public DebugActionType actionType;

        public DebugActionAttribute(string category, string name)
        {
            this.category = category;
            this.name = name;
        }
    }

    public enum DebugMenuOptionMode
    {
        Action
    }

    public struct DebugMenuOption
    {
        public readonly string label;
        public readonly DebugMenuOptionMode mode;
        public readonly Action method;

        public DebugMenuOption(string label, DebugMenuOptionMode mode, Action method)
        {
            this.label = label;
            this.mode = mode;
            this.method = method;
        }
    }

    public class Dialog_DebugOptionListLister : Window
    {
        public readonly List<DebugMenuOption> options;

        public Dialog_DebugOptionListLister(IEnumerable<DebugMenuOption> options)
        {
            this.options = options.ToList();
        }
    }
}
