// Stand-in for the maker's NetTools library: conversions between string and SecureString.
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SOLRATRA.NetTools.Helpers
{
    public static class SecureStringHelper
    {
        public static SecureString ConvertToSecureString(string value)
        {
            var secureString = new SecureString();
            foreach (char c in value)
            {
                secureString.AppendChar(c);
            }
            return secureString;
        }

        public static string ConvertToString(this SecureString value)
        {
            IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer, value.Length);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
