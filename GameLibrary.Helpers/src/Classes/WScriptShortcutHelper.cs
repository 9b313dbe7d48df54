using System;
using System.IO;
using System.Text;

namespace GameLibrary.Helpers.Classes
{
    /// <summary>
    /// Reads shortcuts from the .lnk file's own binary form (the Shell Link format), since there
    /// is no Windows Script Host to ask.
    /// </summary>
    public static class WScriptShortcutHelper
    {
        private const int HEADER_SIZE = 0x4C;
        private const uint HAS_LINK_TARGET_ID_LIST = 0x01;
        private const uint HAS_LINK_INFO = 0x02;
        private const uint HAS_NAME = 0x04;
        private const uint HAS_RELATIVE_PATH = 0x08;
        private const uint HAS_WORKING_DIR = 0x10;
        private const uint HAS_ARGUMENTS = 0x20;
        private const uint IS_UNICODE = 0x80;

        /// <summary>
        /// Null when the file cannot be read as a shortcut.
        /// </summary>
        public static WScriptShortcutData GetShortcutInfo(string shortcutPath)
        {
            try
            {
                byte[] data = File.ReadAllBytes(shortcutPath);
                if (BitConverter.ToInt32(data, 0) != HEADER_SIZE)
                {
                    return null;
                }

                uint flags = BitConverter.ToUInt32(data, 20);
                int position = HEADER_SIZE;
                if ((flags & HAS_LINK_TARGET_ID_LIST) != 0)
                {
                    position += 2 + BitConverter.ToUInt16(data, position);
                }

                var shortcut = new WScriptShortcutData { TargetPath = string.Empty };
                if ((flags & HAS_LINK_INFO) != 0)
                {
                    int linkInfoSize = BitConverter.ToInt32(data, position);
                    uint linkInfoFlags = BitConverter.ToUInt32(data, position + 8);
                    if ((linkInfoFlags & 0x01) != 0)
                    {
                        shortcut.TargetPath = readAnsiString(data, position + BitConverter.ToInt32(data, position + 16))
                            + readAnsiString(data, position + BitConverter.ToInt32(data, position + 24));
                    }
                    position += linkInfoSize;
                }

                bool isUnicode = (flags & IS_UNICODE) != 0;
                foreach (uint stringFlag in new[] { HAS_NAME, HAS_RELATIVE_PATH, HAS_WORKING_DIR, HAS_ARGUMENTS })
                {
                    if ((flags & stringFlag) == 0)
                    {
                        continue;
                    }

                    int length = BitConverter.ToUInt16(data, position) * (isUnicode ? 2 : 1);
                    string value = (isUnicode ? Encoding.Unicode : Encoding.Default).GetString(data, position + 2, length);
                    position += 2 + length;
                    if (stringFlag == HAS_WORKING_DIR)
                    {
                        shortcut.WorkingDirectory = value;
                    }
                    else if (stringFlag == HAS_ARGUMENTS)
                    {
                        shortcut.Arguments = value;
                    }
                }

                return shortcut;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string readAnsiString(byte[] data, int offset)
        {
            int end = Array.IndexOf(data, (byte)0, offset);
            return Encoding.Default.GetString(data, offset, end - offset);
        }
    }
}
