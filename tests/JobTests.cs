/*
 * Plays each job end to end through Play. Every test builds a fresh game in its own temporary user
 * folder, feeds it player commands (press, down, move, up, wait, closebanner) and asserts on node
 * visibility, button states, gift counts and MainScene's private fields, which are read by
 * reflection. Boards are built with Drops, so a cell is (column, row), with row 8 at the bottom
 * and each new card dealt at (3, 2). Tests that check saved state pass the first game's UserDir to
 * a second Play, which reads back what the first one wrote. SixMerges and GameOver build starting
 * boards that jobs share.
 */
using System.IO;
using System.Linq;
using Godot;
using Xunit;

// One test a job of the game (JOBS.md), played from the start as a player plays it.
public class JobTests
{
    /// <summary>
    /// Node paths under the home scene root, the scene Game.Scene holds until Start is pressed.
    /// </summary>
    const string Box = "Buttons/AgreementBoxContainer/AgreementCheckBox", Start = "Buttons/StartGameTextureButton", Resume = "Buttons/ResumeTextureButton";
    /// <summary>
    /// Paths under the MainScene root: the ad offer's continue button, the game-over panel's
    /// continue-for-ad button and the title bar's restart button.
    /// </summary>
    const string Jixu = "AlarmGift/jixu", ResumeForAd = "GameOver/Gameoverv2/resumeforad", Restart = "GameNode/title/restartbutton";

    [Fact]
    public void Job01_HomeOpensFirstWithTheAutoloadsButtonsLockedAndMovedDownOnATallScreen()
    {
        // With start false, the privacy box is left as saved and Start is never pressed, so the
        // home scene stays current.
        var p = new Play(start: false);
        // The autoload nodes come before the current scene among the root's children, in this
        // order.
        Assert.Equal(new[] { "Globalconfig", "TapAdScene", "HomeScene" }, p.Game.Tree.Root.GetChildren().Cast<Node>().Select(n => n.Name));
        Assert.True(p.Disabled(Start) && p.Disabled(Resume));
        Assert.Equal(320, new Play(start: false, window: new Vector2(720, 1600)).Node<Node2D>("Buttons").GlobalPosition.y);
    }

    [Fact]
    public void Job02_PrivacyTickEnablesStartIsSavedAndUntickingDisables()
    {
        var p = new Play(start: false);
        p.Run("press " + Box);
        Assert.False(p.Disabled(Start));
        Assert.True(p.Disabled(Resume));
        // Sharing the folder makes this second game read the privacy tick that the first one
        // saved.
        var again = new Play(start: false, userDir: p.UserDir);
        Assert.True(again.Node<CheckBox>(Box).Pressed);
        Assert.False(again.Disabled(Start));
        again.Run("press " + Box);
        Assert.True(again.Disabled(Start) && again.Disabled(Resume));
    }

    [Fact]
    public void Job03_PrivacyTextReplacesTheButtonsUntilIKnow()
    {
        var p = new Play(start: false);
        p.Run("press Buttons/AgreementBoxContainer/ShowPrivacyButton");
        Assert.True(!p.Shown("Buttons") && !p.Shown("Logov2") && p.Shown("Privacy/controlnode"));
        p.Run("press Privacy/controlnode/IKnowButton");
        Assert.True(p.Shown("Buttons") && p.Shown("Logov2") && !p.Shown("Privacy/controlnode"));
    }

    [Fact]
    public void Job04_NewGameDealsASmallCardAboveTheGridThatSlowlyFalls()
    {
        var p = new Play();
        Assert.IsType<MainScene>(p.Game.Scene);
        Assert.Contains(p.Card.GetMyIdentity(), new[] { 2, 4, 8, 16, 32 });
        Assert.Equal(new Vector2(3, 2), p.Card.MyCell);
        float y = p.Card.GlobalPosition.y;
        p.Run("wait 1");
        // One second of falling moves the card down by 5 to 7 px.
        Assert.InRange(p.Card.GlobalPosition.y, y + 5, y + 7);
    }

