/*
 * Tracks five tile-value milestones (512 through 8192), and each one can be completed only once.
 * SetComplete marks a value and spawns a SpriteNode under spritenoderoot. The node flies from the
 * merge position to screen point (360,640) and then into its slot from MilestonePosition, while
 * the Hv2 sprite spins behind it. When the flight ends, the global config emits
 * CustomSignal_Milestone_completed. _Process waits until all five are done and then applies a
 * flashing shader once to every spawned SpriteNode, and _Ready must run first because it fills
 * both dictionaries and resolves the nodes the other methods use.
 */
using Godot;
using System;
using System.Collections.Generic;

public class Milestone : Godot.Node
{
	PackedScene _SpriteNodeScene;
	/// <summary>
	/// Completion flag for each milestone value; its keys are the only values SetComplete accepts.
	/// </summary>
	Dictionary<int,bool> MilestoneDict = new Dictionary<int, bool>(5);
	/// <summary>
	/// The slots sit 48 px apart on one row, so each milestone lands to the right of the one before
	/// it.
	/// </summary>
	Dictionary<int,Vector2> MilestonePosition = new Dictionary<int, Vector2>(5);
	Sprite _hua;
	bool _hua_runing;
	globalconfig _gc;
	SpriteNode _sn;
	Node2D _spritenoderoot;
	bool isLoadNewShader;
	public override void _Ready()
	{
		_hua = GetNode("Hv2") as Sprite;
		_spritenoderoot = GetNode("spritenoderoot") as Node2D;
		_gc = GetTree().Root.GetNode("/root/Globalconfig") as globalconfig;
		_SpriteNodeScene = GD.Load("res://scenes/SpriteNode.tscn") as PackedScene;
		MilestoneDict.Add(512,false);
		MilestoneDict.Add(1024,false);
		MilestoneDict.Add(2048,false);
		MilestoneDict.Add(4096,false);
		MilestoneDict.Add(8192,false);

		MilestonePosition.Add(512,new Vector2(267,201.5f));
		MilestonePosition.Add(1024,new Vector2(315,201.5f));
		MilestonePosition.Add(2048,new Vector2(363,201.5f));
		MilestonePosition.Add(4096,new Vector2(411,201.5f));
		MilestonePosition.Add(8192,new Vector2(459,201.5f));
	}
	public int CurrentWaitComplete()
	{
		// 9999 is returned when every milestone is complete; otherwise the result is the smallest
		// incomplete key, e.g. with 512 and 1024 done it returns 2048.
		int rsp = 9999;
		foreach(int _key in MilestoneDict.Keys)
		{
			if (MilestoneDict[_key] == false)
			{
				rsp = Math.Min(rsp , _key);
				GD.Print(rsp);
			}
			
		}

		return rsp;
	}
	public bool SetComplete(int _n , Vector2 _source_position)
	{
		GD.Print("SetComplete:" , _n);
		bool rs = false;

		// Unknown values and already-completed ones return false and start no animation.
		if (MilestoneDict.ContainsKey(_n))
		{
			if (MilestoneDict[_n] == true)
			{
				rs = false;
			}
			else
			{
				MilestoneDict[_n] = true;

				// Each SceneTreeTween runs its steps in order while the three run side by side:
				// 0.4 s to the centre, a 1 s delay, then 0.3 s into the slot. So huacallback fires
				// about 1.4 s in and CompleteCallBack about 1.7 s in.
				SceneTreeTween tween = base.CreateTween();
				SceneTreeTween tween2 = base.CreateTween();
				SceneTreeTween tween3 = base.CreateTween();

				_hua.Scale = new Vector2(0.7f,0.7f);
				_hua.GlobalPosition = _source_position;
				_hua.Visible = true;
				
				// _sn always holds the most recently spawned node, and that is the one
				// CompleteCallBack prints.
				_sn = _SpriteNodeScene.Instance() as SpriteNode;
				this._spritenoderoot.AddChild(_sn);
				_sn.SetMyIdentity(_n);
				_sn.GlobalPosition = _source_position;

				
				tween.TweenProperty(_sn, "global_position" ,new Vector2(360,640),0.4f);
				tween2.TweenProperty(_sn, "scale" ,new Vector2(1.1f,1.1f),0.4f);
				tween3.TweenProperty(_hua, "global_position" , new Vector2(360,640),0.4f);

				tween.TweenProperty(_sn,"global_position",MilestonePosition[_n],0.3f).SetDelay(1f);
				tween2.TweenProperty(_sn,"scale",new Vector2(0.378f,0.378f),0.3f).SetDelay(1f);
				tween3.TweenCallback(this,"huacallback").SetDelay(1f);

				tween.TweenCallback(this,"CompleteCallBack" , new Godot.Collections.Array(_n));
			


				_hua_runing = true;
				
				rs = true;
			}
		}
		 	
		return rs;
	}
	void CompleteCallBack(int _n)
	{
		GD.Print("complet: sn position:" , _sn.GlobalPosition);
		
		_gc.EmitSignal("CustomSignal_Milestone_completed" ,_n);
	
	}
	void huacallback()
	{
		_hua_runing = false;
		_hua.Visible = false;
	}
	bool IsAllCompleted()
	{
		bool rp = true;
		foreach(int _key in MilestoneDict.Keys)
		{
			if (MilestoneDict[_key]==false)
			{
				rp = false;
			}
		}
		return rp;
	}
	public override void _Process(float delta)
	{
		// Rotation is added per frame, so the spin speed follows the frame rate.
		if(_hua_runing)
			this._hua.RotationDegrees +=4;

		// isLoadNewShader stops the shader from being rebuilt on every frame once all milestones
		// are done.
		if(!isLoadNewShader && IsAllCompleted())
		{
			this.LoadShader();


			isLoadNewShader = true; 
		}
	}
	public void LoadShader()
	{
		string codes = @"shader_type canvas_item;

// The color that flashes when highlighting the sprite
uniform vec4 highlight_color : hint_color = vec4(1.0, 1.0, 1.0, 1.0);

// Used to control the time between flashes
uniform float frequency : hint_range(0.0, 25.0) = 0.35;

// Speed of each flash
uniform float highlight_speed : hint_range(0.0, 25.0) = 6.0;

// How much area each flash covers (width)
uniform float highlight_width : hint_range(0.0, 50.0) = 15.0;

void fragment( )
{
	vec4 input_color = texture(TEXTURE, UV);
	float width = 0.001 * frequency * highlight_width / 2.0;
	
	// can play with + or - sign for each UV
	// to control which direction the highlight moves
	// ex. -UV.x - UV.y makes the highlight go from
	// top left to bottom right
	float value = floor(sin(frequency * ((UV.x - UV.y) + TIME * highlight_speed)) + width);
	
	// used to control when to use input color vs highlight color
	float highlight = value > 0.5? 1.0: 0.0;
	vec3 new_color = input_color.rgb * (1.0 - highlight) + highlight_color.rgb * highlight;
	COLOR = vec4(new_color, input_color.a);
}";
			Shader shaderCode = new Shader();
			shaderCode.Code = codes;
			var shaderMaterial = new ShaderMaterial();
			shaderMaterial.Shader = shaderCode;

			

			// Every child of spritenoderoot must be a SpriteNode or the cast throws; all of them
			// share the one ShaderMaterial.
			foreach (SpriteNode node in this._spritenoderoot.GetChildren())
			{
				node.Material = shaderMaterial;
			}
	}
}
