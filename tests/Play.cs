/*
 * Starts the game the way a player does and drives it with text commands. Each Play points
 * GODOT_USER_DIR at its own temporary folder, or at a given one to read an earlier game's saves,
 * and captures console output in Output. Unless start is false, it ticks the privacy box if needed
 * and presses Start. It then exposes node lookups on the current scene and MainScene's private
 * fields through an indexer. The assembly attribute turns off parallel tests, because the
 * environment variable and Console.Out are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Engine;
using Godot;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the game from its start (project.godot, autoloads, stand-in scenes) with a player's commands.
public class Play
{
    public readonly Game Game;
    public readonly string UserDir;
    public readonly StringWriter Output = new StringWriter();

    public Play(bool start = true, string userDir = null, Vector2? window = null)
    {
        UserDir = userDir ?? Directory.CreateTempSubdirectory("8192-").FullName;
        Environment.SetEnvironmentVariable("GODOT_USER_DIR", UserDir);
        Console.SetOut(Output);
        Game = new Game(window);
        // Pressing toggles the box, so it is only pressed when it is not already ticked by an
        // earlier save.
        if (start && !Node<CheckBox>("Buttons/AgreementBoxContainer/AgreementCheckBox").Pressed) Run("press Buttons/AgreementBoxContainer/AgreementCheckBox");
        if (start) Run("press Buttons/StartGameTextureButton");
    }

    public void Run(params string[] commands) { foreach (var c in commands) Game.Run(c); }
    public T Node<T>(string path) where T : class => Game.Scene.GetNode<T>(path);
    public bool Shown(string path) => Node<CanvasItem>(path).Visible;
    public bool Disabled(string path) => Node<BaseButton>(path).Disabled;
    public globalconfig Config => Game.Tree.Root.GetNode<globalconfig>("Globalconfig");

    /// <summary>
    /// The field is looked up on the runtime type of whatever scene is current.
    /// </summary>
    FieldInfo Field(string name) => Game.Scene.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
    public object this[string field] { get => Field(field).GetValue(Game.Scene); set => Field(field).SetValue(Game.Scene, value); }
    public Dictionary<Vector2, SpriteNode> Board => (Dictionary<Vector2, SpriteNode>)this["_Cell2SpriteNode"];
    public SpriteNode Card => (SpriteNode)this["_CurrentSpriteNode"];
    /// <summary>
    /// An empty cell gives 0.
    /// </summary>
    public int At(int x, int y) => Board.TryGetValue(new Vector2(x, y), out var n) ? n.GetMyIdentity() : 0;

    // Deals this number, drags the card to the column, lets it go and waits for the board to settle.
    public void Drop(int column, int number, float settle = 1.5f)
    {
        Card.SetMyIdentity(number);
        Run("down 300 500");
        // The card is dragged from x 300 in 100 px steps with 0.3 s between steps. For column 1
        // the steps are 200 and then 100, and for column 3 there are none.
        for (int x = 300; x != column * 100;) Run($"move {(x += column * 100 > x ? 100 : -100)} 500", "wait 0.3");
        Run($"up {column * 100} 500", $"wait {settle}");
    }

    public void Drops(params (int Column, int Number)[] drops) { foreach (var d in drops) Drop(d.Column, d.Number); }
}
