using System.Text.RegularExpressions;

namespace GameLibrary.Common.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// Keeps letters, digits, white space and - _ . : ' (the characters kept in titles looked
        /// up on TheGamesDB).
        /// </summary>
        public static string RemoveSpecialCharacters(string value)
        {
            return Regex.Replace(value, @"[^\w\d\s\-\._:']", "");
        }
    }
}
