/*
 * Drives the start screen. On ready it instances a save-data scene without adding it to the tree,
 * calls its initdata, and reads whether privacy was accepted and whether a save exists, then
 * enables Start and Resume to match. Toggling the agreement checkbox stores the new state and
 * gates the buttons again. The privacy panel and the buttons-plus-logo group swap visibility.
 * Start and Resume both load the same main scene, but Resume first sets the shared _from_resume
 * flag on the global config node.
 */
using Godot;

public class HomeScene : Node2D
{
    private Sprite _privacy_control_node;//界面控制
    private globalconfig _gc;

    private CheckBox _agreement_checkbox;
    private TextureButton _startgame_button;
    private TextureButton _resumegame_button;
    SaveDataToLocal _data;
    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        var _DataScene = GD.Load("res://scenes/SaveDataToLocal.tscn") as PackedScene;//<转型数据包加载
        //转型实例化节点
        _data = _DataScene.Instance() as SaveDataToLocal;//<将数据包中的项目实例化成对象
        // Called by hand because the instance never enters the tree, so its own _Ready is not run
        // for it.
        _data.initdata();


        _startgame_button = GetNode("Buttons/StartGameTextureButton") as TextureButton;
        _resumegame_button = GetNode("Buttons/ResumeTextureButton") as TextureButton;
        _agreement_checkbox = GetNode("Buttons/AgreementBoxContainer/AgreementCheckBox") as CheckBox;
        _gc = GetNode("/root/Globalconfig") as globalconfig;
        _privacy_control_node = GetNode("Privacy/controlnode") as Sprite;


        _privacy_control_node.Visible = false;

//适配长屏手机问题
        var vec2 = GetViewport().GetVisibleRect().Size;//这个是手机的分辨率，例如2400
         // Shifts the layout for screens taller than the 1280 design height. For a 2400 high
         // viewport the offset is 1120, so the buttons move down 1120 and the privacy panel moves
         // down 280. A shorter screen gives a negative offset and moves both up.
         var t_offset =   vec2.y - 1280;
         (this.GetNode("Buttons") as Node2D).GlobalPosition += new Vector2(0,t_offset);
         this._privacy_control_node.GlobalPosition += new Vector2(0,t_offset/2/2);

        // When privacy is not yet accepted, no button state is changed here, so the scene's own
        // settings stand.
        if(_data.IsAgreePrivacy())
        {
            _agreement_checkbox.Pressed = true;
            if(_data.GetResumeStatus())//有存档
            {
                _resumegame_button.Disabled = false;
            }
            _startgame_button.Disabled = false;
        }
    }

    private void _on_AgreementCheckBox_pressed()
    {
        // Pressed already holds the new state, so the stored value and the gating below both
        // follow the checkbox.
        _data.SetAgreePrivacy(_agreement_checkbox.Pressed);
        if(!_agreement_checkbox.Pressed) 
        {
            // Resume is disabled even when a save exists, because it is only offered while the
            // agreement is accepted.
            _resumegame_button.Disabled = true;
            _startgame_button.Disabled = true;
        }
        else
        {
            if(_data.GetResumeStatus())//有存档
            {
                _resumegame_button.Disabled = false;
            }
            _startgame_button.Disabled = false;
        }

    }

    private void _on_ShowPrivacyButton_pressed()
    {
        
        (this.GetNode("Buttons") as Node2D).Visible = false;
        (this.GetNode("Logov2") as Sprite).Visible = false;

        _privacy_control_node.Visible = true;

        

    }
    private void _on_IKnowButton_pressed()
    {
        
        (this.GetNode("Buttons") as Node2D).Visible = true;
        (this.GetNode("Logov2") as Sprite).Visible = true;

        _privacy_control_node.Visible = false;


        

    }

    private void _on_StartGameTextureButton_pressed()
    {
        GetTree().ChangeScene("res://scenes/MainScene.tscn");
    }
    private void _on_ResumeTextureButton_pressed()
    {
        _gc._from_resume = true;
        GetTree().ChangeScene("res://scenes/MainScene.tscn");
    }

}