    [Fact]
    public void Job05_DraggingMovesTheCardAColumnPer100PxWithinTheGrid()
    {
        var p = new Play();
        // The press is at x 300, which is column 3. Moving to 250 is only 50 px across, so the
        // card stays in column 3.
        p.Run("down 300 500", "move 250 500", "wait 0.3");
        Assert.Equal(3, p.Card.MyCell.x);
        p.Run("move 150 500", "wait 0.3");
        Assert.Equal(new Vector2(2, 2), p.Card.MyCell);
        // At 150 px the card reaches column 2 and sits at x 219, which is 2 * 100 + 19, the same
        // offset every board tile gets. The guide is drawn at the column's 200.
        Assert.Equal(new Vector2(219, p.Card.GlobalPosition.y), p.Card.GlobalPosition);
        Assert.Equal(200, p.Node<Sprite>("Contorl/Guide").GlobalPosition.x);
        // Dragging past the left edge to -50 still leaves the card in column 1.
        p.Run("move 50 500", "wait 0.3", "move -50 500", "wait 0.3");
        Assert.Equal(1, p.Card.MyCell.x);
    }

    [Fact]
    public void Job06_ReleasingDropsTheCardToTheLowestFreeCellOfItsColumn()
    {
        var p = new Play();
        // The first card lands on the bottom row 8 and the second stacks on it at row 7. (1, 7) *
        // 100 + (19, 78) gives (119, 778).
        p.Drops((1, 2), (1, 4));
        Assert.Equal((2, 4), (p.At(1, 8), p.At(1, 7)));
        Assert.Equal(new Vector2(119, 778), p.Board[new Vector2(1, 7)].GlobalPosition);

        var held = new Play();
        // Column 3 holds 2, 4, 2, 4 in rows 8 to 5. The next card becomes an 8 and is pressed, the
        // loop waits until the drop has begun, and the release comes mid-fall. The 8 must still
        // land at (3, 4), and a new card must be dealt.
        held.Drops((3, 2), (3, 4), (3, 2), (3, 4));
        held.Card.SetMyIdentity(8);
        held.Run("down 300 500");
        while (!(bool)held["_IsDroping"]) held.Run("wait 0.1");
        held.Run("up 300 500", "wait 1");
        Assert.Equal((8, 5, new Vector2(3, 2)), (held.At(3, 4), held.Board.Count, held.Card.MyCell));
    }

    [Fact]
    public void Job07_ALandedCardTakesItsEqualNeighbourAndTilesAboveFall()
    {
        var p = new Play();
        // The 2 dropped at (3, 8) meets the 2 at (2, 8) and becomes a 4. The 16 above it at (2, 7)
        // then falls to (2, 8).
        p.Drops((2, 2), (2, 16), (3, 2));
        Assert.Equal((4, 16, 0), (p.At(3, 8), p.At(2, 8), p.At(2, 7)));
        Assert.Equal(2, p.Board.Count);
    }

    // Columns 2 and 4 hold 2, 8, 32 and 4, 16, 64: a 2 between them merges six times in a row.
    static Play SixMerges(float settle, int randomStars = 0, int lightningStars = 0)
    {
        var p = new Play();
        p.Drops((2, 2), (2, 8), (2, 32), (4, 4), (4, 16), (4, 64));
        // The star counts on both gift bars are preset before the combo.
        p.Node<TextureProgress>("GameNode/gift/Random/TextureProgress").Value = randomStars;
        p.Node<TextureProgress>("GameNode/gift/Shandian/TextureProgress").Value = lightningStars;
        // settle is how long to wait after the release. Job08 uses 4 to see the combo labels still
        // up, and Job09 uses 7 to let the stars arrive.
        p.Drop(3, 2, settle);
        // The chain runs 2+2=4, then with 4 makes 8, then 16, 32, 64 and 128, which is six merges.
        // It ends at the bottom of column 3.
        Assert.Equal(128, p.At(3, 8));
        return p;
    }

    [Fact]
    public void Job08_CombosShowPlusNUpToFourThenNWithStars()
    {
        var p = SixMerges(4);
        // The upper label stops at +4, while the label under Position2D shows the full count of
        // six along with the first star.
        Assert.Equal("+4连", p.Node<Label>("effectnode/comboinstance/Label").Text);
        Assert.Equal("6连", p.Node<Label>("effectnode/comboinstance/Position2D/Label").Text);
        Assert.True(p.Shown("effectnode/comboinstance/Position2D/Label") && p.Shown("effectnode/comboinstance/star/1"));
    }

