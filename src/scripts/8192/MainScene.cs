/*
 * Runs a falling-tile merge game on a 5-by-5 grid. A dealt card creeps down from above the board,
 * the player swipes it sideways, and on release it drops; equal neighbours then merge into it,
 * gaps close, and merging repeats until nothing matches. _Cell2SpriteNode holds the board state
 * that every step shares, and a set of boolean flags orders _Process, _Input and the tween
 * callbacks. The cycle runs DealingCards, then DropDownAction and DropDownCompletedCallBack, then
 * MergeSquare, then DropSquareV2 and DropSquareCompletedCallBack, back to MergeSquare, and ends in
 * a new deal or a milestone pause. Merges feed two gift counters through flying coins; the gifts
 * shuffle or remove tiles, and rewarded ads refill gifts or clear space after game over.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public class MainScene : Node2D
{
    /// <summary>
    /// Every board cell, columns 1..5 by rows 4..8, filled by StartGame; IsAllowClick uses it to
    /// test whether a press lands on the board.
    /// </summary>
    List<Vector2> _total_cell = new List<Vector2>();
    /// <summary>
    /// Card values a new card may take. It starts as 2..32 in _Ready, DealingCards appends higher
    /// values as _xiaochuduoshao grows, and nandu picks from it by index.
    /// </summary>
    List<int> _total_cards = new List<int>();
    /// <summary>
    /// Anchor of the current swipe; Vector2.Zero means no press is active, and the anchor moves to
    /// the pointer each time a column step fires.
    /// </summary>
    Vector2 _FirstClickPosition;
    /// <summary>
    /// Inclusive lower corner of the board in tile-map cells (column 1, row 4); rows above row 4
    /// hold the spawning card, and a tile keyed there means game over.
    /// </summary>
    Vector2 map_min = new Vector2(1,4);
    /// <summary>
    /// Inclusive upper corner (column 5, row 8), so the board has 5 columns and 5 rows.
    /// </summary>
    Vector2 map_max = new Vector2(5,8);
    /// <summary>
    /// Added to MapToWorld results to place a tile sprite inside its cell; the guide is positioned
    /// without it.
    /// </summary>
    Vector2 _tilemap_offset = new Vector2(19,78);
       TileMap _tilemap;
    Node2D _SpriteNodeRoot;
    Sprite _guide;
    /// <summary>
    /// Gates dealing, input and merging. It is cleared during milestone pauses, gift animations, ad
    /// offers and game over.
    /// </summary>
    bool _IsStartGame=false;
    /// <summary>
    /// Set while the dealt card creeps down in _Process.
    /// </summary>
    bool _IsSlowDroping =false;
    /// <summary>
    /// Set from the start of a fast drop until the landed card is registered, and blocks input
    /// meanwhile.
    /// </summary>
    bool _IsDroping = false;
    /// <summary>
    /// Set while a merge animation and the column compaction after it run.
    /// </summary>
    bool _IsMergeing = false;
    /// <summary>
    /// Board state that maps each occupied cell to its tile. Merges, drops, shuffles, saves and
    /// game-over checks all read or rewrite it, and a tile's key is the cell it is animated to.
    /// </summary>
    Dictionary<Vector2,SpriteNode> _Cell2SpriteNode = new Dictionary<Vector2, SpriteNode>();
    bool _IsPressed =false;
    bool _IsMoveingLeftRight = false;
    PackedScene _SpriteNodeScene;
    /// <summary>
    /// The card being dealt or dropped. After it lands it stays the merge centre, so MergeSquare
    /// keeps testing the neighbours of its MyCell through every chained merge.
    /// </summary>
    SpriteNode _CurrentSpriteNode;
    Tween _MoveingTween;
    Tween _DropingTween;
    List<Vector2> _all_direction = new List<Vector2>();
    /// <summary>
    /// Request flag, set when a card lands or gaps close; _Process clears it and runs MergeSquare.
    /// </summary>
    bool _IsStartFinding = false;
    Tween _mergesquaretween;
    /// <summary>
    /// Merges since the current card landed. DropDownCompletedCallBack resets it, and it sizes the
    /// coin rewards and combos.
    /// </summary>
    int _NumberOfSuccessiveMerges ;
    AudioStreamPlayer2D _audio_leftrightmoveing;
    AudioStreamPlayer2D _audio_button_pressed;

    AudioStreamPlayer2D _audio_merge;
    AudioStreamPlayer2D _audio_dropdown;

    AnimationPlayer _AnimationPlayer;
    Node2D _gift;
    

    comboinstance _combo;
    Node2D _CoinNodeRoot;
    globalconfig _gc;
     PackedScene _shandianScene;
    Node2D _shandianNodeRoot;

    /// <summary>
    /// Lightning effects still running; each completion signal decrements it, and the last one
    /// resumes play.
    /// </summary>
    int _shandian_total_count;
        PackedScene _breakeffectscene;
        /// <summary>
        /// Set after lightning finishes, so the follow-up MergeSquare can skip dealing when a card
        /// is already slow dropping.
        /// </summary>
        bool _last_shandian;
        AudioStreamPlayer2D _audio_sound_broken;
    SaveDataToLocal _data;
    Milestone _Milestone ;
    /// <summary>
    /// Set by the ad resume, so the next DealingCards keeps the previous current card; the next
    /// no-merge MergeSquare clears it.
    /// </summary>
    bool _last_gameover;
    /// <summary>
    /// Count of completed merges. It drives the level label, the added card values and the jiuhuo
    /// choice in DealingCards, and it is saved with the tiles.
    /// </summary>
    int _xiaochuduoshao ;
    TapAdScene _othersdk_tapsdk;
    /// <summary>
    /// True only between a reward-ad cached callback and the next reload; it gates the
    /// resume-for-ad button.
    /// </summary>
    bool _AllowShowAD = false;
    /// <summary>
    /// Together with the two flags below, records which reward the next CallbackRewardOn grants;
    /// each is set just before its ad is shown.
    /// </summary>
    bool _AD_RESUME =false ;
    bool _AD_SHANDIAN = false;
    bool _AD_RANDOM = false;
    Timer _loadadtimer  ;

        /// <summary>
        /// Resolves nodes and scenes, creates the save-data node and connects the global config
        /// signals for lightning completion, milestone completion and reward ads. The card list and
        /// the directions are filled before StartGame, because DealingCards draws from _total_cards
        /// and MergeSquare walks _all_direction.
        /// </summary>
        public override void _Ready()
        {
            _loadadtimer = GetNode<Godot.Timer>("TimerLoadAD");
            _audio_sound_broken = GetNode("sound/broken") as AudioStreamPlayer2D;
            _gc = GetTree().Root.GetNode("/root/Globalconfig") as globalconfig;
            _CoinNodeRoot = GetNode("Contorl/CoinNodeRoot") as Node2D;
            _combo = GetNode("effectnode/comboinstance") as comboinstance;
            _gift= GetNode("GameNode/gift") as Node2D;
            _AnimationPlayer = GetNode("AnimationPlayer") as AnimationPlayer;
            _audio_dropdown = GetNode("sound/dropdown") as AudioStreamPlayer2D;
            _audio_merge = GetNode("sound/merge") as AudioStreamPlayer2D;
            _audio_button_pressed = GetNode("sound/buttonpressed") as AudioStreamPlayer2D;
            _audio_leftrightmoveing = GetNode("sound/leftrightmoveing") as AudioStreamPlayer2D;
            _mergesquaretween = GetNode("mergesquaretween") as Tween;
            _MoveingTween = GetNode("moveingtween") as Tween;
            _DropingTween = GetNode("dropingtween") as Tween;
            _SpriteNodeScene = GD.Load("res://scenes/SpriteNode.tscn") as PackedScene;
            _tilemap = GetNode("Contorl/TileMap") as TileMap;
            _SpriteNodeRoot = GetNode("Contorl/SpriteNodeRoot") as Node2D;
            _guide = GetNode("Contorl/Guide") as Sprite;
            _shandianScene = GD.Load("res://scenes/test.tscn") as PackedScene;
            _shandianNodeRoot = GetNode("effectnode/shandianNodeRoot") as Node2D;
            _breakeffectscene =  GD.Load("res://scenes/breakEffect.tscn") as PackedScene;
            PackedScene _data_scene= GD.Load("res://scenes/SaveDataToLocal.tscn") as PackedScene;
            // The save node is instanced but not added to the tree. initdata runs right away
            // because StartGame reads the sound status and user data from it.
            _data = _data_scene.Instance() as SaveDataToLocal;
            _data.initdata();
            _gc.Connect("CustomSignal_shandian_completed",this,"callback_CustomSignal_shandian_completed");
            _gc.Connect("CustomSignal_Milestone_completed",this,"callback_CustomSignal_Milestone_completed");
            
            PackedScene _packed = GD.Load("res://scenes/Milestone.tscn") as PackedScene;
             _Milestone = _packed.Instance() as Milestone;
            (GetNode("effectnode") as Node2D).AddChild(_Milestone); 
            _othersdk_tapsdk = GetNode("/root/TapAdScene") as TapAdScene;
           _gc.Connect("CustomSignal_AD_RewardADCached",this,"callbackRewardCached");
             _gc.Connect("CustomSignal_AD_RewardADOnReward",this,"CallbackRewardOn");
           
            // Vector2.Up is (0,-1) in Godot, the cell above, because tile-map rows grow downward.
            _all_direction.Add(Vector2.Up);
            _all_direction.Add(Vector2.Down);
            _all_direction.Add(Vector2.Left);
            _all_direction.Add(Vector2.Right);

            _total_cards.Add(2);
            _total_cards.Add(4);
            _total_cards.Add(8);
            _total_cards.Add(16);
            _total_cards.Add(32);
           
           

         FixScreen();
        StartGame();
        GD.Print("from resume:",_gc._from_resume," Milestone:",_Milestone.CurrentWaitComplete());


        }

        /// <summary>
        /// Writes a status line to the testsign2 label.
        /// </summary>
        private void CallbackInterstitialCached()
        {
            
              (GetNode("testsign2") as Label).Text = " -- CallbackInterstitialCached";   
        }

        /// <summary>
        /// Called when a reward ad finishes loading. It enables the ad buttons and stops the retry
        /// timer, so _on_TimerLoadAD_timeout no longer reloads.
        /// </summary>
        private void callbackRewardCached()
        {
            _AllowShowAD = true; 
              (GetNode("testsign") as RichTextLabel).Text = " -- RewardADCached";
              (GetNode("AlarmGift/jixu") as TextureButton).Disabled = false;
            (GetNode("GameNode/title/restartbutton") as TextureButton).Disabled = false;
            (GetNode("GameOver/Gameoverv2/resumeforad") as TextureButton).Disabled = false;
            _loadadtimer.Stop();
            GD.Print("callbackRewardCached --->> ");
        }

        /// <summary>
        /// Retry tick while no reward ad is cached: the ad buttons stay disabled and a load is
        /// requested, on Android only.
        /// </summary>
        private void _on_TimerLoadAD_timeout()
        {
            (GetNode("AlarmGift/jixu") as TextureButton).Disabled = true;
            (GetNode("GameOver/Gameoverv2/resumeforad") as TextureButton).Disabled = true;
            if (globalconfig.IsAndroid())
            {
                GD.Print("_on_TimerLoadAD_timeout");
                _othersdk_tapsdk.LoadReward();
                (GetNode("testsign") as RichTextLabel).AddText(" -- load");
            }    
            
        }
         /// <summary>
         /// Requests the banner, on Android only.
         /// </summary>
         private void _on_TimerShowBanner_timeout()
        {
            GD.Print("_on_TimerShowBanner_timeout");
            if (globalconfig.IsAndroid())
            {
                
                _othersdk_tapsdk.ShowBanner(true);
            }
        }

         /// <summary>
         /// Level is the merge count divided by 25, but at least 1: 20 gives 1, 26 gives 1 and 60
         /// gives 2.
         /// </summary>
         private void updateLevel()
         {
           int _val = 1;
           if (_xiaochuduoshao >25)
           {
             _val =  _xiaochuduoshao / 25; 
           }
             (GetNode("Contorl/Label") as Label).Text = String.Format("LEVEL-{0}",_val); 

         }

         /// <summary>
         /// Shifts the camera up by half of the visible height beyond 1280, plus 50. A view 1480
         /// pixels tall gives y = 100 and a 150-pixel shift.
         /// </summary>
         private void FixScreen()
         {
           
          float  y = (GetViewport().GetVisibleRect().Size.y - 1280) /2 ;
            (GetNode("Camera2D") as Node2D).GlobalPosition -= new Vector2(0,y+50);
             

         }
         //---------------------------------  开始游戏
         private void StartGame(){
            
            // Rebuilds the list of board cells. When resuming, it then recreates each saved tile
            // from the "tiles" map (cell to value) written by SaveGame and restores the merge
            // count before the first card is dealt. _from_resume is cleared, so a later scene
            // reload starts without restoring.
            _total_cell.Clear();

            for (int i = (int)map_min.x; i <= map_max.x ; i++)
            {
                for (int j = (int)map_min.y; j <= map_max.y; j++)
                {
                    _total_cell.Add(new Vector2(i,j));
                }
            }
            
            // The guide sits at the spawn cell (3,2), without the sprite offset.
            _guide.GlobalPosition = _tilemap.MapToWorld(new Vector2(3,2));

            UpdateSound(_data.GetSoundStatus());
            if (_gc._from_resume){
                Godot.Collections.Dictionary d = _data.GetUserData();
                Godot.Collections.Dictionary _tiles = d["tiles"] as Godot.Collections.Dictionary;
                foreach (Vector2 _cell in _tiles.Keys)
                {
                    SpriteNode _node = _SpriteNodeScene.Instance() as SpriteNode;
                    _SpriteNodeRoot.AddChild(_node);
                    _node.SetMyIdentity((int)_tiles[_cell]);
                    _node.MyCell = _cell;
                    _node.GlobalPosition = _tilemap.MapToWorld(_node.MyCell) + _tilemap_offset;
                    _Cell2SpriteNode.Add(_cell, _node);
                }
                _xiaochuduoshao = (int)d["xiaochuduoshao"];
                _gc._from_resume = false;
            }
            // Dealing comes after the restore, so the level-based card values and the jiuhuo check
            // see the restored count.
            DealingCards();
            _IsStartGame = true;
         }
         /// <summary>
         /// Resumes play after a milestone pause, which MergeSquare starts when SetComplete returns
         /// true.
         /// </summary>
         private void callback_CustomSignal_Milestone_completed(int _n){
             _IsStartGame = true;
             DealingCards(); 
             GD.Print("callback_CustomSignal_Milestone_completed , ",_n);
         }

         /// <summary>
         /// Runs once per lightning effect. It spawns a break effect at the cell and frees and
         /// unregisters the cell's tile. When the last effect finishes, it restores play and
         /// compacts the columns; that compaction ends in MergeSquare, which reads _last_shandian
         /// to decide about dealing.
         /// </summary>
         private void callback_CustomSignal_shandian_completed(Vector2 _completed_cell){

            GD.Print("callback_CustomSignal_shandian_completed",_completed_cell);

            breakEffect _bEffect = _breakeffectscene.Instance() as breakEffect;
            _shandianNodeRoot.AddChild(_bEffect);
            _bEffect.GlobalPosition = _tilemap.MapToWorld(_completed_cell) + _tilemap_offset;

            if (_data.GetSoundStatus() == globalconfig.sound_on ){
          _audio_sound_broken.Playing = true;    
            }
            

            // Indexing a cell missing from the map would throw; the button handler removes
            // duplicate targets before starting the effects.
            _Cell2SpriteNode[_completed_cell].QueueFree();
            _Cell2SpriteNode.Remove(_completed_cell);
            _bEffect.StartEffect();

            _shandian_total_count -=1;
            if (_shandian_total_count < 1 ){
                GD.Print("all shandian completed");
                UpdateGiftStatus();
                
                
            // start
            _IsStartGame = true;
            _last_shandian = true;
           
            DropSquareV2();    
            }
         }

         /// <summary>
         /// The normal texture shows the current sound state and the pressed texture shows the
         /// other one.
         /// </summary>
         private void UpdateSound(int _sound_status){
          Texture _soundon= GD.Load("res://assets/v2/sound-onv2.png") as Texture;
          Texture _soundoff= GD.Load("res://assets/v2/sound-offv2.png") as Texture;

          if (_sound_status == globalconfig.sound_on){ 
          (GetNode("GameNode/title/morebutton") as TextureButton).TextureNormal = _soundon ;
          (GetNode("GameNode/title/morebutton") as TextureButton).TexturePressed = _soundoff ;

          }else{
          (GetNode("GameNode/title/morebutton") as TextureButton).TextureNormal = _soundoff ;
          (GetNode("GameNode/title/morebutton") as TextureButton).TexturePressed = _soundon ;
          }

         }
         
         
         
         
         /// <summary>
         /// Grows the lightning progress bar's maximum by add_num.
         /// </summary>
         private void UpdateGiftshandianMaxValue(int add_num){
             TextureProgress _pg = GetNode("GameNode/gift/Shandian/TextureProgress") as TextureProgress;
             
             _pg.MaxValue = _pg.MaxValue + add_num;
             
             
         }
         /// <summary>
         /// Seeds a fresh Random from a new Guid on each call and returns an index into
         /// _total_cards, from 0 to Count-1.
         /// </summary>
         int GetRandomOfRange(){
                Random r = new Random(Guid.NewGuid().GetHashCode());
                
                return r.Next(0,_total_cards.Count);
         }

         /// <summary>
         /// Returns an integer in [-max_num, max_num); for 65 that is -65..64.
         /// </summary>
         int GetRandomOfRange(int max_num){
                Random r = new Random(Guid.NewGuid().GetHashCode());
                
                return  r.Next(-max_num, max_num);
         }

         //*************  发牌

         private void DealingCards(){
             // Spawns the next card at cell (3,2) above the board, starts its slow drop and then
             // saves. The debug prints list the board and the card values first.
             GD.Print("---------DealingCards --------- debug1 ");
                 foreach (Vector2 i in _Cell2SpriteNode.Keys)
                {
                    GD.Print("cell:",i," spritenode",_Cell2SpriteNode[i].GetMyIdentity());
                }

               foreach (int i in _total_cards )
                {
                    GD.Print("cards:",i);
                }

              GD.Print("---------DealingCards --------- debug2");

             SpriteNode _node = _SpriteNodeScene.Instance() as SpriteNode;

             int _nandu = globalconfig.nandu_random;
             // Card thresholds: when the quotient _xiaochuduoshao/25 equals 12, 26, 40 or 55, the
             // value 64, 128, 256 or 512 is added once. For example, 310 gives 12 and adds 64.
             if (_xiaochuduoshao > 25){
                 if( _xiaochuduoshao/25 == 12 ){
                     if (_total_cards.Contains(64)== false)
                         _total_cards.Add(64);
                 }
             else if(_xiaochuduoshao/25 == 26 ){
                     if (_total_cards.Contains(128)== false)
                         _total_cards.Add(128);
             }
             else if(_xiaochuduoshao/25 == 40 ){
                    if (_total_cards.Contains(256)== false)
                         _total_cards.Add(256);
             }
             else if(_xiaochuduoshao/25 == 55 ){
                     if (_total_cards.Contains(512)== false)
                         _total_cards.Add(512);
             }
                 
                 // Above quotient 12, a board with more than 20 of its 25 cells filled switches to
                 // nandu_jiuhuo, which prefers a value already on top of some column.
                 if (_xiaochuduoshao/25 > 12 ){

                       if ( _Cell2SpriteNode.Count > 20){
                         _nandu = globalconfig.nandu_jiuhuo;
                     }else{
                          _nandu = globalconfig.nandu_random;
                     }
                 }

                 
             }
                _SpriteNodeRoot.AddChild(_node);
              _node.SetMyIdentity(nandu(_nandu));
              _node.MyCell = new Vector2(3,2);
              _node.GlobalPosition = _tilemap.MapToWorld(_node.MyCell) + _tilemap_offset;
               // The previous current card is freed only when it never entered the board map, and
               // not right after an ad resume.
               if (IsInstanceValid(_CurrentSpriteNode)&&_last_gameover == false){ 
                 if (_Cell2SpriteNode.Values.ToList().Contains(_CurrentSpriteNode)== false){
                 _CurrentSpriteNode.QueueFree();
                 }
              }
              
              _CurrentSpriteNode = _node;
             _guide.GlobalPosition = _tilemap.MapToWorld(_node.MyCell);

             // Starting the slow drop hands control of the card to _Process.
             _IsSlowDroping =true;
             // Saving here captures the board as it stands each time a card is dealt.
             SaveGame();
         }
         /// <summary>
         /// Writes cell-to-value pairs and the merge count for StartGame to restore, and marks a
         /// resume as available; SetGameOver clears that mark.
         /// </summary>
         private void SaveGame(){
             Godot.Collections.Dictionary _tiles = new Godot.Collections.Dictionary();
             foreach (Vector2 i in _Cell2SpriteNode.Keys)
             {
                 _tiles.Add(i, _Cell2SpriteNode[i].GetMyIdentity());
             }
             Godot.Collections.Dictionary d = new Godot.Collections.Dictionary();
             d.Add("tiles", _tiles);
             d.Add("xiaochuduoshao", _xiaochuduoshao);
             _data.SaveUserData(d);
             _data.SetResumeStatus(true);
         }
         /// <summary>
         /// For each column, scans from row 4 downward, takes the value of the first tile found and
         /// then removes duplicates; empty columns add nothing. Columns 1 and 3 topped by 8 and
         /// column 2 topped by 2 give [8, 2].
         /// </summary>
         private List<int> all_column_tops(){
            List<int> _list = new List<int>();
            for (int i = (int)map_min.x; i <= map_max.x; i++)
            {
                for (int j = (int)map_min.y; j <= map_max.y; j++)
                {
                    Vector2 _vector = new Vector2(i,j);
                    if (_Cell2SpriteNode.ContainsKey(_vector)){
                        _list.Add(_Cell2SpriteNode[_vector].GetMyIdentity());
                        break;
                    }
                }
            }

            return _list.Distinct().ToList();
         }
         /// <summary>
         /// Draws a random card. Under nandu_jiuhuo it walks a shuffled copy of _total_cards and
         /// keeps the last card that matches a column top, so with tops {8, 2} the result is 8 or 2
         /// depending on the shuffle. With no match, the random draw stands.
         /// </summary>
         private int nandu(int _nandu){
             int _ret = _total_cards[GetRandomOfRange()];
             Random _r = new Random(Guid.NewGuid().GetHashCode());
             if (_nandu ==globalconfig.nandu_jiuhuo ){
                 GD.Print("ret nandu_jiuhuo:",_ret);
                List<int> _orderlist = _total_cards.OrderBy(x => Guid.NewGuid()).ToList();
                List<int> _column_tops = all_column_tops();
                foreach (int _card in _orderlist)
                {
                    if (_column_tops.Contains(_card)){
                        _ret = _card;

                    }
                }
             }
             return _ret;
         }


       //******************向下移动一格，然后停下来

       private bool CanWeStillLowerIt(){
        // Probes 40 pixels below the card. Lowering stops when that point maps to an occupied cell
        // or to the bottom row 8, and DropDownAction then finishes the fall.
        bool _ret = true;
        Vector2 _nextdropvector2 = _CurrentSpriteNode.GlobalPosition + new Vector2(0,40);
        Vector2 _nextcell = _tilemap.WorldToMap(_nextdropvector2);
        if (_Cell2SpriteNode.ContainsKey(_nextcell)){
            _ret = false;
        }else if(_nextcell.y == map_max.y){
            _ret = false;
        }
        return _ret;

       }

       private void _on_TimerUpdateLevel_timeout()
       {
            updateLevel();
       }

        /// <summary>
        /// A slow-dropping card moves down 0.1 pixel per frame; once CanWeStillLowerIt fails, it
        /// drops at once. The merge search runs only when requested and no merge animation is
        /// active, and the request flag is cleared first, so MergeSquare runs once per request.
        /// </summary>
        public override void _Process(float delta)
        {
            if (_IsStartGame && _IsSlowDroping){
            if (CanWeStillLowerIt()){
                _CurrentSpriteNode.GlobalPosition += new Vector2(0,0.1f);
                }else{
                    _IsSlowDroping = false;
                    _IsPressed = false;
                    DropDownAction();
                }
            }
            
           if (_IsStartFinding && _IsMergeing == false){
               _IsStartFinding = false;
            
              MergeSquare();
              
           }
        }
// ------------------------------------ 合并
        private void MergeSquare(){
            // Looks for same-valued tiles in the four cells around the current card; the printed
            // lines list the board for debugging.
            GD.Print("MergeSquare -->",_CurrentSpriteNode.MyCell, " identity:",_CurrentSpriteNode.GetMyIdentity()," dict count:",_Cell2SpriteNode.Count);
            foreach (Vector2 _index in _Cell2SpriteNode.Keys)
            {
                GD.Print(_index,_Cell2SpriteNode[_index].GetMyIdentity());
            }
            List<Vector2> _dengdaichuli = new List<Vector2>(); 

            foreach (Vector2 item in _all_direction)
            {
                Vector2 _nextcell = _CurrentSpriteNode.MyCell + item;
                if (IsInstanceValid(_CurrentSpriteNode) && _Cell2SpriteNode.ContainsKey(_nextcell) && _Cell2SpriteNode[_nextcell].GetMyIdentity() == _CurrentSpriteNode.GetMyIdentity()){
                    _dengdaichuli.Add(_nextcell);
                }
            }
            // One match doubles the value, so a 4 becomes 8. Two matches give 4*2 + 4*2 = 16 for a
            // 4, and three give 4 + 4 + 4 + 4 = 16.
            if (_dengdaichuli.Count > 0 ){

                int _new_identity = _CurrentSpriteNode.GetMyIdentity();
                if (_dengdaichuli.Count == 1){
                    _new_identity = _CurrentSpriteNode.GetMyIdentity() *2;
                }else if (_dengdaichuli.Count == 2){
                _new_identity = _CurrentSpriteNode.GetMyIdentity()*_dengdaichuli.Count + _CurrentSpriteNode.GetMyIdentity()*_dengdaichuli.Count;        
                }else if (_dengdaichuli.Count == 3){
                    foreach (Vector2 _index in _dengdaichuli)
                    {
                        _new_identity +=  _CurrentSpriteNode.GetMyIdentity();
                    }
                                
                }else{
                    GD.Print("..... ???? .......");
                }


                GD.Print(">>>>>>>>>>>>>>>> MergeSquare result:",_new_identity);

                // A result above 8192 is not merged; the milestone check and the deal run as they
                // do when nothing matches.
                if (_new_identity >8192){
                    GD.Print(" > 8192 不操作");
                    _IsStartFinding = false;
                    GD.Print("完结  -- 发牌 fapai");
                    bool _r = false;
                    // Each tile is offered to the milestone until SetComplete returns true. Then
                    // play stops and dealing waits for the milestone-completed signal; otherwise
                    // the next card is dealt now.
                    foreach (Vector2 item in _Cell2SpriteNode.Keys)
                    {
                          _r = _Milestone.SetComplete(_Cell2SpriteNode[item].GetMyIdentity(),_tilemap.MapToWorld(item) + _tilemap_offset);
                        if (_r){
                            _IsStartGame =false;
                            break;
                        }
                    }

                    if (_r == false){
                        GD.Print("r is false");
                         DealingCards();
                    }
                    
                }else{
                // Setting _IsMergeing keeps _Process from starting another search and blocks input
                // until DropSquareCompletedCallBack clears it.
                _IsMergeing = true;
                int _min_number = 0;
                // The merge sound starts at -6 dB and rises by 1, then 2, then 3 per matched tile:
                // -5 for one match, -3 for two, 0 for three.
                _audio_merge.VolumeDb = -6;
                foreach (Vector2 _index in _dengdaichuli)
            {
                 // Each matched tile slides onto the current card in 0.2 s.
                 _mergesquaretween.InterpolateProperty(_Cell2SpriteNode[_index],"global_position",
                  _Cell2SpriteNode[_index].GlobalPosition,
                  _CurrentSpriteNode.GlobalPosition,
                  0.2f,Tween.TransitionType.Sine,Tween.EaseType.InOut ,0);

                _min_number = _min_number+1;
                _audio_merge.VolumeDb = _audio_merge.VolumeDb + _min_number;
                if (_data.GetSoundStatus() == globalconfig.sound_on ){
                _audio_merge.Playing = true;    
                }

                 _mergesquaretween.InterpolateCallback(_Cell2SpriteNode[_index],0, "SetMergeEffect" );
            }
                
                // Callback timeline from the tween start: effects fire at 0 s, the current card
                // takes the new value at 0.1 s, the matched tiles are freed at 0.15 s and the
                // post-merge step runs at 0.16 s, all before the 0.2 s slides end.
                _mergesquaretween.InterpolateCallback(_CurrentSpriteNode,0, "SetMergeEffect" );
                _mergesquaretween.InterpolateCallback(_CurrentSpriteNode,0.1f, "SetMyIdentity" ,_new_identity);
                _mergesquaretween.InterpolateCallback(this,0.15f, "MergeSquareCallBack",_dengdaichuli);

                _mergesquaretween.InterpolateCallback(this,0.16f, "_on_mergesquaretween_tween_all_completed");

                _mergesquaretween.Start();

               
                 GD.Print("未完结 合并");


                }

               


            }else{
                  // No match ends the chain. After a lightning clear with a card already slow
                  // dropping, nothing more is done, so no second card is dealt.
                  _IsStartFinding = false;
                  GD.Print("完结>  --- 发牌 fapai");
                  // After an ad resume, the flag is cleared here, on the first settled board.
                  if (_last_gameover){
                      _last_gameover = false;
                  }
                  if ( _last_shandian && _IsSlowDroping){
                     _last_shandian=false;
                     return ;
                  }

                  bool _r = false;
                    foreach (Vector2 item in _Cell2SpriteNode.Keys)
                    {
                          _r = _Milestone.SetComplete(_Cell2SpriteNode[item].GetMyIdentity(),_tilemap.MapToWorld(item) + _tilemap_offset);
                        if (_r){
                            _IsStartGame=false;
                            break;
                        }
                    }

                    if (_r == false){
                        GD.Print("r is false");
                         DealingCards();
                    }


                
                    
            }


        }
        /// <summary>
        /// Frees the matched tiles and removes them from the map; ContainsKey skips cells that are
        /// already gone.
        /// </summary>
        private void MergeSquareCallBack(List<Vector2> _dengdaichuli){
            GD.Print("MergeSquareCallBack");
            
            foreach (Vector2 _index in _dengdaichuli)
            {
                 if (_Cell2SpriteNode.ContainsKey(_index)){
                     _Cell2SpriteNode[_index].QueueFree();
                     _Cell2SpriteNode.Remove(_index);
                 }
            }
           
             
        }

        private void _on_mergesquaretween_tween_all_completed(){
            // Counts the merge, rewards coins and a combo, and then closes gaps. Merges 1 and 2 of
            // a chain send 5 and 10 coins to the paixu gift; from the third on, n*(n+1) coins go
            // to the lightning gift, for example 12 for the third and 20 for the fourth.
            _NumberOfSuccessiveMerges  +=1;
            _xiaochuduoshao +=1;
            if (_NumberOfSuccessiveMerges > 2){
                createCoin(_CurrentSpriteNode.GlobalPosition,_NumberOfSuccessiveMerges * (1+_NumberOfSuccessiveMerges),new Vector2(546,1154));

            }else{
                createCoin(_CurrentSpriteNode.GlobalPosition,_NumberOfSuccessiveMerges*5,new Vector2(160,1154));

            }
            EchoCombo(_NumberOfSuccessiveMerges,_CurrentSpriteNode.GlobalPosition);
            // DropSquareV2 ends in DropSquareCompletedCallBack, which requests the next
            // MergeSquare.
            DropSquareV2();
        }

         /// <summary>
         /// Scans each column bottom up and shifts a tile down only from the cell directly above
         /// each gap, so a tile over several empty rows moves one row per call. A tile at row 5
         /// over empty rows 6 to 8 ends at row 6.
         /// </summary>
         private void DropSquare(){

         //  drop 
         var tween = CreateTween();
         for (int i = (int)map_min.x; i <= map_max.x; i++){
            for (int j = (int)map_max.y; j >= map_min.y; j--)
            {
               Vector2 _c = new Vector2(i,j);
             if (_Cell2SpriteNode.ContainsKey(_c)==false){
               Vector2 _next = _c +Vector2.Up;
                if (_Cell2SpriteNode.ContainsKey(_next)){
                    SpriteNode _node = _Cell2SpriteNode[_next];
                    Vector2 _final_position = _tilemap.MapToWorld(_c) + _tilemap_offset;
                    tween.TweenProperty(_node,"global_position",_final_position,0.2f).SetTrans(Tween.TransitionType.Sine).SetEase(Tween.EaseType.InOut);
                    _Cell2SpriteNode[_c] = _node;
                    _node.MyCell = _c;
                    _Cell2SpriteNode.Remove(_next);

                }
                 

             }

            }
                     
         }
         // The completion callback fires after all queued moves, which run one after another
         // because the tween is not parallel, plus 0.09 s.
         tween.TweenCallback(this,"DropSquareCompletedCallBack").SetDelay(0.09f);
         


         }

        /// <summary>
        /// Scans each column bottom up and, for each empty cell, pulls down the nearest tile above
        /// it, so a column fully compacts in one pass. A column with tiles at rows 5 and 7 ends
        /// with them at rows 7 and 8. The map and MyCell change at once, while the sprites move by
        /// tween.
        /// </summary>
        private void DropSquareV2(){

         //  drop 
         var tween = CreateTween();
         for (int i = (int)map_min.x; i <= map_max.x; i++){
            for (int j = (int)map_max.y; j >= map_min.y; j--)
            {
               Vector2 _c = new Vector2(i,j);
             if (_Cell2SpriteNode.ContainsKey(_c)==false){

            for (int k = j; k >= map_min.y; k--)
                        {
                            Vector2 _next = new Vector2(i,k);
                            if ( _Cell2SpriteNode.ContainsKey(_next)){
                              
                                SpriteNode _node = _Cell2SpriteNode[_next];
                                Vector2 _final_position = _tilemap.MapToWorld(_c) + _tilemap_offset;
                                // Moves are appended to one sequential tween, so each shift takes
                                // its own 0.2 s in turn.
                                tween.TweenProperty(_node,"global_position",_final_position,0.2f).SetTrans(Tween.TransitionType.Sine).SetEase(Tween.EaseType.InOut);
                                _Cell2SpriteNode[_c] = _node;
                                _node.MyCell = _c;
                                _Cell2SpriteNode.Remove(_next);
                                break;
                            }
                        }
                 

             }

            }
                     
         }
         // With nothing to move, only the delayed callback remains, so the merge search is still
         // requested.
         tween.TweenCallback(this,"DropSquareCompletedCallBack").SetDelay(0.09f);
         


        }

         /// <summary>
         /// Ends a merge or compaction phase: it unblocks input and asks _Process to run
         /// MergeSquare again.
         /// </summary>
         private void DropSquareCompletedCallBack(){
             _IsMergeing =false ;
             _IsStartFinding = true;

         }

        //--------------------------------- 移动
        private void UpdateGuideAndCurrentSpriteNode(Vector2 _offset){
            // Steps the card one column if it stays within columns 1..5. MyCell changes at once,
            // so a drop during the 0.2 s slide uses the new column; only x changes in the tween
            // target, and the card's current y is kept.
            Vector2 _nextmynode = _CurrentSpriteNode.MyCell + _offset;
            if (_nextmynode.x >=map_min.x && _nextmynode.x <= map_max.x)
            {
                // Blocks further swipes and drops until the move tween reports completion.
                _IsMoveingLeftRight = true;
                _CurrentSpriteNode.MyCell = _nextmynode;
                var _vector2 = _tilemap.MapToWorld(_nextmynode);
                var _newPosition = new Vector2((_vector2+_tilemap_offset).x , _CurrentSpriteNode.GlobalPosition.y);
                _MoveingTween.InterpolateProperty(_CurrentSpriteNode,"position",
                 _CurrentSpriteNode.GlobalPosition,_newPosition,0.2f,
                 Tween.TransitionType.Expo,Tween.EaseType.InOut,0);
                _MoveingTween.InterpolateProperty(_guide,"position",
                 _guide.GlobalPosition,_vector2,0.2f,
                  Tween.TransitionType.Expo,Tween.EaseType.InOut,0);

                _MoveingTween.Start();

                if (_data.GetSoundStatus() == globalconfig.sound_on ){
                _audio_leftrightmoveing.Playing = true;    
                }
                
                
            }
            
        }

         private void _on_moveingtween_tween_all_completed()
        {
            _IsMoveingLeftRight = false;
        }

 //-------------------------------- 下降到底部
        private void DropDownAction(){
            // Drops the card to the lowest free cell in its column, scanning from row 3 (just
            // above the board) downward until a tile is hit. With tiles at rows 6 to 8 it lands at
            // row 5; with row 4 filled it lands at row 3, which DropDownCompletedCallBack treats
            // as game over.
            _IsSlowDroping = false;
            _IsDroping = true;
            Vector2 _lastMap = Vector2.Zero;
            
            for (int i = (int)map_min.y-1; i <= map_max.y; i++)
            {
                Vector2 _next = new Vector2(_CurrentSpriteNode.MyCell.x,i);
                if (_Cell2SpriteNode.ContainsKey(_next)){
                    break;
                }
                _lastMap = _next;
            }
            
            // Zero means even row 3 was taken; a real landing cell is never Zero because columns
            // start at 1.
            if (_lastMap == Vector2.Zero){
                GD.Print("----->>> full, maybe the game is over <<<<-----");
                return  ;
            }
            var _vector2 = _tilemap.MapToWorld(_lastMap);
            var _newPosition = _vector2+_tilemap_offset;
              _DropingTween.InterpolateProperty(_CurrentSpriteNode,"global_position",
                 _CurrentSpriteNode.GlobalPosition,_newPosition,0.3f,
                 Tween.TransitionType.Sine,Tween.EaseType.InOut,0);
             // The callback at 0.31 s follows the 0.3 s slide, and only then is the card entered
             // into the map.
             _DropingTween.InterpolateCallback(this,0.31f, "DropDownCompletedCallBack",
                 _lastMap);
            
              _DropingTween.Start();
              _CurrentSpriteNode.MyCell = _lastMap;

            if (_data.GetSoundStatus() == globalconfig.sound_on ){
              _audio_dropdown.Playing = true;    
            }

            
        }
        /// <summary>
        /// Registers the landed card and resets the merge-chain count, then either ends the game
        /// when any tile sits above row 4 or requests the merge search. Dictionary.Add throws if
        /// the cell is already in the map.
        /// </summary>
        private void DropDownCompletedCallBack(Vector2 _last_cell){
                
            _NumberOfSuccessiveMerges =0;
           _Cell2SpriteNode.Add(_last_cell,_CurrentSpriteNode);

           if (OutsideOfEdge()){
                GD.Print("----->>>  GameOver  <<<<----- ");
                SetGameOver(true);
                return ;
           }
        GD.Print("判断是否有合并的");
         _IsStartFinding = true;   
        _IsDroping = false;


        }

        /// <summary>
        /// True when any key lies above row 4, the board's top row.
        /// </summary>
        private bool OutsideOfEdge(){
          
          bool _ret = false;

          foreach (Vector2 item in _Cell2SpriteNode.Keys)
          {
              if(map_min.y >item.y)
              {
                  _ret = true;
              }
          }
            return _ret;
        }
        private void _on_dropingtween_tween_all_completed()
        {
           
        }
//-------------------------------   监听点击和滑动
        private bool IsAllowClick(Vector2 _mouse_vector2){
            // Accepts presses that map to a board cell or lie below y 1232 in world space.
            bool _ret = false;
            Vector2 _vectormap = _tilemap.WorldToMap(_mouse_vector2);
             if (_total_cell.Contains(_vectormap)){
                 _ret =true;
             }
            if (_mouse_vector2.y > 1232){
                _ret =true;
            }
            return _ret;
        }

         /// <summary>
         /// A left press in an allowed area records the swipe anchor when no merge, move or drop is
         /// running. Release drops the card at once if it was pressed and is not mid-move. Dragging
         /// more than 99 pixels horizontally from the anchor steps one column and re-anchors, so a
         /// long drag can step several columns once each move finishes.
         /// </summary>
         public override void _Input(InputEvent @event)
         {
           if (@event is InputEventMouseButton _InputEventMouseButton){
               GD.Print("pressed:",_IsPressed," gamestart:",_IsStartGame, " firstclick:",_FirstClickPosition," Mergering:",_IsMergeing," moveleftright:",_IsMoveingLeftRight," drop:",_IsDroping);
               if(_InputEventMouseButton.IsPressed()){
                  
                   GD.Print(GetGlobalMousePosition());
           
                   if (_InputEventMouseButton.ButtonIndex == 1 && IsAllowClick(GetGlobalMousePosition()) && _IsStartGame && _IsMergeing==false && _IsMoveingLeftRight == false && _IsDroping==false){
                       _IsPressed = true;
                       _FirstClickPosition = GetGlobalMousePosition();
                   }
                   }
                   else{
                       if (_IsPressed && _IsMoveingLeftRight==false){
                           DropDownAction();
                       }
                       _IsPressed = false;
                       _FirstClickPosition = Vector2.Zero;

                   }
           }

           
           if (@event is InputEventMouseMotion && _IsPressed && _IsStartGame && _FirstClickPosition != Vector2.Zero && _IsMergeing==false && _IsMoveingLeftRight==false && _IsDroping==false){

              
               var _x = GetGlobalMousePosition().x - _FirstClickPosition.x;
               
               if (_x > 99){
               GD.Print("_Input  Normalized 99 : ",_x);
               
               UpdateGuideAndCurrentSpriteNode(Vector2.Right);
               _FirstClickPosition = GetGlobalMousePosition();
               }else if (_x < -99){
                   GD.Print("_Input  Normalized -99 : ",_x);
               UpdateGuideAndCurrentSpriteNode(Vector2.Left);
               _FirstClickPosition = GetGlobalMousePosition();
               }

              

           }
         }

         

        

        /// <summary>
        /// Plays the press sound and the changetomain animation.
        /// </summary>
        private void _on_restartbutton_pressed()
        {
            _audio_button_pressed.Playing = true;    
            _AnimationPlayer.Play("changetomain");
        }
        /// <summary>
        /// Reloads MainScene.tscn, so all state here is rebuilt from _Ready.
        /// </summary>
        private void changetomain()
        {

            GetTree().ChangeSceneTo(GD.Load("res://scenes/MainScene.tscn") as PackedScene);
   
        }
        /// <summary>
        /// Toggles the stored sound status; the press sound plays only when switching on.
        /// </summary>
        private void _on_morebutton_pressed()
        {
            GD.Print("more");
            if (_data.GetSoundStatus() == globalconfig.sound_on){
                _data.SetSoundStatus(globalconfig.sound_off); 
            }else{
                _data.SetSoundStatus(globalconfig.sound_on);
                _audio_button_pressed.Playing = true;    
            }

             UpdateSound(_data.GetSoundStatus()); 
        }


        /// <summary>
        /// Returns a random point within -65..64 pixels of _pos on each axis.
        /// </summary>
        Vector2 GetRandomAroundFor(Vector2 _pos){
            return new Vector2(GetRandomOfRange(65)+_pos.x,GetRandomOfRange(65)+_pos.y);

        }

        /// <summary>
        /// Spawns num star sprites at pos, which fan out one after another at 0.05 s each, pause
        /// 0.1 s, then fly together to _target while shrinking and are freed after 0.4 s.
        /// Afterwards the gift is credited with num: targets right of x 300 feed the lightning gift
        /// and others the paixu gift.
        /// </summary>
        private void createCoin(Vector2 pos, int num,Vector2 _target){
            var _tween = CreateTween();
            

            var _mytween = CreateTween();
            List<Sprite> _list = new List<Sprite>();
            for(int i =0 ;i< num;i++){
                Sprite _sprite = new Sprite();
                _sprite.Texture = GD.Load("res://assets/v2/starv2.png") as Texture;
                _CoinNodeRoot.AddChild(_sprite);
                _list.Add(_sprite);
                _sprite.GlobalPosition= pos;
                Vector2 _target_position = GetRandomAroundFor(pos);
                 _tween.TweenProperty(_sprite,"global_position",_target_position,0.05f);
               
            }

            _tween.TweenInterval(0.1f);
            // SetParallel makes the steps added after this point run together.
            _tween.SetParallel();

            foreach ( Sprite item in _list)
            {
               _tween.TweenProperty(item,"global_position",_target,0.3f);
               _tween.TweenProperty(item,"scale",new Vector2(0.3f,0.8f),0.3f);
               _tween.TweenCallback(item,"queue_free").SetDelay(0.4f);
            }

        // Chain waits for all parallel steps before crediting the gift.
        if (_target.x > 300){
            // shandian
             _tween.Chain().TweenCallback(this,"UpdateGiftshandian",new Godot.Collections.Array(num));
        }else{
             _tween.Chain().TweenCallback(this,"UpdateGiftPaixu",new Godot.Collections.Array(num));
        }
        
        }
     
     private void CleanCoin(){
         GD.Print("clean coin");
     }
     //update gift
     private void UpdateGiftPaixu(int _num){
         // Adds _num to the paixu progress bar, sets the bar to whatever SetGiftpaixuValue returns
         // and then refreshes the badges.
         GD.Print("===============UpdateGiftPaixu",_num);
         TextureProgress _randomiconpg = GetNode("GameNode/gift/Random/TextureProgress") as TextureProgress;

          _randomiconpg.Value = _gc.SetGiftpaixuValue((int)_randomiconpg.Value +_num);
            
           GD.Print("UpdateGiftPaixu->",_randomiconpg.Value); 
        UpdateGiftStatus();
     }
     private void UpdateGiftshandian(int _num){
         // Adds _num to the lightning bar the same way, through SetGiftshandianValue.
         GD.Print("===============UpdateGiftshandian",_num);
         TextureProgress _shandianiconpg = GetNode("GameNode/gift/Shandian/TextureProgress") as TextureProgress;
            _shandianiconpg.Value = _gc.SetGiftshandianValue((int)_shandianiconpg.Value +_num);
                
             GD.Print("UpdateGiftshandian->",_shandianiconpg.Value); 

        UpdateGiftStatus();
     }
   

     /// <summary>
     /// Shows each gift's badge with its count when the count is above 0, and hides it otherwise.
     /// </summary>
     private void UpdateGiftStatus(){
         if (_gc.GetGiftshandian() >0){
             GetNode<Sprite>("GameNode/gift/Shandian/Msgv2").Visible =true;
             GetNode<Label>("GameNode/gift/Shandian/Msgv2/Label").Text = _gc.GetGiftshandian().ToString();      
         }
         else{
              GetNode<Sprite>("GameNode/gift/Shandian/Msgv2").Visible =false;  
         }
         if (_gc.GetGiftpaixu() >0){
             GetNode<Sprite>("GameNode/gift/Random/Msgv2").Visible =true;
             GetNode<Label>("GameNode/gift/Random/Msgv2/Label").Text = _gc.GetGiftpaixu().ToString(); 
         }else{
              GetNode<Sprite>("GameNode/gift/Random/Msgv2").Visible =false;  
         }
         GD.Print("UpdateGiftStatus");
     }
     /// <summary>
     /// Combos start at two merges in one chain: two to four use SetCombo at pos, and five or more
     /// use SetComboAAA and fire the particle burst once.
     /// </summary>
     private void EchoCombo(int num, Vector2 pos){
         if (num > 1){
             if (num > 4){
                    _combo.SetComboAAA(num);
                 (GetNode("part/CPUParticles2D") as CPUParticles2D).OneShot =true;
                 (GetNode("part/CPUParticles2D") as CPUParticles2D).Emitting =true;
             }else{
                 _combo.SetCombo(num,pos);
             }
         
         }
     }

     //************************ 警告 快游戏结束
     private void DotLineWarning(){
         // Blinks the dot line twice in four sequential 0.1 s visibility steps, 0.4 s in all.
         var _tween =CreateTween();
         
         for(int i =0 ;i<2;i++){
             _tween.TweenProperty(GetNode("Contorl/Dotline"),"visible",false,0.1f);
             _tween.TweenProperty(GetNode("Contorl/Dotline"),"visible",true,0.1f);
         }
     }
     
     private void _on_randomTextureButton_pressed()
     {
         // With a paixu gift available and play running, consumes one and wiggles every tile (-1,
         // 1, 0 radians over 0.3 s) before shuffling. With none available, or with play paused, it
         // opens the ad offer for that gift. While a merge or move runs, nothing happens.
         GD.Print("_on_randomTextureButton_pressed");
         if (_gc.GetGiftpaixu() >0 && _IsStartGame)
         {
             if (_IsStartGame && _IsMergeing==false && _IsMoveingLeftRight==false && _gc.UseGiftPaixu())
             {
                 UpdateGiftStatus();
                 // Play stays paused until the shuffle tween finishes.
                 _IsStartGame = false;
                 SceneTreeTween _tween=CreateTween().SetParallel();
                 foreach (var _cell in _Cell2SpriteNode.Keys)
                 {
                     _tween.TweenProperty(_Cell2SpriteNode[_cell],"rotation",-1,0.1f);
                     _tween.TweenProperty(_Cell2SpriteNode[_cell],"rotation",1,0.1f).SetDelay(0.1f);
                     _tween.TweenProperty(_Cell2SpriteNode[_cell],"rotation",0,0.1f).SetDelay(0.2f);
                 }

                 _tween.Chain().TweenCallback(this, "_on_randomTextureButton_pressed_ext");
             }

         }
         else
         {
             ShowAlarmGiftTopic(true, false);
         }


     }

      private void _on_randomTextureButton_pressed_ext()
         {
             // Replaces the map with one that keeps its cells but assigns the tiles in random
             // order, then slides each tile to its new cell in 0.1 s, all in parallel, before
             // resuming play.
             _Cell2SpriteNode = ShuffleValues(_Cell2SpriteNode);
             
             var _tween = GetTree().CreateTween().SetParallel();
             foreach (var _cell in _Cell2SpriteNode.Keys)
             {
                 Vector2 _target = _tilemap.MapToWorld(_cell) + _tilemap_offset;
                 _tween.TweenProperty(_Cell2SpriteNode[_cell],"global_position",_target,0.1f);
             }
             _tween.Chain().TweenCallback(this, "_on_randomTextureButton_pressed_ext_done");
         }

         private void _on_randomTextureButton_pressed_ext_done()
         {
             _IsStartGame = true;
         }

         private Dictionary<Vector2,SpriteNode> ShuffleValues(Dictionary<Vector2,SpriteNode> dict)
         {
             // Keys stay the same and only which tile sits on which key is permuted, so the tile
             // count and the occupied cells do not change.
             var _ret = new Dictionary<Vector2, SpriteNode>();
             Random rnd = new Random();
             List<SpriteNode> _list = new List<SpriteNode>(dict.Values);
               _list = _list.OrderBy(x => rnd.Next()).ToList();

               int n = 0;
               foreach (var key in dict.Keys)
               {
                   _ret[key] = _list[n];
                   n = n +1;
               }

               return _ret;
         }
        private Vector2 GetRandomCellInDict()
        {
            // Picks a random board cell (columns 1..5, rows 4..8; the +1 makes the upper bounds
            // inclusive) and returns it only if occupied. Zero means a miss, since no board cell
            // is Zero.
            Vector2 ret=Vector2.Zero;
            Random r = new Random(Guid.NewGuid().GetHashCode());
             int _x = r.Next((int)map_min.x, (int)map_max.x+1);
            int _y = r.Next((int)map_min.y, (int)map_max.y+1);
            if (_Cell2SpriteNode.ContainsKey(new Vector2(_x, _y)))
            {
                ret = new Vector2(_x, _y);
            }
            return ret;
        }
     private void _on_shandianTextureButton_pressed()
     {
         // With a lightning gift available, play running and no merge active, consumes one and
         // strikes 2 to 4 random occupied cells, fewer if the board holds fewer tiles. With no
         // gift, it opens the ad offer for lightning.
         GD.Print("_on_shandianTextureButton_pressed",_IsMergeing);
         if (_gc.GetGiftshandian() > 0 )
         {
             if (_IsStartGame && _IsMergeing == false && _gc.UseGiftshandian())
             {
               _shandian_total_count = 0;
               Random r = new Random(Guid.NewGuid().GetHashCode());
               int _target = r.Next(2, 5);
               if (_Cell2SpriteNode.Count < _target)
               {
                   _target = _Cell2SpriteNode.Count;
               }
               GD.Print("target:" ,_target);
               List<Vector2> _can_move_vector_list = new List<Vector2>();
               for (int i = 0; i < _target; i++)
               {
                   // Retries until an occupied cell comes back. The target never exceeds the tile
                   // count, and an empty board makes the outer loop run zero times.
                   Vector2 ret = GetRandomCellInDict();
                   while (ret == Vector2.Zero)
                   {
                       ret = GetRandomCellInDict();
                   }
                   GD.Print("----- _on_shandianTextureButton_pressed",ret);
                   _can_move_vector_list.Add(ret);

               }
               
               // Duplicates are dropped before the counter is set, so the counter equals the
               // number of effects started.
               _can_move_vector_list = _can_move_vector_list.Distinct().ToList();
               if (_can_move_vector_list.Count > 0)
               {
                   // Play pauses until the last completion resumes it.
                   _IsStartGame = false;
                   _shandian_total_count = _can_move_vector_list.Count;
               }

               foreach (var _cell in _can_move_vector_list)
               {
                   test _shandian = _shandianScene.Instance() as test;
                   _shandianNodeRoot.AddChild(_shandian);
                   Vector2 _global_position = _tilemap.MapToWorld(_cell) + _tilemap_offset;
                   _shandian.shandian(_global_position, _cell);
               }
            }
         }
         else
         {
             GD.Print("_on_shandianTextureButton_pressed : see ad");
             ShowAlarmGiftTopic(true,true);

         }
     }

     /// <summary>
     /// Sets the disabled state of the title, gift and cancel buttons together.
     /// </summary>
     private void SetButtonDisable(bool _yesorno){

       (GetNode("GameNode/title/morebutton") as TextureButton).Disabled = _yesorno;
       (GetNode("GameNode/title/restartbutton") as TextureButton).Disabled = _yesorno;
       (GetNode("GameNode/gift/Random/randomTextureButton") as TextureButton).Disabled = _yesorno;
       (GetNode("GameNode/gift/Shandian/shandianTextureButton") as TextureButton).Disabled = _yesorno;
       (GetNode("AlarmGift/quxiao") as TextureButton).Disabled = _yesorno;

     }

     private void SetGameOver(bool _yes_no){
         // Game over pauses play, clears the resume mark set by SaveGame, disables the buttons and
         // slides the panel down from 1000 pixels above its place over 0.5 s. With false, the
         // panel is hidden and play resumes.
         Node2D _node = GetNode("GameOver") as Node2D;
         if (_yes_no){
            
             _IsStartGame = false;
             _data.SetResumeStatus(false);
             SetButtonDisable(true);
             _node.Visible =true;
             Vector2 _final_position = _node.GlobalPosition;
             _node.GlobalPosition = new Vector2(_final_position.x , _final_position.y - 1000);
            CreateTween().TweenProperty(_node,"global_position",_final_position,0.5f).SetTrans(Tween.TransitionType.Expo).SetEase(Tween.EaseType.InOut);

         }else{
             _IsStartGame = true;
             SetButtonDisable(false);
             _node.Visible =false;
         }
     }

     private void _on_restart_pressed()
     {
         _on_restartbutton_pressed();
     }
     private void _on_resumeforad_pressed()
        {   
            // Shows a reward ad only once one is cached, and marks that the reward should resume
            // the game.
            if (_AllowShowAD){
                _AD_RESUME = true;
                 _othersdk_tapsdk.ShowReward();
            }
            

         
        }

        //resume
        private void _on_resumeforad_pressed_callback()
        {
             
             // Clears room after a game over. _n is 5 to 9, or the tile count when fewer than 11
             // tiles remain, and _n + 1 random picks are tried, each removing a tile only if one
             // is there. Then cell (3,4) and rows 2 and 3 above the board are cleared, the columns
             // are compacted and play resumes.
             _last_gameover = true;
             Random r = new Random(Guid.NewGuid().GetHashCode());
             int _n = r.Next(5, 10);
            if (_Cell2SpriteNode.Count < 11)
            {
                _n = _Cell2SpriteNode.Count;
            }
            for (int i = 0; i <=_n; i++)
            {
                Vector2 _n_cell = new Vector2(
                                        r.Next((int)map_min.x, (int)map_max.x),
                                        r.Next((int)map_min.y, (int)map_max.y));
                if (_Cell2SpriteNode.ContainsKey(_n_cell))
                {
                    _Cell2SpriteNode[_n_cell].QueueFree();
                    _Cell2SpriteNode.Remove(_n_cell);
                }
            }

            {
                // (3,4) is the top board cell in the spawn column, under the spawn cell (3,2).
                Vector2 _n_cell = new Vector2(3,4);
                if (_Cell2SpriteNode.ContainsKey(_n_cell))
                {
                    _Cell2SpriteNode[_n_cell].QueueFree();
                    _Cell2SpriteNode.Remove(_n_cell);
                }
            }
           for (int i = 2; i <=3; i++)
            {
                for (int j = (int)map_min.x; j <=map_max.x; j++)
                {
                    Vector2 _n_cell = new Vector2(j,i);
                    if (_Cell2SpriteNode.ContainsKey(_n_cell))
                    {
                        _Cell2SpriteNode[_n_cell].QueueFree();
                        _Cell2SpriteNode.Remove(_n_cell);
                    }
                }
                
            }


            UpdateGiftStatus();
            SetGameOver(false);
            _IsStartGame = true;
            // _IsMergeing stays set until the compaction callback clears it and requests
            // MergeSquare, which leads to the next deal.
            _IsMergeing = true;
            DropSquareV2();
            _IsDroping = false;

             
         
        } 

        private void CallbackRewardOn()
        {
            // Grants the reward for whichever flag was set when the ad was offered, checked in the
            // order random, resume, lightning. A gift bar is credited with its current value plus
            // its maximum, and that gift's button handler runs again to use it. A new ad is loaded
            // afterwards.
            GD.Print("CallbackRewardOn ..");
            if(_AD_RANDOM ){
                    _AD_RANDOM =false ;
                   TextureProgress _pg = GetNode("GameNode/gift/Random/TextureProgress") as TextureProgress;
                    _gc.SetGiftpaixuValue((int)_pg.Value + (int)_pg.MaxValue);
                    _on_randomTextureButton_pressed();
                    GD.Print("CallbackRewardOn randomTextureButton");
                    
            }else if(_AD_RESUME){
                _AD_RESUME = false;
                _on_resumeforad_pressed_callback();
                GD.Print("CallbackRewardOn resumeforad_pressed_callback");
            }else if(_AD_SHANDIAN){
                 _AD_SHANDIAN =false ;
                   TextureProgress _pg = GetNode("GameNode/gift/Shandian/TextureProgress") as TextureProgress;
                    _gc.SetGiftshandianValue((int)_pg.Value + (int)_pg.MaxValue);
                    _on_shandianTextureButton_pressed();
                    GD.Print("CallbackRewardOn shandianTextureButton");
            }
            ReloadRewardAD();
        }

     private void ShowAlarmGiftTopic(bool _yes_no, bool _is_shandian)
     {
         // Shows or hides the gift ad offer. Showing pauses play, records which gift the ad
         // refills and sets the matching picture; hiding resumes play.
         GetNode<Godot.Node2D>("AlarmGift").Visible = _yes_no;
         if (_yes_no)
         {
             _IsStartGame = false;
             if (_is_shandian)
             {
                 
                 _AD_SHANDIAN =true ;
                 _AD_RANDOM = false;
                 (GetNode("AlarmGift/Sprite") as Sprite).Texture = GD.Load("res://assets/v2/shandian-normal2v2.png") as Texture;
             }
             else
             {
                 _AD_RANDOM =true;
                 _AD_SHANDIAN = false;
                 (GetNode("AlarmGift/Sprite") as Sprite).Texture = GD.Load("res://assets/v2/randome-normal2v2.png") as Texture;
             }
         }
         else
         {
             _IsStartGame = true;
         }
     }
     private void _on_quxiao_pressed()
     {
         // Cancelling clears both gift flags, so a later reward does not grant them.
         _AD_RANDOM = false;
         _AD_SHANDIAN = false;
         ShowAlarmGiftTopic(false, false);
     }

     private void _on_jixu_pressed()
     {
         
         // Re-enables the buttons, shows the reward ad and hides the offer. The gift flag set when
         // the offer opened survives the hide, so CallbackRewardOn can still grant it.
         SetButtonDisable(false);
         GD.Print("_on_jixu_pressed playreward");
         _othersdk_tapsdk.ShowReward();
         GD.Print("_on_jixu_pressed playreward");
         ShowAlarmGiftTopic(false, false);

     }

     private void ReloadRewardAD(){
         // Marks no ad as cached, requests a new one and disables the ad buttons until
         // callbackRewardCached enables them again.
         _AllowShowAD = false;
       _othersdk_tapsdk.LoadReward();
         (GetNode("testsign") as RichTextLabel).Text = " -- reload  RewardAD";
              (GetNode("AlarmGift/jixu") as TextureButton).Disabled = true;
            (GetNode("GameNode/title/restartbutton") as TextureButton).Disabled = true;
     }
}
