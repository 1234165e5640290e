// Stand-in for the Kayako client's helpers (KayakoRestApi.Utilities.Utility).
using System;

namespace KayakoRestApi.Utilities
{
    public static class Utility
    {
        public static string UriEscape(string value)
        {
            return Uri.EscapeDataString(value);
        }
    }
}