    [Fact]
    public void Job09_StarsFillTheGiftsAndEarnThemAtTheirThresholds()
    {
        // The bars start just under their thresholds, 210 for Random and 350 for Shandian (the
        // MaxValue of their bars), so the combo earns one of each gift.
        var p = SixMerges(7, randomStars: 200, lightningStars: 340);
        Assert.Equal(0, p.Node<TextureProgress>("GameNode/gift/Random/TextureProgress").Value);
        // The Random bar is back at 0. Shandian keeps the amount the test spells out as three
        // addends.
        Assert.Equal(20 + 30 + 42, p.Node<TextureProgress>("GameNode/gift/Shandian/TextureProgress").Value);
        Assert.Equal((1, 1), (p.Config.GetGiftpaixu(), p.Config.GetGiftshandian()));
        Assert.True(p.Shown("GameNode/gift/Random/Msgv2") && p.Shown("GameNode/gift/Shandian/Msgv2"));
        // The gift's message label shows how many of that gift are held.
        Assert.Equal("1", p.Node<Label>("GameNode/gift/Shandian/Msgv2/Label").Text);
    }

    [Fact]
    public void Job10_TheShuffleGiftShufflesTheTilesOverTheirCellsOrOffersAnAd()
    {
        var p = new Play();
        p.Drops((1, 2), (2, 4), (3, 8), (3, 16));
        p.Run("press GameNode/gift/Random/randomTextureButton");
        // With no shuffle gift held, pressing the gift shows the ad offer, and quxiao closes it.
        Assert.True(p.Shown("AlarmGift"));
        p.Run("press AlarmGift/quxiao");
        // 210 reaches the threshold, so this earns one shuffle.
        p.Config.SetGiftpaixuValue(210);
        // x * 10 + y gives a unique sort key because rows never pass 9.
        var cells = p.Board.Keys.OrderBy(c => c.x * 10 + c.y).ToList();
        var numbers = p.Board.Values.Select(n => n.GetMyIdentity()).OrderBy(n => n).ToList();
        p.Run("press GameNode/gift/Random/randomTextureButton", "wait 1");
        Assert.Equal(0, p.Config.GetGiftpaixu());
        Assert.Equal(cells, p.Board.Keys.OrderBy(c => c.x * 10 + c.y));
        Assert.Equal(numbers, p.Board.Values.Select(n => n.GetMyIdentity()).OrderBy(n => n));
        // After the shuffle the same cells are filled and the same numbers are present, and every
        // tile sits at cell * 100 + (19, 78).
        Assert.All(p.Board, t => Assert.Equal(t.Key * 100 + new Vector2(19, 78), t.Value.GlobalPosition));
    }

    [Fact]
    public void Job11_TheLightningGiftBreaksTilesAndThoseAboveFallOrOffersAnAd()
    {
        var p = new Play();
        // This gives a column of three in column 1 and single tiles in columns 2 and 3.
        p.Drops((1, 2), (1, 4), (1, 8), (2, 16), (3, 32));
        p.Run("press GameNode/gift/Shandian/shandianTextureButton");
        Assert.True(p.Shown("AlarmGift"));
        p.Run("press AlarmGift/quxiao");
        p.Config.SetGiftshandianValue(350);
        p.Run("press GameNode/gift/Shandian/shandianTextureButton", "wait 3");
        Assert.Equal(0, p.Config.GetGiftshandian());
        Assert.InRange(p.Board.Count, 1, 4);
        // No gaps are left: each remaining tile is on the bottom row or has a tile under it.
        Assert.All(p.Board.Keys, c => Assert.True(c.y == 8 || p.Board.ContainsKey(c + Vector2.Down)));
    }

    [Fact]
    public void Job12_AWatchedAdEarnsTheOfferedGiftAndUsesItAtOnce()
    {
        var p = new Play();
        p.Drops((1, 2), (2, 4));
        // Waiting 2.1 s lets TimerLoadAD's first 2 s tick request a reward ad. Its cache signal
        // then enables jixu, and with no gift held the press shows the offer.
        p.Run("press GameNode/gift/Shandian/shandianTextureButton", "wait 2.1");
        Assert.False(p.Disabled(Jixu));
        // Watching the ad earns the lightning gift and uses it at once, so the count is back to 0
        // and a tile is broken.
        p.Run("press " + Jixu, "wait 2");
        Assert.False(p.Shown("AlarmGift"));
        Assert.Equal(0, p.Config.GetGiftshandian());
        Assert.True(p.Board.Count < 2);
        // After that, cancelling an offer still hides the panel.
        p.Run("press GameNode/gift/Random/randomTextureButton", "press AlarmGift/quxiao");
        Assert.False(p.Shown("AlarmGift"));
    }

