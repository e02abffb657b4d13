// Stand-in for Godot 3.5's engine API: Godot.Object (signals, calls by name), Node, SceneTree and its frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Godot
{
    [AttributeUsage(AttributeTargets.Delegate)]
    public class SignalAttribute : Attribute { }

    public class Object
    {
        readonly Dictionary<string, List<(Object Target, string Method, object[] Binds)>> _signals = new Dictionary<string, List<(Object, string, object[])>>();
        internal bool Freed;

        public static bool IsInstanceValid(Object instance) => instance != null && !instance.Freed;

        public Error Connect(string signal, Object target, string method, Collections.Array binds = null, uint flags = 0)
        {
            // Flags are ignored and a repeated connection is simply added again; Godot rejects a
            // duplicate and honours flags such as one-shot or deferred.
            if (!_signals.TryGetValue(signal, out var list)) _signals[signal] = list = new List<(Object, string, object[])>();
            list.Add((target, method, binds?.ToArray() ?? new object[0]));
            return Error.Ok;
        }

        public Error EmitSignal(string signal, params object[] args)
        {
            if (!_signals.TryGetValue(signal, out var list)) return Error.Unavailable;
            list.RemoveAll(c => !IsInstanceValid(c.Target));
            foreach (var c in list.ToList()) c.Target.Call(c.Method, args.Concat(c.Binds).ToArray());
            return Error.Ok;
        }

        // Godot calls script methods by name, private ones too; engine methods go by their snake_case name.
        public object Call(string method, params object[] args)
        {
            string pascal = Pascal(method);
            for (Type t = GetType(); t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ps = m.GetParameters();
                    if ((m.Name == method || m.Name == pascal) && ps.Length == args.Length)
                        return m.Invoke(this, ps.Select((p, i) => ConvertTo(args[i], p.ParameterType)).ToArray());
                }
            // Godot logs an error and returns null for an unknown method; this stub throws.
            throw new MissingMethodException(GetType().Name, method);
        }

        internal static object ConvertTo(object value, Type type) =>
            value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type);

        static string Pascal(string name) => string.Concat(name.Split('_').Select(p => p.Length == 0 ? "" : char.ToUpper(p[0]) + p.Substring(1)));
        PropertyInfo Property(string name) => GetType().GetProperty(Pascal(name));
        internal object GetProp(string name) => Property(name).GetValue(this);
        internal void SetProp(string name, object value) { var p = Property(name); p.SetValue(this, ConvertTo(value, p.PropertyType)); }
    }

    public class Node : Object
    {
        public string Name { get; set; } = "";
        internal Node Parent;
        internal readonly List<Node> Children = new List<Node>();
        internal bool InTree;
        bool _ready;

        public virtual void _Ready() { }
        public virtual void _Process(float delta) { }
        public virtual void _Input(InputEvent @event) { }
        internal virtual void Tick(float delta) { }
        internal virtual void Entered() { }

        public void AddChild(Node node, bool legibleUniqueName = false)
        {
            // A node that already has a parent is not detached, and a clashing name is kept as is;
            // Godot refuses the first and renames the second.
            node.Parent = this;
            Children.Add(node);
            if (InTree) node.Enter();
        }

        internal void Enter()
        {
            InTree = true;
            foreach (var c in Children.ToList()) c.Enter();
            Entered();
            if (!_ready) { _ready = true; _Ready(); }
        }

        /// <summary>
        /// No exit notification or _ExitTree call happens before a node is freed, unlike Godot.
        /// </summary>
        internal void Free()
        {
            foreach (var c in Children.ToList()) c.Free();
            Parent?.Children.Remove(this);
            Freed = true;
            InTree = false;
        }

        public Node GetNode(string path)
        {
            Node n = this;
            if (path.StartsWith("/root")) { n = GetTree().Root; path = path.Substring(5); }
            foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                n = part == ".." ? n?.Parent : n?.Children.FirstOrDefault(c => c.Name == part);
                if (n == null) { Console.Error.WriteLine($"ERROR: Node not found: {path}"); return null; }
            }
            return n;
        }

        public T GetNode<T>(string path) where T : class => (T)(object)GetNode(path);
        public Collections.Array GetChildren() => new Collections.Array(Children.ToArray());
        public SceneTree GetTree() => SceneTree.Instance;
        public Viewport GetViewport() => SceneTree.Instance.Root;
        public void QueueFree() => SceneTree.Instance.FreeQueue.Add(this);

        public SceneTreeTween CreateTween() => SceneTree.Instance.AddTween(this);

        internal IEnumerable<Node> All() => new[] { this }.Concat(Children.ToList().SelectMany(c => c.All()));
    }

    public class Viewport : Node
    {
        public Vector2 Size { get; set; }
        public Rect2 GetVisibleRect() => new Rect2(Vector2.Zero, Size);
    }

    // One tree for the running game; the engine stand-in drives it frame by frame at a fixed 1/60 s.
    public class SceneTree : Object
    {
        public const float FrameTime = 1f / 60;
        public static SceneTree Instance { get; private set; }
        public Viewport Root { get; }
        public Node CurrentScene { get; private set; }
        public Vector2 MousePosition { get; private set; }
        readonly List<SceneTreeTween> Tweens = new List<SceneTreeTween>();
        internal readonly List<Node> FreeQueue = new List<Node>();
        readonly List<Action> _deferred = new List<Action>();
        PackedScene _pending;

        public SceneTree(Vector2 windowSize)
        {
            Instance = this;
            Root = new Viewport { Name = "root", Size = windowSize };
            Root.Enter();
        }

        public SceneTreeTween CreateTween() => AddTween(null);

        // A tween made by a node stops when that node is freed.
        internal SceneTreeTween AddTween(Node bound)
        {
            var tween = new SceneTreeTween(bound);
            Tweens.Add(tween);
            return tween;
        }

        public Error ChangeScene(string path) => ChangeSceneTo(GD.Load(path) as PackedScene);

        public Error ChangeSceneTo(PackedScene packedScene)
        {
            if (packedScene == null) return Error.CantOpen;
            _pending = packedScene;
            return Error.Ok;
        }

        public void Defer(Action action) => _deferred.Add(action);

        public void Frame()
        {
            // Every frame has the same fixed delta and no _PhysicsProcess call is ever made,
            // unlike Godot's real-time loop.
            foreach (var n in Root.All()) if (n.InTree) n.Tick(FrameTime);
            foreach (var t in Tweens.ToList()) if (!t.Step(FrameTime)) Tweens.Remove(t);
            foreach (var n in Root.All()) if (n.InTree) n._Process(FrameTime);
            EndFrame();
        }

        public void Input(InputEvent @event)
        {
            if (@event is InputEventMouse mouse) MousePosition = mouse.Position;
            // Every node in the tree gets the event, deepest and last first, with no way to mark
            // it handled and no _GuiInput routing as Godot's viewport has.
            foreach (var n in Root.All().Reverse()) if (n.InTree) n._Input(@event);
        }

        public void EndFrame()
        {
            foreach (var n in FreeQueue.ToList()) n.Free();
            FreeQueue.Clear();
            var deferred = _deferred.ToList();
            _deferred.Clear();
            foreach (var a in deferred) a();
            if (_pending == null) return;
            CurrentScene?.Free();
            CurrentScene = _pending.Instance();
            _pending = null;
            Root.AddChild(CurrentScene);
        }
    }
}
