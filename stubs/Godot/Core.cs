// Stand-in for Godot 3.5's engine API: math types, GD, OS, Engine, resources, input events and collections.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Godot
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 Zero => new Vector2(0, 0);
        public static Vector2 Up => new Vector2(0, -1);
        public static Vector2 Down => new Vector2(0, 1);
        public static Vector2 Left => new Vector2(-1, 0);
        public static Vector2 Right => new Vector2(1, 0);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator *(Vector2 a, float s) => new Vector2(a.x * s, a.y * s);
        public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.x / b.x, a.y / b.y);
        public static Vector2 operator /(Vector2 a, float s) => new Vector2(a.x / s, a.y / s);
        public static bool operator ==(Vector2 a, Vector2 b) => a.Equals(b);
        public static bool operator !=(Vector2 a, Vector2 b) => !a.Equals(b);

        public float Length() => MathF.Sqrt(x * x + y * y);
        public float DistanceTo(Vector2 to) => (to - this).Length();
        public Vector2 DirectionTo(Vector2 to) { var d = to - this; return d.Length() == 0 ? d : d / d.Length(); }
        public Vector2 Floor() => new Vector2(MathF.Floor(x), MathF.Floor(y));

        public bool Equals(Vector2 other) => x == other.x && y == other.y;
        public override bool Equals(object obj) => obj is Vector2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"({x.ToString(CultureInfo.InvariantCulture)}, {y.ToString(CultureInfo.InvariantCulture)})";
    }

    public struct Rect2
    {
        public Vector2 Position, Size;
        public Rect2(Vector2 position, Vector2 size) { Position = position; Size = size; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }

        // "#RRGGBB", as the game writes its colours.
        public Color(string rgba) : this(Hex(rgba, 0), Hex(rgba, 2), Hex(rgba, 4)) { }
        /// <summary>
        /// Only the first six hex digits are read, so alpha always stays 1; Godot's Color(string)
        /// also accepts forms that carry alpha.
        /// </summary>
        static float Hex(string s, int at) => int.Parse(s.TrimStart('#').Substring(at, 2), NumberStyles.HexNumber) / 255f;
    }

    public enum Error { Ok, Failed, Unavailable, FileNotFound, FileCorrupt, CantOpen }

    public static class GD
    {
        public static void Print(params object[] what) => Console.WriteLine(string.Concat(what.Select(Str)));
        static string Str(object o) => o is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : o?.ToString() ?? "Null";

        // Scenes come from the stand-in scenes; any other path is placeholder art.
        public static Resource Load(string path) =>
            path.EndsWith(".tscn") ? (PackedScene.Scenes.ContainsKey(path) ? new PackedScene { ResourcePath = path } : null)
                                   : new Texture { ResourcePath = path };
    }

    public static class OS
    {
        /// <summary>
        /// Always "Android" here, whatever the machine, where Godot reports the platform it
        /// actually runs on.
        /// </summary>
        public static string GetName() => "Android";
        /// <summary>
        /// Returns the machine name, not a device identifier as Godot does.
        /// </summary>
        public static string GetUniqueId() => Environment.MachineName;
    }

    public static class Engine
    {
        static readonly Dictionary<string, Object> Singletons = new Dictionary<string, Object>();
        public static bool HasSingleton(string name) => Singletons.ContainsKey(name);
        /// <summary>
        /// An unknown name throws KeyNotFoundException here, where Godot returns null.
        /// </summary>
        public static Object GetSingleton(string name) => Singletons[name];
        public static void RegisterSingleton(string name, Object instance) => Singletons[name] = instance;
    }

    public class Resource : Object
    {
        public string ResourcePath { get; set; } = "";
    }

    public class Texture : Resource { }

    public class PackedScene : Resource
    {
        public static Dictionary<string, Func<Node>> Scenes { get; } = new Dictionary<string, Func<Node>>();
        public Node Instance() => Scenes[ResourcePath]();
    }

    public class Shader : Resource
    {
        public string Code { get; set; }
    }

    public class Material : Resource { }

    public class ShaderMaterial : Material
    {
        public Shader Shader { get; set; }
    }

    public class InputEvent : Resource
    {
        public virtual bool IsPressed() => false;
    }

    public class InputEventMouse : InputEvent
    {
        public Vector2 Position { get; set; }
    }

    public class InputEventMouseButton : InputEventMouse
    {
        public int ButtonIndex { get; set; }
        public bool Pressed { get; set; }
        public override bool IsPressed() => Pressed;
    }

    public class InputEventMouseMotion : InputEventMouse { }
}

namespace Godot.Collections
{
    public class Dictionary : Dictionary<object, object> { }

    public class Array : List<object>
    {
        public Array(params object[] array) : base(array) { }
    }
}