    /// <summary>
    /// The before commands run on the fresh game first. Then six cards alternating 2 and 4 stack up
    /// column 3 from row 8 to row 3.
    /// </summary>
    static Play GameOver(params string[] before)
    {
        var p = new Play();
        p.Run(before);
        p.Drops((3, 2), (3, 4), (3, 2), (3, 4), (3, 2), (3, 4));
        return p;
    }

    [Fact]
    public void Job13_ACardLandingAboveTheGridEndsTheGame()
    {
        var p = GameOver();
        // The sixth card stays at (3, 3), and that landing is what ends the game.
        Assert.Equal(4, p.At(3, 3));
        Assert.True(p.Shown("GameOver"));
        Assert.Equal(0, p.Node<Node2D>("GameOver").GlobalPosition.y);
        Assert.True(p.Disabled(Restart) && p.Disabled("GameNode/title/morebutton") && p.Disabled("GameNode/gift/Random/randomTextureButton"));
        // The indexer reads MainScene's private field by reflection.
        Assert.False((bool)p["_IsStartGame"]);
    }

    [Fact]
    public void Job14_ContinuingForAnAdClearsTheTopAndPlayGoesOn()
    {
        var p = GameOver("press GameNode/gift/Random/randomTextureButton", "press AlarmGift/quxiao");
        // The drops took well over 2 s, so a reward ad is cached by now. Continuing empties rows 2
        // to 4 of column 3 and resumes play with a new card.
        p.Run("press " + ResumeForAd, "wait 2");
        Assert.False(p.Shown("GameOver"));
        Assert.Equal((0, 0, 0), (p.At(3, 3), p.At(3, 4), p.At(3, 2)));
        Assert.True((bool)p["_IsStartGame"]);
        Assert.Equal(new Vector2(3, 2), p.Card.MyCell);
        Assert.True(Godot.Object.IsInstanceValid(p.Card));

        var onEqual = new Play();
        // Here the last card is a 2 that ends the game on top of an equal 2 in column 5. After
        // continuing and dropping one more card, the test expects (5, 4) to hold 2 and five tiles
        // on the board.
        onEqual.Drops((5, 2), (5, 4), (5, 2), (5, 4), (5, 2), (5, 2));
        onEqual.Run("press " + ResumeForAd, "down 300 500", "up 300 500", "wait 2");
        Assert.Equal((2, 5), (onEqual.At(5, 4), onEqual.Board.Count));
    }

    [Fact]
    public void Job15_RestartOpensAFreshMainScene()
    {
        var p = new Play();
        var first = p.Game.Scene;
        p.Drop(1, 2);
        // Restart replaces the scene object; the wait gives the change time to finish.
        p.Run("press " + Restart, "wait 1");
        Assert.NotSame(first, p.Game.Scene);
        Assert.IsType<MainScene>(p.Game.Scene);
        Assert.Empty(p.Board);
    }

    [Fact]
    public void Job16_TheSoundButtonTogglesTheSavedSettingAndItsTextures()
    {
        var p = new Play();
        p.Run("press GameNode/title/morebutton");
        // The first press turns sound off, so the button shows the sound-off texture and a landing
        // plays no drop sound.
        Assert.EndsWith("sound-offv2.png", p.Node<TextureButton>("GameNode/title/morebutton").TextureNormal.ResourcePath);
        p.Drop(2, 2);
        Assert.False(p.Node<AudioStreamPlayer2D>("sound/dropdown").Playing);
        // The off setting is saved and read back by the next game; pressing again turns the sound
        // on.
        var again = new Play(userDir: p.UserDir);
        Assert.EndsWith("sound-offv2.png", again.Node<TextureButton>("GameNode/title/morebutton").TextureNormal.ResourcePath);
        again.Run("press GameNode/title/morebutton");
        again.Drop(2, 2);
        Assert.True(again.Node<AudioStreamPlayer2D>("sound/dropdown").Playing);
    }

    [Fact]
    public void Job17_TheLevelFollowsTheMergesAndAddsBiggerCards()
    {
        var p = new Play();
        p.Run("wait 1");
        Assert.Equal("LEVEL-1", p.Node<Label>("Contorl/Label").Text);
        // Worked figures from this test and Job21: a count of 300 (12 * 25) shows LEVEL-12, and 60
        // shows LEVEL-2. The drop gives TimerUpdateLevel time to refresh the label and add 64 to
        // the cards that can be dealt.
        p["_xiaochuduoshao"] = 12 * 25;
        p.Drop(1, 2);
        Assert.Equal("LEVEL-12", p.Node<Label>("Contorl/Label").Text);
        Assert.Contains(64, (System.Collections.Generic.List<int>)p["_total_cards"]);
    }

