using Godot;

public class SaveDataToLocal : Node2D
{
    string db_path = "user://0x03";
    string userdata_db_path = "user://0xd1";
    Godot.Collections.Dictionary data_hash = new Godot.Collections.Dictionary();
    string _db_pwd = "0x2";
    public override void _Ready()
    {
        _db_pwd = "0x"+OS.GetUniqueId();
    }
    
    private void Setdata(Godot.Collections.Dictionary _data)
    {
        var file = new File();
        if(file.OpenEncryptedWithPass(db_path, File.ModeFlags.Write, _db_pwd) == Error.Ok)
        {
            file.StoreVar(_data);
            file.Close();			
        }
    }
    public void initdata()
    {
        File file = new File();
        // Defaults are written only when no settings file exists, so existing settings are never
        // overwritten here.
        if (!file.FileExists(this.db_path))
        if (file.OpenEncryptedWithPass(db_path, File.ModeFlags.Write,_db_pwd) == Error.Ok)
        {
            Godot.Collections.Dictionary d = new Godot.Collections.Dictionary();
            d.Add("default" , "93821");
            d.Add("prekey", "0x0000f");
            d.Add("stars", 0);
            d.Add("resume" , 0);
            d.Add("fromresume" , 0);
            d.Add("sound" , globalconfig.sound_on);
            d.Add("AgreePrivacy",globalconfig.uncheckprivacy);
            
            file.StoreVar(d);
            file.Close();			
        }
    }

    public void SaveUserData(Godot.Collections.Dictionary d)
    {
        var file = new File();
        if(file.OpenEncryptedWithPass(userdata_db_path, File.ModeFlags.Write, _db_pwd) == Error.Ok)
        {
            file.StoreVar(d);
            file.Close();			
        }
    }

    public Godot.Collections.Dictionary GetUserData()
    {
        Godot.Collections.Dictionary d = new Godot.Collections.Dictionary();
        var file = new File();
        if(file.OpenEncryptedWithPass(userdata_db_path, File.ModeFlags.Read, _db_pwd) == Error.Ok)
        {
            // The as cast yields null when the stored value is not a dictionary.
            d = file.GetVar() as Godot.Collections.Dictionary;
            file.Close();			
        }

        return d;
    }

    public bool GetResumeStatus()
    {
        // resume is stored as an int, 1 for true and 0 for false, exactly as SetResumeStatus
        // writes it.
        return (int)Getdata()["resume"] == 1;
    }
    public void SetAgreePrivacy(bool _status)
    {
        Godot.Collections.Dictionary d = Getdata();
        if(_status)
            d["AgreePrivacy"] = globalconfig.agreeprivacy;
        else
            d["AgreePrivacy"] = globalconfig.uncheckprivacy;
        Setdata(d);
    }
    public bool IsAgreePrivacy()
    {
        // Consent is stored as one of the globalconfig constants, not as a bool, so it is compared
        // as an int.
        return (int)Getdata()["AgreePrivacy"] == globalconfig.agreeprivacy;
    }
    Godot.Collections.Dictionary Getdata()
    {
        Godot.Collections.Dictionary d = new Godot.Collections.Dictionary() ;

        var file = new File();
        if(file.OpenEncryptedWithPass(db_path, File.ModeFlags.Read, _db_pwd) == Error.Ok)
        {
            d = file.GetVar() as Godot.Collections.Dictionary;
            file.Close();			
        }

        return d;
    }

    public int GetSoundStatus()
    {
        return (int)Getdata()["sound"];
    }
    public void SetSoundStatus(int _sound_status)
    {
        Godot.Collections.Dictionary d = Getdata();
        d["sound"]  = _sound_status;
        Setdata(d);
    }
    public void SetResumeStatus(bool _status)
    {
        Godot.Collections.Dictionary d = Getdata();
        d["resume"] = _status ? 1 : 0;
        Setdata(d);
    }
}
