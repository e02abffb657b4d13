/*
 * Animates two randomised zig-zag lines from the fixed point (546,1154) toward a target and then
 * frees itself. shandian builds both paths with GetShandianPath, which also places the static
 * JINGTAISHANDIAN sprite between the two ends. _Process grows each Line2D by one point per frame
 * and, once its path is used up, drops its oldest point per frame. When both lines are empty, the
 * global config emits CustomSignal_shandian_completed with the target cell and the node is queued
 * for deletion.
 */
using Godot;
using System;
using System.Collections.Generic;

public class test : Node2D
{
	Sprite _sp1;
	Sprite _sp2;
	Line2D _line2d1;
	Line2D _line2d2;

	List<Vector2> _data1;
	bool _IsStart1;

		List<Vector2> _data2;
	bool _IsStart2;

	globalconfig _gc;
	public override void _Ready()
	{
		_gc = GetTree().Root.GetNode("/root/Globalconfig") as globalconfig;

		_sp1 = GetNode("2") as Sprite;
		_sp2 = GetNode("4") as Sprite;

		_line2d1 = new Line2D();
		AddChild(_line2d1);
		_line2d1.DefaultColor = new Color("#FFFFFF");
		_line2d1.Texture = GD.Load("res://assets/sd3v2.png") as Texture;
		_line2d1.TextureMode = Line2D.LineTextureMode.Stretch;
		_line2d1.Width = 10;

		_line2d2 = new Line2D();
		AddChild(_line2d2);
		_line2d2.DefaultColor = new Color("#FFFFFF");
		_line2d2.Texture = GD.Load("res://assets/guide.png") as Texture;
		_line2d2.TextureMode = Line2D.LineTextureMode.Stretch;
		_line2d2.Width = 6;

	}
	bool _global_start;
	Vector2 _target_cell = Vector2.Zero;
	/// <summary>
	/// The two paths come from separate calls, so their random offsets differ.
	/// </summary>
	public void shandian(Vector2 _target , Vector2 _target_cell)
	{
		
		Vector2 t = new Vector2(546,1154);

		this._target_cell = _target_cell;

		this._data1 = GetShandianPath(t,_target);
		_IsStart1 = true;

		this._data2 = GetShandianPath(t,_target);
		_IsStart2 = true;
		
		_global_start = true;
		
	}
	/// <summary>
	/// With a 25-point path, frames 1 to 25 add points, frames 26 to 50 remove them, and frame 51
	/// finds the line empty and stops it.
	/// </summary>
	void SyncAttributeStatus1()
	{
		if(_IsStart1)
		{
			if(_data1.Count > 0)
			{
				_line2d1.AddPoint(_data1[0],-1);
				_data1.RemoveRange(0,1);
			}
			else
			{
				if(_line2d1.Points.Length == 0)
				{
					_IsStart1 = false;
				}
				else
				{
					_line2d1.RemovePoint(0);
				}
			}
		}
	}
	void SyncAttributeStatus2()
	{
		if(_IsStart2)
		{
			if(_data2.Count > 0)
			{
				_line2d2.AddPoint(_data2[0],-1);
				_data2.RemoveRange(0,1);
			}
			else
			{
				if(_line2d2.Points.Length == 0)
				{
					_IsStart2 = false;
				}
				else
				{
					_line2d2.RemovePoint(0);
				}
			}
		}
	}
    public override void _Process(float delta)
    {
        if(_global_start)
		{
			SyncAttributeStatus1();
			SyncAttributeStatus2();
			if(!_IsStart1 && !_IsStart2)
			{
				_global_start = false;
				

				_gc.EmitSignal("CustomSignal_shandian_completed",_target_cell);

				QueueFree();
			}
		}
    }
	
	void SetStaticShandian(Vector2 start , Vector2 end)
	{
		Vector2 tv = new Vector2((start.x+end.x) /2 ,(start.y+end.y) / 2);

		(GetNode("JINGTAISHANDIAN") as Sprite).GlobalPosition = tv;

		double angleDegrees = GetAngle(start , end);

		(GetNode("JINGTAISHANDIAN") as Sprite).RotationDegrees = (float)angleDegrees +90;

		// The sprite's height scales with distance divided by 757. For example, start (0,0) and
		// end (0,757) give scale y 1, midpoint (0,378.5) and rotation 180.
		float dist = start.DistanceTo(end) / 757;

		(GetNode("JINGTAISHANDIAN") as Sprite).Scale = new Vector2(1,dist);

	}


	List<Vector2> GetShandianPath(Vector2 start , Vector2 end)
	{
		SetStaticShandian(start , end);
		List<Vector2> result = new List<Vector2>();
		double x1 = start.x , y1 = start.y;
		double x2 = end.x , y2 = end.y;
		// 计算起点和终点之间的距离
		double distance = System.Math.Sqrt(System.Math.Pow(x2 - x1, 2) + System.Math.Pow(y2 - y1, 2));

		// 计算单位方向向量
		double dx = (x2 - x1) / distance;
		double dy = (y2 - y1) / distance;

		double[,] points = new double[,]{
			{0,0},
			{0,0},
			{0,0},
			{0,0}
		};


		// Anchors sit at 1/5 to 4/5 of the way, e.g. start (0,0) and end (100,0) give x values 20,
		// 40, 60 and 80. A target equal to the start makes distance 0 and the points NaN.
		for (int i = 0;i<4;i++)
		{
			double ws = ( i+ 1)/5.0;
			points[i , 0] = x1 + dx * distance * ws;
			points[i , 1] = y1 + dy * distance * ws;
		
		}
			
		

		

		double angleDegrees = GetAngle(start , end);

		// The start plus the four anchors each add five points, 25 in all.
		result.AddRange(GetVectorListByVector2(start, angleDegrees));


		for (int i = 0;i<4;i++)
		{
			
			Vector2 t = new Vector2((float)points[i , 0] , (float)points[i , 1]);
			result.AddRange(GetVectorListByVector2(t, angleDegrees));
		}


		

		return result;
	}

	List<Vector2> GetVectorListByVector2(Vector2 source_vec , double angleDegrees)
	{
		List<Vector2 > result = new List<Vector2>();

		// The first step only serves as a base, so the five stored points are steps two to six of
		// the chain.
		Vector2 t = AroundFor(source_vec , (float)angleDegrees);


		for(int i = 0;i<5;i++)
		{
			t = AroundFor(t , (float)angleDegrees);
			result.Add(t);
		}



		return result;
	}

	Vector2 AroundFor(Vector2 _source , float _current_angle_degrees)
	{
		double x0 = _source.x;
		double y0 = _source.y;
		double radius = 20;
		Random r = new Random(Guid.NewGuid().GetHashCode());
		// Each step moves 20 px along the start-to-end heading, turned by a random -30 to 29
		// degrees.
		double angle = (_current_angle_degrees + r.Next(-30,30)) * Math.PI / 180;
		double x = x0 + radius * Math.Cos(angle);
		double y = y0 + radius * Math.Sin(angle);

		return new Vector2((float)x , (float)y);
	}

	double GetAngle(Vector2 _s , Vector2 _t)
	{
		double x0 = _s.x , y0 = _s.y;
		double x1 = _t.x, y1 = _t.y;
		// Atan2 returns -180 to 180 and negatives get 360 added. For example, (546,1154) to
		// (546,154) gives -90, which is returned as 270.
		double angle = Math.Atan2(y1 - y0, x1 - x0) * 180.0 / Math.PI;
		if (angle < 0)
		{
			angle += 360;
		}
		return angle;
	}
}