    [Fact]
    public void Job18_AFirst512PlaysTheFlowerAndIsPinnedThenPlayGoesOn()
    {
        var p = new Play();
        p.Drop(3, 256);
        // The two 256s make the first 512, which shows the flower and pauses play.
        p.Drop(3, 256, settle: 1);
        Assert.True(p.Shown("effectnode/Milestone/Hv2"));
        Assert.False((bool)p["_IsStartGame"]);
        p.Run("wait 2");
        var pinned = p.Node<Node>("effectnode/Milestone/spritenoderoot").GetChildren().Cast<SpriteNode>().Single();
        // After 2 s the 512 is pinned under the milestone node at (267, 201.5), the flower is
        // hidden and a new card is dealt.
        Assert.Equal((512, new Vector2(267, 201.5f)), (pinned.GetMyIdentity(), pinned.GlobalPosition));
        Assert.False(p.Shown("effectnode/Milestone/Hv2"));
        Assert.True((bool)p["_IsStartGame"]);
        Assert.Equal(new Vector2(3, 2), p.Card.MyCell);
    }

    [Fact]
    public void Job19_TheBannerShowsAndComesBackAfterThePlayerClosesIt()
    {
        var p = new Play();
        // TimerShowBanner is a one-shot 3 s timer, so the banner is up just after 3 s.
        p.Run("wait 3.1");
        Assert.True(p.Game.Sdk.BannerShown);
        p.Run("closebanner", "wait 1");
        Assert.False(p.Game.Sdk.BannerShown);
        // By 50 s later the banner has been shown again without any command.
        p.Run("wait 50");
        Assert.True(p.Game.Sdk.BannerShown);
    }

    [Fact]
    public void Job20_ACachedRewardAdEnablesItsButtonsAndTheNextIsLoadedAfterAReward()
    {
        var p = new Play();
        // Until a reward ad is cached, both ad buttons stay disabled.
        Assert.True(p.Disabled(Jixu) && p.Disabled(ResumeForAd));
        p.Run("wait 2.1");
        Assert.False(p.Disabled(Jixu) || p.Disabled(ResumeForAd) || p.Disabled(Restart));
        p.Run("press GameNode/gift/Random/randomTextureButton", "press " + Jixu, "wait 0.1");
        // Splitting on the load message and subtracting one counts its occurrences. It must be
        // two: the first load, and the reload after the reward.
        Assert.Equal(2, p.Output.ToString().Split("reward ad rewardvideoad1 loaded").Length - 1);
        Assert.False(p.Disabled(Jixu));
    }

    [Fact]
    public void Job21_ResumeOpensTheSavedBoard()
    {
        var p = new Play();
        p.Drops((1, 2), (2, 4), (2, 8));
        // The level count is set before the last drop, so the saved game carries it.
        p["_xiaochuduoshao"] = 60;
        p.Drop(5, 16);
        var again = new Play(start: false, userDir: p.UserDir);
        // The saved tiles, their positions and the level come back in a new game that only pressed
        // Resume.
        again.Run("press " + Resume, "wait 1.1");
        Assert.Equal((2, 4, 8, 16, 4), (again.At(1, 8), again.At(2, 8), again.At(2, 7), again.At(5, 8), again.Board.Count));
        Assert.Equal(new Vector2(219, 778), again.Board[new Vector2(2, 7)].GlobalPosition);
        Assert.Equal("LEVEL-2", again.Node<Label>("Contorl/Label").Text);
    }

    [Fact]
    public void Job22_SettingsLiveEncryptedUnderUserAndAreReadBack()
    {
        var p = new Play(start: false);
        // The settings file in the user folder must not hold the key name as readable text, yet
        // the next game still reads the tick back.
        var saved = System.IO.File.ReadAllBytes(Path.Combine(p.UserDir, "0x03"));
        Assert.DoesNotContain("AgreePrivacy", System.Text.Encoding.UTF8.GetString(saved));
        p.Run("press " + Box);
        Assert.True(new Play(start: false, userDir: p.UserDir).Node<CheckBox>(Box).Pressed);
    }
}
