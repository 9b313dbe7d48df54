// Stand-in for the maker's NetTools library: path combining with existence checks.
using System;
using System.IO;

namespace SOLRATRA.NetTools.Helpers
{
    public static class PathHelper
    {
        /// <summary>
        /// False when a part is null or holds characters that a path cannot hold.
        /// </summary>
        public static bool CombinePath(string[] parts, out string path)
        {
            path = null;
            try
            {
                path = Path.Combine(parts);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public static bool CombinePathAndCheckFileExists(string[] parts, out string path)
        {
            return CombinePath(parts, out path) && File.Exists(path);
        }

        public static bool CombinePathAndCheckFileExists(string[] parts)
        {
            return CombinePathAndCheckFileExists(parts, out _);
        }

        public static bool CombinePathAndCheckFileExists(string path1, string path2)
        {
            return CombinePathAndCheckFileExists(new[] { path1, path2 }, out _);
        }

        public static bool CombinePathAndCheckDirectoryExists(string path1, string path2)
        {
            return CombinePath(new[] { path1, path2 }, out string path) && Directory.Exists(path);
        }
    }
}
