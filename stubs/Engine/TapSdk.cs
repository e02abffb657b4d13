// Stand-in for the TapTap ad SDK Android plug-in, the "tapsdk" engine singleton a phone build registers.
// No ads are shown: a requested reward ad is cached at once, and watching one rewards it. Its signals come
// at the end of the frame, as a real SDK's come later, never inside the call.
using Godot;

namespace Engine
{
    public class TapSdk : Godot.Object
    {
        bool _rewardCached;
        public bool BannerShown { get; private set; }

        void Later(string signal) => SceneTree.Instance.Defer(() => EmitSignal(signal));

        void initsdk(int debug, string appName, string mediaKey, string clientId) => GD.Print("tapsdk: init ", appName);

        void SetBannerAD(int position)
        {
            BannerShown = true;
            GD.Print("tapsdk: banner shown");
        }

        void LoadRewardVideoAd(int position, string slot, string extra, string userId)
        {
            GD.Print("tapsdk: reward ad ", slot, " loaded");
            SceneTree.Instance.Defer(() => { _rewardCached = true; EmitSignal("TapRewardADCached"); });
        }

        void ShowRewardVideoAd()
        {
            if (!_rewardCached) { GD.Print("tapsdk: no reward ad cached"); return; }
            _rewardCached = false;
            GD.Print("tapsdk: reward ad watched");
            Later("TapRewardADOnReward");
            Later("TapRewardADClosed");
        }

        // The player closes the banner.
        public void CloseBanner()
        {
            if (!BannerShown) return;
            BannerShown = false;
            GD.Print("tapsdk: banner closed");
            Later("TapBannerADClosed");
        }
    }
}
