// Stand-in for the game's .tscn scenes: each builds the node tree its script looks up, with the connections
// its handler names ask for (_on_<Node>_<signal>) and the values its rules need. No art: sprites are blank.
using System.Linq;
using Godot;

namespace Engine
{
    /// <summary>
    /// Autostart is set on every timer made here, unlike Godot's Timer, whose autostart defaults to
    /// false, so all three MainScene timers count from the moment they enter the tree.
    /// </summary>
    public static class Scenes
    {
        static T N<T>(T node, string name, params Node[] children) where T : Node
        {
            node.Name = name;
            foreach (var c in children) node.AddChild(c);
            return node;
        }

        static T N<T>(string name, params Node[] children) where T : Node, new() => N(new T(), name, children);
        static Sprite Hidden(string name, params Node[] children) => N(new Sprite { Visible = false }, name, children);
        static TextureButton Button(string name, bool disabled = false) => N(new TextureButton { Disabled = disabled }, name);
        static Timer Timer(string name, float wait, bool oneShot) => N(new Timer { WaitTime = wait, OneShot = oneShot, Autostart = true }, name);

        static Node Find(Node node, string name) =>
            node.Name == name ? node : node.GetChildren().Cast<Node>().Select(c => Find(c, name)).FirstOrDefault(f => f != null);

        static void Link(Node scene, Node root, string signal, params string[] names)
        {
            foreach (var name in names)
                Find(root, name).Connect(signal, scene, $"_on_{name}_{signal}");
        }

        public static void Register()
        {
            PackedScene.Scenes["res://scenes/HomeScene.tscn"] = HomeScene;
            PackedScene.Scenes["res://scenes/MainScene.tscn"] = MainScene;
            PackedScene.Scenes["res://scenes/SpriteNode.tscn"] = () => N(new SpriteNode(), "SpriteNode", N<Particles2D>("tail"), N<Particles2D>("Particles2D"),
                N<Node2D>("number", Enumerable.Range(1, 13).Select(i => Hidden((1 << i).ToString())).ToArray()));
            PackedScene.Scenes["res://scenes/Milestone.tscn"] = () => N(new Milestone(), "Milestone", Hidden("Hv2"), N<Node2D>("spritenoderoot"));
            PackedScene.Scenes["res://scenes/test.tscn"] = () => N(new test(), "test", N<Sprite>("2"), N<Sprite>("4"), N<Sprite>("JINGTAISHANDIAN"));
            PackedScene.Scenes["res://scenes/breakEffect.tscn"] = () => N(new breakEffect(), "breakEffect");
            PackedScene.Scenes["res://scenes/SaveDataToLocal.tscn"] = () => N(new SaveDataToLocal(), "SaveDataToLocal");
        }

        static Node HomeScene()
        {
            var scene = N(new HomeScene(), "HomeScene", N<Sprite>("Logov2"),
                N<Node2D>("Buttons", Button("StartGameTextureButton", true), Button("ResumeTextureButton", true),
                    N<Node2D>("AgreementBoxContainer", N<CheckBox>("AgreementCheckBox"), Button("ShowPrivacyButton"))),
                N<Node2D>("Privacy", N<Sprite>("controlnode", Button("IKnowButton"))));
            Link(scene, scene, "pressed", "AgreementCheckBox", "ShowPrivacyButton", "IKnowButton", "StartGameTextureButton", "ResumeTextureButton");
            return scene;
        }

        static Node Gift(string name, float max, string button) =>
            N<Node2D>(name, N(new TextureProgress { MaxValue = max }, "TextureProgress"), Hidden("Msgv2", N<Label>("Label")), Button(button));

        static Node MainScene()
        {
            var animation = N<AnimationPlayer>("AnimationPlayer");
            animation.Animations["changetomain"] = new[] { (0.5f, "changetomain") };
            var combo = N(new comboinstance(), "comboinstance", N<Label>("Label"), N<Tween>("Tween"),
                N<Position2D>("Position2D", N(new Label { Visible = false }, "Label")),
                N<Node2D>("star", Hidden("1"), Hidden("2"), Hidden("3")));
            combo.GetNode("Tween").Connect("tween_all_completed", combo, "_on_Tween_tween_all_completed");
            var scene = N(new MainScene(), "MainScene", N<Camera2D>("Camera2D"), animation,
                Timer("TimerLoadAD", 2, false), Timer("TimerShowBanner", 3, true), Timer("TimerUpdateLevel", 1, false),
                N<Tween>("mergesquaretween"), N<Tween>("moveingtween"), N<Tween>("dropingtween"),
                N<Node2D>("sound", N<AudioStreamPlayer2D>("broken"), N<AudioStreamPlayer2D>("dropdown"), N<AudioStreamPlayer2D>("merge"),
                    N<AudioStreamPlayer2D>("buttonpressed"), N<AudioStreamPlayer2D>("leftrightmoveing")),
                N<Node2D>("Contorl", N<Node2D>("CoinNodeRoot"), N(new TileMap { CellSize = new Vector2(100, 100) }, "TileMap"),
                    N<Node2D>("SpriteNodeRoot"), N<Sprite>("Guide"), N<Label>("Label"), N<Sprite>("Dotline")),
                N<Node2D>("effectnode", combo, N<Node2D>("shandianNodeRoot")),
                N<Node2D>("GameNode", N<Node2D>("gift", Gift("Shandian", 350, "shandianTextureButton"), Gift("Random", 210, "randomTextureButton")),
                    N<Node2D>("title", Button("morebutton"), Button("restartbutton"))),
                N(new Node2D { Visible = false }, "AlarmGift", N<Sprite>("Sprite"), Button("jixu", true), Button("quxiao")),
                N(new Node2D { Visible = false }, "GameOver", N<Sprite>("Gameoverv2", Button("resumeforad", true), Button("restart"))),
                N<RichTextLabel>("testsign"), N<Label>("testsign2"), N<Node2D>("part", N<CPUParticles2D>("CPUParticles2D")));
            Link(scene, scene, "timeout", "TimerLoadAD", "TimerShowBanner", "TimerUpdateLevel");
            Link(scene, scene, "tween_all_completed", "moveingtween", "dropingtween");
            Link(scene, scene, "pressed", "shandianTextureButton", "randomTextureButton", "morebutton", "restartbutton", "jixu", "quxiao", "resumeforad", "restart");
            return scene;
        }
    }
}
