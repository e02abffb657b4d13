// Stand-in for Godot 3.5's engine API: File, with user:// in a folder of this machine and AES-encrypted files.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Godot
{
    public class File : Resource
    {
        public enum ModeFlags { Read = 1, Write = 2, ReadWrite = 3, WriteRead = 7 }

        // user:// is GODOT_USER_DIR, else the folder Godot uses on a desktop.
        public static string UserDir => Environment.GetEnvironmentVariable("GODOT_USER_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "godot", "app_userdata", "8192");

        string _path;
        byte[] _key;
        BinaryWriter _writer;
        BinaryReader _reader;

        static string RealPath(string path) => path.StartsWith("user://") ? Path.Combine(UserDir, path.Substring(7)) : path;

        public bool FileExists(string path) => System.IO.File.Exists(RealPath(path));

        // Layout: IV (16 bytes), MD5 of the plain data (16), AES-CBC data; a wrong password fails the MD5 check.
        public Error OpenEncryptedWithPass(string path, ModeFlags modeFlags, string pass)
        {
            // This layout is not Godot's encrypted file format, so a file written by one cannot be
            // opened by the other.
            _path = RealPath(path);
            _key = SHA256.HashData(Encoding.UTF8.GetBytes(pass));
            // Any mode other than Write is treated as read-only, and written data reaches disk
            // only on Close.
            if (modeFlags == ModeFlags.Write)
            {
                _writer = new BinaryWriter(new MemoryStream());
                return Error.Ok;
            }
            if (!System.IO.File.Exists(_path)) return Error.FileNotFound;
            var data = System.IO.File.ReadAllBytes(_path);
            try
            {
                using var aes = Aes.Create();
                aes.Key = _key;
                var plain = aes.DecryptCbc(data.AsSpan(32), data.AsSpan(0, 16));
                if (!MD5.HashData(plain).SequenceEqual(data.Skip(16).Take(16))) return Error.FileCorrupt;
                _reader = new BinaryReader(new MemoryStream(plain));
                return Error.Ok;
            }
            catch (CryptographicException)
            {
                return Error.FileCorrupt;
            }
        }

        /// <summary>
        /// fullObjects is ignored, and only null, bool, int, float, string, Vector2 and the two
        /// collections can be stored; any other type, such as Color or double, throws, while
        /// Godot's store_var serializes any Variant.
        /// </summary>
        public void StoreVar(object value, bool fullObjects = false) => Write(value);
        public object GetVar(bool allowObjects = false) => Read();

        public void Close()
        {
            if (_writer != null)
            {
                var plain = ((MemoryStream)_writer.BaseStream).ToArray();
                using var aes = Aes.Create();
                aes.Key = _key;
                aes.GenerateIV();
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                System.IO.File.WriteAllBytes(_path, aes.IV.Concat(MD5.HashData(plain)).Concat(aes.EncryptCbc(plain, aes.IV)).ToArray());
            }
            _writer = null;
            _reader = null;
        }

        // Each value is kept with its type, so an int comes back an int.
        void Write(object v)
        {
            switch (v)
            {
                case null: _writer.Write((byte)0); break;
                case bool b: _writer.Write((byte)1); _writer.Write(b); break;
                case int i: _writer.Write((byte)2); _writer.Write(i); break;
                case float f: _writer.Write((byte)3); _writer.Write(f); break;
                case string s: _writer.Write((byte)4); _writer.Write(s); break;
                case Vector2 p: _writer.Write((byte)5); _writer.Write(p.x); _writer.Write(p.y); break;
                case Collections.Dictionary d:
                    _writer.Write((byte)6); _writer.Write(d.Count);
                    foreach (var kv in d) { Write(kv.Key); Write(kv.Value); }
                    break;
                case Collections.Array a:
                    _writer.Write((byte)7); _writer.Write(a.Count);
                    foreach (var x in a) Write(x);
                    break;
                default: throw new ArgumentException("File.StoreVar: cannot store " + v.GetType());
            }
        }

        object Read()
        {
            switch (_reader.ReadByte())
            {
                case 1: return _reader.ReadBoolean();
                case 2: return _reader.ReadInt32();
                case 3: return _reader.ReadSingle();
                case 4: return _reader.ReadString();
                case 5: return new Vector2(_reader.ReadSingle(), _reader.ReadSingle());
                case 6:
                    var d = new Collections.Dictionary();
                    for (int n = _reader.ReadInt32(); n > 0; n--) d[Read()] = Read();
                    return d;
                case 7:
                    var a = new Collections.Array();
                    for (int n = _reader.ReadInt32(); n > 0; n--) a.Add(Read());
                    return a;
                default: return null;
            }
        }
    }
}
