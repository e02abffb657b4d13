using Godot;

/// <summary>
/// Displays combo feedback. SetCombo shows "+N连", enlarges the label by 0.1 per combo, and has the
/// Tween child bounce it to the given position. When that tween finishes, a one-second countdown in
/// _Process returns the label to scale 1 and x = -120. SetComboAAA runs a one-shot star burst plus
/// a second label, and hides both after a delay. The comboAAAisDisplay flag stops the burst from
/// restarting while it is showing, though the label text still updates.
/// </summary>
public class comboinstance : Node2D
{
    Vector2 _last_vec =Vector2.Zero;

    Label _combotext;
    float _backcount = 1f;
    bool _is_back = false;

    Tween _Tween;
    Position2D _p2d;
    globalconfig _gc;
    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        this._combotext = GetNode("Label") as Label;
        this._Tween = GetNode("Tween") as Tween;
        this._p2d = GetNode("Position2D") as Position2D;

        

    }

    public void SetCombo(int num,Vector2 pos)
    {
        if(_is_back)
        {
            // Cancels a pending reset so a countdown from an earlier combo cannot snap the label
            // back while the new animation runs.
            _is_back = false;
            
        }
        _combotext.Text = $"+{num}连";
        _combotext.Visible = true;
        // For example, num = 5 gives a scale of 1.5.
        _combotext.RectScale = new Vector2(1,1)+ new Vector2(num*0.1f,num*0.1f);
        //增加放大的连击算法

        _combotext.RectGlobalPosition = new Vector2(_combotext.RectGlobalPosition.x,  pos.y);//posy只需要设定y

        // The y value already matches pos, so in practice the tween only moves the label
        // horizontally, over 0.2 s.
        _Tween.InterpolateProperty(_combotext,"rect_global_position",_combotext.RectGlobalPosition,pos,0.2f,Tween.TransitionType.Bounce,Tween.EaseType.In);
        _Tween.Start();

    }


    bool comboAAAisDisplay = false;
    public void SetComboAAA(int _v)
    {
        if(!comboAAAisDisplay)
        {
            comboAAAisDisplay = true;
            
            Node2D star = this.GetNode("star") as Node2D;
            //星星移动到这个位置，然效果播放响动
            var tween = this.CreateTween();
            // The tween is sequential, so the stars animate one after another at 0.1 s each.
            foreach (Sprite  s in star.GetChildren())
            {
                //交换origin_pos
                Godot.Vector2 tp = s.GlobalPosition;//copy
                // Each star starts at the Position2D and tweens back to its saved layout position,
                // so its layout is restored when the burst ends.
                s.GlobalPosition = this._p2d.GlobalPosition;
                s.Visible = true;// 因为origin_node的visible设置为false所以，parent不显示，所以需要单独开
                tween.TweenProperty(s,"global_position",tp,0.1f)
                .SetTrans(Godot.Tween.TransitionType.Bounce)
                .SetEase(Godot.Tween.EaseType.Out);
            }

             // The display lasts the number of stars times 0.1 s, plus 2.1 s, before the callback
             // hides everything and clears the guard.
             tween.TweenInterval(2.1f);//间隔2.1秒，不然消失的过快
             tween.TweenCallback(this, "callback_comboAAA");// 调用回调

        }

        Label _comboAAA = this.GetNode("Position2D/Label") as Label;
        _comboAAA.Visible = true;
        _comboAAA.Text = $"{_v}连";
        
        
    }

    void callback_comboAAA()
    {
        comboAAAisDisplay = false;
        Node2D star = this.GetNode("star") as Node2D;
        foreach(Sprite s in star.GetChildren())
        {
            s.Visible = false;
        }
        Label _comboAAA = this.GetNode("Position2D/Label") as Label;
        _comboAAA.Visible = false;
    }
    

    // Called every frame. 'delta' is the elapsed time since the previous frame.
    public override void _Process(float delta)
    {
        if(_is_back)
        {
            // _backcount is set to 1 by the tween-completed handler, so the reset happens about
            // one second after the bounce ends.
            if(_backcount > 0)
            {
                _backcount -= delta;
            }
            else
            {
                _is_back = false;
                //synchronization parameter
                _combotext.RectScale = new Vector2(1,1);
                _combotext.RectGlobalPosition = new Vector2(-120,_combotext.RectGlobalPosition.y);
            }
        }
    }

    private void _on_Tween_tween_all_completed()
    {
        _backcount = 1;
        _is_back = true;
    }
}
