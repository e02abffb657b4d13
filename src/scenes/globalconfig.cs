/*
 * Holds shared game state, reached elsewhere as /root/Globalconfig. It stores code constants for
 * sound, privacy and difficulty, the resume flag, and two gift counters fed by score thresholds,
 * and it declares the custom signals. The SetGift*Value methods return the score to keep: 0 and
 * one more gift once the score reaches the threshold, otherwise the score unchanged. The Use*
 * methods spend one gift when one is available.
 */
using Godot;
using System;

public class globalconfig : Node
{
    public static readonly int sound_on = 1;
    public static readonly int sound_off = 2;

    public static readonly int agreeprivacy = 0;
    public static readonly int uncheckprivacy = 1;

    public static readonly int nandu_zhengjianandu = 0;
    public static readonly int nandu_random = 1;
    public static readonly int nandu_jiuhuo = 2;

    /// <summary>
    /// These are instance fields, so the thresholds can be changed at runtime through this node.
    /// </summary>
    public  int shandian_max = 350;
    public  int paixu_max = 210;

    private int _shandian_count = 0;//金
    private int _paixu_count = 0;//紫

    public bool _from_resume = false;// 用于main scene的resume赋值的参数


    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
		
    }

    // 当前分数大于等于350
    //signal
    [Signal]
    public delegate void CustomSignal_Milestone_completed(int _n);  
    public int SetGiftshandianValue(int _num)
    {
        GD.Print("SetGiftshandianValue 1:",_num);
        int _ret_num = _num;
        // With the threshold at 350, a score of 360 returns 0 and adds one gift, and the 10 points
        // above the threshold are dropped. A score of 349 is returned as is.
        if(_num>=shandian_max)
        {
            
            _ret_num = 0;
            _shandian_count ++;
            GD.Print("SetGiftshandianValue 2 clean shandian:",_shandian_count);
        }
        return _ret_num;
        
    }

    /// <summary>
    /// [Signal] registers the delegate as a signal of this node, so other nodes can connect to it
    /// by name.
    /// </summary>
    [Signal]
    public delegate void CustomSignal_shandian_completed(Vector2 _target_completed);

    //当前分数大于等于210
    public int SetGiftpaixuValue(int _num)
    {
        GD.Print("SetGiftpaixuValue 1:",_num, " count:",_paixu_count);
        int _ret_num = _num;
        if(_num>=paixu_max)
        {
            
            _ret_num = 0;
            _paixu_count ++;
            GD.Print("SetGiftpaixuValue 2 clean paixu:",_paixu_count);
        }
        return _ret_num;
    }

    public int GetGiftpaixu()
    {
        return _paixu_count;
    }

    public bool UseGiftPaixu()
    {
        bool _ret = false;
        // The count never drops below zero. False means no gift was available and nothing changed.
        if(_paixu_count >0)
        {
            _paixu_count --;
            _ret = true;
        }
        return _ret;
    }

    public int GetGiftshandian()
    {
        return _shandian_count;
    }

    public bool UseGiftshandian()
    {
        bool _ret = false;
        if(_shandian_count >0)
        {
            _shandian_count --;
            _ret = true;
        }
        return _ret;
    }



    //---------- 广告 
    [Signal]
    public delegate void CustomSignal_AD_BannerADClosed();
    [Signal]
    public delegate void CustomSignal_AD_BannerADLoadFailed();

    [Signal]
    public delegate void CustomSignal_AD_BannerADLoadSuccess();
    [Signal]
    public delegate void CustomSignal_AD_InterstitialADCached();
    [Signal]
    public delegate void CustomSignal_AD_InterstitialADFailed();
    [Signal]
    public delegate void CustomSignal_AD_InterstitialADLoadSuccess();
    [Signal]
    public delegate void CustomSignal_AD_RewardADCached();
    [Signal]
    public delegate void CustomSignal_AD_RewardADClosed();
    [Signal]
    public delegate void CustomSignal_AD_RewardADFailed();
    [Signal]
    public delegate void CustomSignal_AD_RewardADOnReward();

    public static bool IsAndroid()
    {
        // True only when the OS name compares equal to "Android".
        return OS.GetName().CompareTo("Android") == 0;
    }

}
