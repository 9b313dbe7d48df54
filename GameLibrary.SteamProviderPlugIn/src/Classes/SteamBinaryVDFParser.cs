/*
 * Reads the binary appinfo cache into nested dictionaries keyed by appid string. `parse` checks
 * the header, skips to offset 8 and walks app records until a zero appid. Each record's key/value
 * tree is read recursively into dictionaries holding strings, ints, longs or child dictionaries.
 * Any read failure ends parsing quietly, and records read before it stay in `AppInfos`.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using System;
using System.Threading.Tasks;


namespace GameLibrary.SteamProviderPlugIn.Classes
{
    class SteamBinaryVDFParser
    {
        public Dictionary<string, object> AppInfos { get { return _appInfos; } }
        /// <summary>
        /// Clears and refills the shared `_appInfos` on a pool thread, so callers must wait on the
        /// returned task before reading `AppInfos`.
        /// </summary>
        public Task parse(string vdfPath)
        {
            return Task.Run(
                    () =>
                    {
                        _appInfos.Clear();
                        try
                        {
                            // FileShare.ReadWrite lets the file be read while another process
                            // still has it open for writing.
                            using (BinaryReader reader = new BinaryReader(File.Open(vdfPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                            {
                                // The first byte is not checked; only the second and third must be
                                // 'D' and 'V', otherwise the result stays empty.
                                reader.ReadByte();
                                if(reader.ReadByte() != 'D' || reader.ReadByte() != 'V')
                                {
                                    return;
                                }
                                reader.BaseStream.Seek(8, SeekOrigin.Begin);
                                readAppEntries(reader);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });
        }
        private Dictionary<string, object> _appInfos = new Dictionary<string, object>();

        private void readAppEntries(BinaryReader reader)
        {          
            while (readAppEntry(reader) != 0) ;
        }
        /// <summary>
        /// Returns the appid so the caller loop stops at the zero terminator. When an appid
        /// repeats, the dictionary built here is not stored and the first record's data is kept.
        /// </summary>
        private uint readAppEntry(BinaryReader reader)
        {
            uint appid = reader.ReadUInt32();
            if (appid == 0)
            {
                return appid;
            }
            Dictionary<string, object> appInfo = new Dictionary<string, object>();
            if (!_appInfos.ContainsKey(appid.ToString()))
            {
                _appInfos.Add(appid.ToString(), appInfo);
            }
            // Skips the 45 bytes that follow the appid and a null-terminated string, neither of
            // which is kept.
            reader.BaseStream.Seek(45, SeekOrigin.Current);
            readStr(reader);
            appInfo.Add("name", appid);
            Dictionary<string, object> entries = new Dictionary<string, object>();
            appInfo.Add("entries", entries);
            readEntries(reader, entries);
            reader.ReadByte();
            return appid;
        }
        private void readEntries(BinaryReader reader, Dictionary<string, object> entries)
        {
            while (readEntry(reader, entries) != 8);
        }

        /// <summary>
        /// Returns the type byte; 8 closes the current container and makes `readEntries` return one
        /// level up.
        /// </summary>
        private byte readEntry(BinaryReader reader, Dictionary<string, object> entries)
        {
            byte type = reader.ReadByte();
            if (type == 8)
            {
                return type;
            }
            string key = readStr(reader);
            switch (type)
            {
                case 0x00:
                    Dictionary<string, object> container = new Dictionary<string, object>();
                    // Duplicate keys keep the first value, but the nested block is still read so
                    // the stream stays aligned.
                    if (!entries.ContainsKey(key))
                    {
                        entries.Add(key, container);
                    }
                    readEntries(reader, container);
                    break;
                case 0x01:
                    string strValue = readStr(reader);
                    if (!entries.ContainsKey(key))
                    {
                        entries.Add(key, strValue);
                    }
                    break;
                case 0x02:
                    int int32Value = reader.ReadInt32();
                    if (!entries.ContainsKey(key))
                    {
                        entries.Add(key, int32Value);
                    }
                    break;
                case 0x07:
                    long int64Value = reader.ReadInt64();
                    if (!entries.ContainsKey(key))
                    {
                        entries.Add(key, int64Value);
                    }
                    break;
                // Other type codes consume only the key, so any value bytes after it are read as
                // the next entry.
                default:
                    break;
            }
            return type;
        }

        /// <summary>
        /// Collects bytes up to a zero byte and decodes them as UTF-8; a missing terminator ends in
        /// an end-of-stream exception, which `parse` catches.
        /// </summary>
        private string readStr(BinaryReader reader)
        {
            MemoryStream chars = new MemoryStream();
            byte readByte = reader.ReadByte();
            while (readByte != 0)
            {
                chars.WriteByte(readByte);
                readByte = reader.ReadByte();
            }
            return Encoding.UTF8.GetString(chars.ToArray());
        }
    }
}
