// Stand-in for Godot 3.5's engine API: the canvas nodes, controls, timers and players the game uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public class CanvasItem : Node
    {
        public bool Visible { get; set; } = true;
        public Color Modulate { get; set; } = new Color(1, 1, 1);
        public Material Material { get; set; }
        internal Vector2 Offset;

        // Only translations add up, as the game's scenes have no rotated or scaled parents.
        internal Vector2 GlobalOffset
        {
            get => Offset + ((Parent as CanvasItem)?.GlobalOffset ?? Vector2.Zero);
            set => Offset = value - ((Parent as CanvasItem)?.GlobalOffset ?? Vector2.Zero);
        }

        public bool IsVisibleInTree() => Visible && ((Parent as CanvasItem)?.IsVisibleInTree() ?? true);
        /// <summary>
        /// Gives the last mouse position fed to the tree, not mapped through any canvas transform
        /// as Godot does.
        /// </summary>
        public Vector2 GetGlobalMousePosition() => SceneTree.Instance.MousePosition;
    }

    public class Node2D : CanvasItem
    {
        public Vector2 Position { get => Offset; set => Offset = value; }
        public Vector2 GlobalPosition { get => GlobalOffset; set => GlobalOffset = value; }
        public Vector2 Scale { get; set; } = new Vector2(1, 1);
        public float Rotation { get; set; }
        public float RotationDegrees { get => Rotation * 180 / MathF.PI; set => Rotation = value * MathF.PI / 180; }
    }

    public class Control : CanvasItem
    {
        public Vector2 RectPosition { get => Offset; set => Offset = value; }
        public Vector2 RectGlobalPosition { get => GlobalOffset; set => GlobalOffset = value; }
        public Vector2 RectScale { get; set; } = new Vector2(1, 1);
    }

    public class Sprite : Node2D
    {
        public Texture Texture { get; set; }
        public bool RegionEnabled { get; set; }
        public Rect2 RegionRect { get; set; }
    }

    public class Position2D : Node2D { }
    public class Camera2D : Node2D { }

    public class Label : Control
    {
        public string Text { get; set; } = "";
    }

    public class RichTextLabel : Control
    {
        public string Text { get; set; } = "";
        public void AddText(string text) => Text += text;
    }

    public class BaseButton : Control
    {
        public bool Disabled { get; set; }
        public bool Pressed { get; set; }
    }

    public class TextureButton : BaseButton
    {
        public Texture TextureNormal { get; set; }
        public Texture TexturePressed { get; set; }
    }

    public class CheckBox : BaseButton { }

    public class Range : Control
    {
        double _value;
        public double MaxValue { get; set; } = 100;
        /// <summary>
        /// MinValue is fixed at 0 and no rounding to a step is applied, unlike Godot's Range.
        /// </summary>
        public double Value { get => _value; set => _value = Math.Clamp(value, 0, MaxValue); }
    }

    public class TextureProgress : Range { }

    public class AudioStreamPlayer2D : Node2D
    {
        public bool Playing { get; set; }
        public float VolumeDb { get; set; }
    }

    public class Particles2D : Node2D
    {
        public bool Emitting { get; set; }
    }

    public class CPUParticles2D : Node2D
    {
        public bool Emitting { get; set; }
        public bool OneShot { get; set; }
    }

    public class Line2D : Node2D
    {
        public enum LineTextureMode { None, Tile, Stretch }
        public Vector2[] Points { get; set; } = new Vector2[0];
        public Color DefaultColor { get; set; }
        public Texture Texture { get; set; }
        public LineTextureMode TextureMode { get; set; }
        public float Width { get; set; }

        public void AddPoint(Vector2 position, int atPosition = -1)
        {
            var list = Points.ToList();
            list.Insert(atPosition < 0 ? list.Count : atPosition, position);
            Points = list.ToArray();
        }

        public void RemovePoint(int i) => Points = Points.Where((_, k) => k != i).ToArray();
    }

    public class TileMap : Node2D
    {
        public Vector2 CellSize { get; set; } = new Vector2(64, 64);
        /// <summary>
        /// ignoreHalfOfs and any cell offset are ignored; only a plain square grid matches Godot.
        /// </summary>
        public Vector2 MapToWorld(Vector2 mapPosition, bool ignoreHalfOfs = false) => mapPosition * CellSize;
        public Vector2 WorldToMap(Vector2 worldPosition) => (worldPosition / CellSize).Floor();
    }

    public class Timer : Node
    {
        float _left;
        bool _running;
        public float WaitTime { get; set; } = 1;
        public bool OneShot { get; set; }
        public bool Autostart { get; set; }

        public void Start(float timeSec = -1)
        {
            if (timeSec > 0) WaitTime = timeSec;
            _left = WaitTime;
            _running = true;
        }

        public void Stop() => _running = false;
        internal override void Entered() { if (Autostart && !_running) Start(); }

        internal override void Tick(float delta)
        {
            if (!_running || (_left -= delta) > 1e-4f) return;
            if (OneShot) _running = false;
            else _left += WaitTime;
            EmitSignal("timeout");
        }
    }

    // The stand-in's animations hold only method keys: at its time, each calls a method of the player's parent.
    public class AnimationPlayer : Node
    {
        public Dictionary<string, (float Time, string Method)[]> Animations { get; } = new Dictionary<string, (float, string)[]>();
        (float Time, string Method)[] _keys;
        int _next;
        float _time;

        public void Play(string name = "", float customBlend = -1, float customSpeed = 1, bool fromEnd = false)
        {
            // customBlend, customSpeed and fromEnd are ignored, and an empty name looks up an
            // animation called "" instead of replaying the current one as Godot does, so it throws
            // unless one is registered under that key.
            _keys = Animations[name].OrderBy(k => k.Time).ToArray();
            _next = 0;
            _time = 0;
        }

        internal override void Tick(float delta)
        {
            if (_keys == null) return;
            _time += delta;
            while (_next < _keys.Length && _keys[_next].Time <= _time + 1e-4f) Parent.Call(_keys[_next++].Method);
        }
    }
}
