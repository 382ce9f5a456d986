/*
 * Splits SystemInfo.operatingSystem into a name and a numeric version, parsing the string again on
 * each property read.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Tornevio
{
    public static class SysInfoHelper
    {
        // "iPhone OS 6.1.3", "Android OS 4.4.2 / API-19 (KOT49H)": the name, then the version.
        private static Match ParseOS()
        {
            // Group 1 takes every leading non-digit and group 2 the first dotted number, so
            // "Android OS 4.4.2 / API-19" gives the name "Android OS" and the version 4, 4, 2.
            return Regex.Match(SystemInfo.operatingSystem ?? string.Empty, @"^(\D*)(\d+(?:\.\d+)*)?");
        }

        public static string OSName
        {
            get { return ParseOS().Groups[1].Value.Trim(); }
        }

        public static int[] OSVersion
        {
            get
            {
                var version = ParseOS().Groups[2].Value;
                return version.Length == 0 ? new int[0] : Array.ConvertAll(version.Split('.'), int.Parse);
            }
        }
    }
}
