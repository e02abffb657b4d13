/*
 * Wraps an ad SDK exposed as the tapsdk engine singleton. _Ready initialises it and connects its
 * banner and reward signals, and reward events are re-emitted as custom signals on the global
 * config. A repeating timer re-shows the banner after the user closes it while keep-showing is on.
 * When the singleton is absent, _tapad stays null, so the public methods require it to exist.
 */
using Godot;
using System;

public class TapAdScene : Godot.Node
{
	Godot.Object _tapad;
	bool _IsKeepShowingBanner;
	bool _IsCloseBanner;
	Timer _BannerTimer;

	globalconfig _gc;
	public override void _Ready()
	{
		_BannerTimer = new Timer();
		AddChild(_BannerTimer);
		_BannerTimer.Connect("timeout",this,"_on_BannerTimer_timeout");

		
		_gc = GetTree().Root.GetNode("/root/Globalconfig") as globalconfig;
		if(Godot.Engine.HasSingleton("tapsdk"))
		{
			_tapad = Godot.Engine.GetSingleton("tapsdk");
			_tapad.Call("initsdk" , 0, "这不是2048","YOUR_TAP_MEDIA_KEY","YOUR_TAP_CLIENT_ID");
			
			_tapad.Connect("TapBannerADClosed" , this,"CallbackBannerADClosed");

			_tapad.Connect("TapRewardADCached",this,"CallbackRewardCached");
			
			_tapad.Connect("TapRewardADOnReward",this,"CallbackRewardOn");
			
			_tapad.Connect("TapRewardADClosed",this,"CallbackRewardClosed");
		}
	}
	
	void CallbackRewardOn()
	{
		_gc.EmitSignal("CustomSignal_AD_RewardADOnReward");
	}
	
	void CallbackRewardClosed()
	{
		_gc.EmitSignal("CustomSignal_AD_RewardADClosed");
	}
	
	void CallbackRewardCached()
	{
		_gc.EmitSignal("CustomSignal_AD_RewardADCached");
	}
	
	void CallbackBannerADClosed()
	{
		_IsCloseBanner = true;
	}
	void _on_BannerTimer_timeout()
	{
		// Only a banner the user has closed is re-shown; ShowBanner then restarts the timer with a
		// fresh random wait.
		if(_IsKeepShowingBanner && _IsCloseBanner)
		{
			_IsCloseBanner= false;
			ShowBanner(_IsKeepShowingBanner);
		}
	}
	public void ShowBanner(bool IsKeepShow)
	{
		_IsKeepShowingBanner = IsKeepShow;
		this._tapad.Call("SetBannerAD" ,0);
		_BannerTimer.Stop();
		
		if(_IsKeepShowingBanner)
		{
			
			Random r = new Random(Guid.NewGuid().GetHashCode());
			
			// Next excludes its upper bound, so the wait is 25 to 49 whole seconds.
			_BannerTimer.WaitTime = r.Next(25,50);
			_BannerTimer.OneShot = false;
			_BannerTimer.Start();
		}
	}

	public void LoadReward()
	{
		this._tapad.Call("LoadRewardVideoAd" , 0,"rewardvideoad1","" , OS.GetUniqueId());
	}

	public void ShowReward()
	{
		this._tapad.Call("ShowRewardVideoAd");
	}
}
