/*
 * Plays a shatter effect on a sprite. It cuts the 100x100 top-left area of a fixed texture into 16
 * child tiles of 25x25, pushes each one outward from the centre and shrinks it, then frees the
 * whole node. _Ready must run before StartEffect, because _Ready creates the Position2D that is
 * used as the centre point.
 */
using Godot;

public class breakEffect : Sprite
{
    Godot.Position2D _center_position;

    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        this._center_position = new Position2D();
    }

    public void StartEffect()
    {
        this._center_position.Position = new Vector2(this.Position.x + 45, this.Position.y + 45);

        CreateSheetSprite();

    }

    Sprite CreateSprite()
    {
        var spr = new Sprite();
        spr.Texture = GD.Load("res://assets/v2/shaowv2.png") as Godot.Texture;
        return spr;
    }

    void CreateSheetSprite()
    {
        var offset = new Vector2(-50,-50);
        // The centre works out to (-5,-5) in local space. The first tile's centre is (-38,-38), so
        // its direction is about (-0.71,-0.71) and it moves about 35 px on each axis.
        Godot.Vector2 middle_center_pos = offset + new Vector2(45,45);
        _center_position.Position =  middle_center_pos;
        var tween = this.CreateTween();//新god版本目前取消了parallel方法，所以用createTween()代替new Tween();
        tween.SetParallel();//用这种方式设置平行多动画

        var tween2 = this.CreateTween();
        tween2.SetParallel();

        // Steps of 25 over 0..75 give 4 rows by 4 columns.
        for (int y = 0; y < 100; y += 25)
        {
            for (int x = 0; x < 100; x += 25)
            {
                var spr = CreateSprite();//实例化一个sprite
                this.AddChild(spr);//添加子节点
                var vec2 = new Vector2(offset.x + x, offset.y + y);//先记录下对应的vector
                spr.Position = vec2 + new Vector2(12,12);//位置计算
                
                // The region rect uses texture pixels, so tile (x,y) shows exactly the 25x25 patch
                // that sits under its position.
                spr.RegionEnabled = true;//这个参数必须打开才能设置region的效果
                
                //切割的vector2对应的是texture的x和y坐标
                spr.RegionRect =  new Rect2(
                                    new Vector2(x,y),
                                    new Vector2(25,25)
                                    );// 这个region_rect参数是Rect2的数据模型
                var dir = this._center_position.Position.DirectionTo(spr.Position);
                tween.TweenProperty(spr, "position", spr.Position + (dir * 50), 0.4f).SetDelay(0.1f);
                // The shrink ends at 0.4 s, before the 0.5 s move, so the tiles are nearly
                // invisible when they stop.
                tween2.TweenProperty(spr, "scale", new Vector2(0.01f,0.01f), 0.3f).SetDelay(0.1f);
            }
        }

        // Turning off parallel mode makes the callback wait until every move tweener has finished,
        // so the node is freed only after the movement ends.
        tween.SetParallel(false);
        tween.TweenCallback(this, "tween_done");
        

    }

    void tween_done()
    {
        this.QueueFree();
    }
}
