using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace GameLibrary.IconExtractor
{
    /// <summary>
    /// Reads icons from an executable's resources (the PE resource directory), since no package
    /// served here does.
    /// </summary>
    public static class IconHelper
    {
        private const int RT_ICON = 3;
        private const int RT_GROUP_ICON = 14;
        private const int ICON_DIR_SIZE = 6;
        private const int ICON_DIR_ENTRY_SIZE = 16;

        /// <summary>
        /// The image of the index-th icon group whose size is nearest the size asked; null when the
        /// file has no such group.
        /// </summary>
        public static Icon ExtractBestFitIcon(string path, int index, Size size)
        {
            byte[] file = File.ReadAllBytes(path);
            int peHeader = BitConverter.ToInt32(file, 0x3C);
            if (BitConverter.ToUInt32(file, peHeader) != 0x00004550)
            {
                return null;
            }

            int sectionCount = BitConverter.ToUInt16(file, peHeader + 6);
            int optionalHeader = peHeader + 24;
            int optionalHeaderSize = BitConverter.ToUInt16(file, peHeader + 20);
            bool isPE32Plus = BitConverter.ToUInt16(file, optionalHeader) == 0x20B;
            int resourceRva = BitConverter.ToInt32(file, optionalHeader + (isPE32Plus ? 112 : 96) + 2 * 8);
            if (resourceRva == 0)
            {
                return null;
            }

            Func<int, int> rvaToOffset = rva =>
            {
                for (int section = optionalHeader + optionalHeaderSize, last = section + sectionCount * 40; section < last; section += 40)
                {
                    int virtualAddress = BitConverter.ToInt32(file, section + 12);
                    if (rva >= virtualAddress && rva < virtualAddress + Math.Max(BitConverter.ToInt32(file, section + 8), BitConverter.ToInt32(file, section + 16)))
                    {
                        return rva - virtualAddress + BitConverter.ToInt32(file, section + 20);
                    }
                }
                throw new InvalidDataException("RVA outside the sections");
            };
            int resources = rvaToOffset(resourceRva);

            // The entries of one directory level: (name or id, offset of its subdirectory or data).
            Func<int, Tuple<int, int>[]> entries = directory =>
                Enumerable.Range(0, BitConverter.ToUInt16(file, directory + 12) + BitConverter.ToUInt16(file, directory + 14))
                    .Select(i => Tuple.Create(BitConverter.ToInt32(file, directory + 16 + i * 8), BitConverter.ToInt32(file, directory + 20 + i * 8) & 0x7FFFFFFF))
                    .ToArray();
            // The data of a resource: the first language of the directory found for it.
            Func<Tuple<int, int>, byte[]> dataOf = entry =>
            {
                int dataEntry = resources + entries(resources + entry.Item2)[0].Item2;
                var data = new byte[BitConverter.ToInt32(file, dataEntry + 4)];
                Array.Copy(file, rvaToOffset(BitConverter.ToInt32(file, dataEntry)), data, 0, data.Length);
                return data;
            };
            Func<int, Tuple<int, int>[]> resourcesOfType = type =>
            {
                var typeEntry = entries(resources).FirstOrDefault(x => x.Item1 == type);
                return typeEntry == null ? new Tuple<int, int>[0] : entries(resources + typeEntry.Item2);
            };

            Tuple<int, int>[] groups = resourcesOfType(RT_GROUP_ICON);
            if (index >= groups.Length)
            {
                return null;
            }

            // GRPICONDIR: 6 bytes, then one 14-byte entry per image, whose last two bytes are the
            // image's RT_ICON id; a width of 0 means 256.
            byte[] group = dataOf(groups[index]);
            int best = Enumerable.Range(0, BitConverter.ToUInt16(group, 4))
                .OrderBy(i => Math.Abs((group[ICON_DIR_SIZE + i * 14] == 0 ? 256 : group[ICON_DIR_SIZE + i * 14]) - size.Width))
                .ThenByDescending(i => BitConverter.ToUInt16(group, ICON_DIR_SIZE + i * 14 + 6))
                .First();
            int imageEntry = ICON_DIR_SIZE + best * 14;
            byte[] image = dataOf(resourcesOfType(RT_ICON).First(x => x.Item1 == BitConverter.ToUInt16(group, imageEntry + 12)));

            // An .ico of that one image: the directory header, its 16-byte entry, the image.
            using (var ico = new MemoryStream())
            using (var writer = new BinaryWriter(ico))
            {
                writer.Write(new byte[] { 0, 0, 1, 0, 1, 0 });
                writer.Write(group, imageEntry, 8);
                writer.Write(image.Length);
                writer.Write(ICON_DIR_SIZE + ICON_DIR_ENTRY_SIZE);
                writer.Write(image);
                ico.Position = 0;
                return new Icon(ico);
            }
        }

        public static Icon GetAssociatedLargeIcon(string path)
        {
            return Icon.ExtractAssociatedIcon(path);
        }
    }
}
