/*
 * Displays one numbered tile. SetMyIdentity shows only the child sprite of number named after the
 * value, and SetMergeEffect restarts the burst particles and tints the tail with that value's
 * colour. Setting MyCell marks the node alive, and nothing here clears that flag.
 */
using Godot;
using System;
using System.Collections.Generic;

public class SpriteNode : Node2D
{
	Node2D _SpriteNodeRoot;



	int _MyIdentity;
	Vector2 _MyCell = Vector2.Zero;
	bool _IsAlive;

	Particles2D _Particles2D;
	Particles2D _tail;
	public override void _Ready()
	{
		_tail = GetNode("tail") as Particles2D;
		_Particles2D = GetNode("Particles2D") as Particles2D;
		_SpriteNodeRoot = GetNode("number") as Node2D;
	}
    public void SetMyIdentity(int _num)
    {
        // Every child of number must be a Sprite. The one named by the value in decimal, e.g. 512
        // shows node "512", is made visible and all others are hidden.
        foreach(Sprite i in _SpriteNodeRoot.GetChildren())
		{
			i.Visible = false;
		}

		(_SpriteNodeRoot.GetNode(String.Format("{0}" , _num)) as Sprite).Visible = true;

        _MyIdentity = _num;
    }
	public int GetMyIdentity()
	{
		return _MyIdentity;
	}

	public Vector2 MyCell
	{
		get => 	_MyCell;
		set
		{
			_MyCell = value;
			_IsAlive = true;
		}
	}


	public bool IsAlive()
	{
		return _IsAlive;
	}


	public void SetMergeEffect()
	{
		_tail.Modulate = GetCurrentColor();
		// Switching Emitting off and then on restarts the burst even if it is still playing.
		_Particles2D.Emitting = false;
		_Particles2D.Emitting = true;
		_tail.Emitting = true;
	}
    Color GetCurrentColor()
    {

		Dictionary<int,Color> d = new Dictionary<int, Color>()
		{

			{2 , new Color("#FFB604")},
			{4 , new Color("#CC521C")},
			{8 , new Color("#02ABF8")},
			{16 , new Color("#FF8EC9")},
			{32 , new Color("#61D112")},
			{64 , new Color("#00D092")},
			{128 , new Color("#B04CD8")},
			{256 , new Color("#D69061")},
			{512 , new Color("#F5FAFE")},
			{1024 , new Color("#39496A")},
			{2048 , new Color("#FFFFFF")},
			{4096 , new Color("#FFFFFF")},
			{8192 , new Color("#FFFFFF")}
		};

		// An identity that is not one of these thirteen keys throws KeyNotFoundException.
		return d[_MyIdentity];
    }
}
