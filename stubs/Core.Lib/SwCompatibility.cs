// Stand-in for the host application's software version parser (Core.Lib.SwCompatibility).
using System;
using System.Text.RegularExpressions;

namespace Core.Lib.SwCompatibility.Interfaces
{
    /// <summary>Reads "TYPE version" texts such as "FWA 2.71.0.0" (the version may start with "v").</summary>
    public class SwVersionParser : ISwVersionParser
    {
        private static readonly Regex Pattern = new Regex(@"^\s*(?<type>\S+)\s+v?(?<version>\d+(\.\d+){1,3})\s*$", RegexOptions.IgnoreCase);

        public Version ParseVersion(string softwareVersion)
        {
            var match = Pattern.Match(softwareVersion ?? string.Empty);
            return match.Success ? Version.Parse(match.Groups["version"].Value) : null;
        }

        public string ParseType(string softwareVersion)
        {
            var match = Pattern.Match(softwareVersion ?? string.Empty);
            return match.Success ? match.Groups["type"].Value : null;
        }
    }
}
