/*
 * Checks the rules beneath the jobs: merge sizes and the 8192 cap on full games, milestones on the
 * Milestone node, gift thresholds on a bare globalconfig, and the saved settings on
 * SaveDataToLocal instances.
 */
using System.Linq;
using Godot;
using Xunit;

// The rules the jobs rest on.
public class RuleTests
{
    [Fact]
    public void TwoOrThreeEqualNeighboursMakeTheCardFourTimesAndPast8192NoMergeIsMade()
    {
        var two = new Play();
        // A 2 landing between two 2s takes both and becomes 2 * 4 = 8, leaving it the only tile.
        two.Drops((2, 2), (4, 2), (3, 2));
        Assert.Equal((8, 1), (two.At(3, 8), two.Board.Count));

        var three = new Play();
        // The second 2 lands at (3, 7) beside the 2s at (2, 7), (4, 7) and (3, 8). It takes all
        // three to make 8, which falls to (3, 8) between the two 4s.
        three.Drops((2, 4), (2, 2), (4, 4), (4, 2), (3, 2), (3, 2));
        Assert.Equal((8, 4, 4, 3), (three.At(3, 8), three.At(2, 8), three.At(4, 8), three.Board.Count));

        var top = new Play();
        top.Drop(3, 8192, settle: 2.5f);
        top.Drop(3, 8192, settle: 2.5f);
        // Two 8192s stay side by side, and play goes on with a new card.
        Assert.Equal((8192, 8192), (top.At(3, 8), top.At(3, 7)));
        Assert.Equal(new Vector2(3, 2), top.Card.MyCell);
    }

    [Fact]
    public void AMilestoneCountsOnceAndAllFiveGetTheHighlight()
    {
        var p = new Play();
        var milestone = p.Node<Milestone>("effectnode/Milestone");
        Assert.True(milestone.SetComplete(512, Vector2.Zero));
        // A number is counted only the first time, and the next milestone waited for becomes 1024.
        Assert.False(milestone.SetComplete(512, Vector2.Zero));
        Assert.Equal(1024, milestone.CurrentWaitComplete());
        foreach (var n in new[] { 1024, 2048, 4096, 8192 }) milestone.SetComplete(n, Vector2.Zero);
        p.Run("wait 0.1");
        var pinned = milestone.GetNode("spritenoderoot").GetChildren().Cast<SpriteNode>().ToList();
        Assert.Equal(5, pinned.Count);
        // All five pinned tiles carry the shader material.
        Assert.All(pinned, s => Assert.IsType<ShaderMaterial>(s.Material));
    }

    [Fact]
    public void GiftsAreEarnedAtTheirThresholdsAndCannotBeUsedAtZero()
    {
        var gc = new globalconfig();
        // Below the threshold the value comes back unchanged. Reaching 350 returns 0 and adds a
        // gift, and for the shuffle, 215 also returns 0.
        Assert.Equal(349, gc.SetGiftshandianValue(349));
        Assert.Equal(0, gc.SetGiftshandianValue(350));
        Assert.Equal(209, gc.SetGiftpaixuValue(209));
        Assert.Equal(0, gc.SetGiftpaixuValue(215));
        Assert.Equal((1, 1), (gc.GetGiftshandian(), gc.GetGiftpaixu()));
        Assert.True(gc.UseGiftshandian() && gc.UseGiftPaixu());
        // Using a gift succeeds once per gift held and fails at zero.
        Assert.False(gc.UseGiftshandian() || gc.UseGiftPaixu());
        Assert.Equal((0, 0), (gc.GetGiftshandian(), gc.GetGiftpaixu()));
    }

    [Fact]
    public void SaveDataStartsWithItsDefaultsAndKeepsItsSettingsForTheNextStart()
    {
        // The game is built only so that GODOT_USER_DIR points at a fresh folder for the saves
        // below.
        new Play(start: false);
        var data = new SaveDataToLocal();
        data.initdata();
        Assert.Equal((globalconfig.sound_on, false, false), (data.GetSoundStatus(), data.IsAgreePrivacy(), data.GetResumeStatus()));
        data.SetSoundStatus(globalconfig.sound_off);
        data.SetAgreePrivacy(true);
        data.SetResumeStatus(true);
        // A new instance reads the settings the first one saved.
        var next = new SaveDataToLocal();
        next.initdata();
        Assert.Equal((globalconfig.sound_off, true, true), (next.GetSoundStatus(), next.IsAgreePrivacy(), next.GetResumeStatus()));
    }
}
