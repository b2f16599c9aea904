/*
 * Stand-in of the game (Unity's value types) for running the mod here, not the game. Plain values
 * with no rendering behind them.
 */
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class Shader
    {
        public readonly string name;

        /// <summary>
        /// Unity has no public Shader constructor and finds shaders by name with Shader.Find; here
        /// any name makes a new one.
        /// </summary>
        public Shader(string name)
        {
            this.name = name;
        }
    }

    public class Material
    {
        public string mainTexturePath;
        public Shader shader;
        public Color color;
    }
}
