// Stand-in for the exported game on the phone: loads src/project.godot, adds its autoloads, registers the
// ad SDK plug-in, opens the main scene and plays a player's commands from standard input, frame by frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Godot;

namespace Engine
{
    public class Game
    {
        public SceneTree Tree { get; }
        public TapSdk Sdk { get; } = new TapSdk();

        static string ProjectDir()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (System.IO.File.Exists(Path.Combine(dir.FullName, "src", "project.godot"))) return Path.Combine(dir.FullName, "src");
            throw new FileNotFoundException("src/project.godot");
        }

        // project.godot: "section" -> key -> value, in the file's order.
        static Dictionary<string, List<(string Key, string Value)>> ReadProject(string path)
        {
            var sections = new Dictionary<string, List<(string, string)>>();
            var current = sections[""] = new List<(string, string)>();
            foreach (var line in System.IO.File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith(";")))
                if (line.StartsWith("[")) current = sections[line.Trim('[', ']')] = new List<(string, string)>();
                else current.Add((line.Split('=')[0], line.Substring(line.IndexOf('=') + 1).Trim('"')));
            return sections;
        }

        public Game(Vector2? windowSize = null)
        {
            var project = ReadProject(Path.Combine(ProjectDir(), "project.godot"));
            string Setting(string section, string key) => project[section].First(s => s.Key == key).Value;
            Scenes.Register();
            Tree = new SceneTree(windowSize ?? new Vector2(float.Parse(Setting("display", "window/size/width")), float.Parse(Setting("display", "window/size/height"))));
            Godot.Engine.RegisterSingleton("tapsdk", Sdk);
            foreach (var (name, script) in project["autoload"])
            {
                // Godot instantiates the script at the listed path; here the class is instead
                // found in the game's assembly by the script's file name without its extension.
                var node = (Node)Activator.CreateInstance(typeof(HomeScene).Assembly.GetType(Path.GetFileNameWithoutExtension(script)));
                node.Name = name;
                Tree.Root.AddChild(node);
            }
            Tree.ChangeScene(Setting("application", "run/main_scene"));
            Tree.EndFrame();
        }

        public Node Scene => Tree.CurrentScene;

        static Vector2 At(string[] words) => new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));

        void Wait(float seconds)
        {
            // No real time passes here, unlike the running engine: a wait runs a whole number of
            // fixed 1/60 s frames, so 0.5 s gives 30 frames and 0.005 s gives none.
            for (int i = (int)Math.Round(seconds * 60); i > 0; i--) Tree.Frame();
        }

        // One command of the player's; see README.
        public void Run(string line)
        {
            var words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            Console.WriteLine("> " + string.Join(" ", words));
            switch (words[0])
            {
                case "wait": Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); return;
                case "press":
                    var button = Scene.GetNode(words[1]) as BaseButton;
                    if (button == null || button.Disabled || !button.IsVisibleInTree()) { Console.WriteLine("  (nothing: not a button a player can tap now)"); return; }
                    if (button is CheckBox) button.Pressed = !button.Pressed;
                    // The signal is emitted directly, without the touch-down and touch-up input
                    // that makes a real button emit it.
                    button.EmitSignal("pressed");
                    break;
                case "down":
                case "up": Tree.Input(new InputEventMouseButton { ButtonIndex = 1, Pressed = words[0] == "down", Position = At(words) }); break;
                case "move": Tree.Input(new InputEventMouseMotion { Position = At(words) }); break;
                case "show": Show(words.Length > 1 ? Scene.GetNode(words[1]) : Scene, "", Vector2.Zero); return;
                case "closebanner": Sdk.CloseBanner(); break;
                default: Console.WriteLine("  unknown command"); return;
            }
            Tree.Frame();
        }

        // What a player sees: a hidden node is named, but not what it holds; a position where it differs from the parent's.
        static void Show(Node node, string indent, Vector2 parentAt)
        {
            var line = $"{indent}{node.Name} ({node.GetType().Name})";
            if (node is CanvasItem item && !item.Visible) line += " hidden";
            if (node is BaseButton b) line += (b.Disabled ? " disabled" : "") + (b.Pressed ? " pressed" : "");
            if (node is TextureButton t && t.TextureNormal != null) line += " texture=" + Path.GetFileName(t.TextureNormal.ResourcePath);
            if (node is Label l && l.Text != "") line += $" \"{l.Text}\"";
            if (node is RichTextLabel r && r.Text != "") line += $" \"{r.Text}\"";
            if (node is Godot.Range range) line += $" value={range.Value}/{range.MaxValue}";
            if (node is AudioStreamPlayer2D a && a.Playing) line += " playing";
            if (node is CanvasItem m && m.Material != null) line += " shader";
            var at = node is Node2D n2 ? n2.GlobalPosition : node is Control c ? c.RectGlobalPosition : Vector2.Zero;
            if (at != parentAt) line += " at " + at;
            Console.WriteLine(line);
            if (node is CanvasItem hidden && !hidden.Visible) return;
            foreach (Node child in node.GetChildren()) Show(child, indent + "  ", at);
        }

        public static void Main()
        {
            var game = new Game();
            for (string line; (line = Console.ReadLine()) != null;) game.Run(line);
        }
    }
}
