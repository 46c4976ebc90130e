using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SierraProp.Helpers
{
    /// <summary>
    /// Parses Sierra Chart futures symbols and converts them into TopStep ProjectX format.
    /// </summary>
    public static class SymbolNormalizer
    {
        /// <summary>
        /// Month codes in order F..Z.
        /// </summary>
        public static readonly char[] MonthCodes = { 'F', 'G', 'H', 'J', 'K', 'M', 'N', 'Q', 'U', 'V', 'X', 'Z' };

        /// <summary>
        /// Root mapping from Sierra → TopStep (ProjectX).
        /// </summary>
        public static readonly Dictionary<string, string> RootMap = new()
        {
            { "NQ",  "ENQ" },
            { "MNQ", "MNQ" },
            { "YM",  "YM"  },
            { "MYM", "MYM" },
            { "RTY", "RTY" },
            { "M2K", "M2K" },

            { "ES",  "EP"  },
            { "MES", "MES" },

            { "CL",  "CLE"  },
            { "MCL", "MCLE" },

            { "GC",  "GCE"  },
            { "MGC", "MGC" },
            { "ZB", "ZB" }

        };

        /// <summary>
        /// Year is always a full year after NormalizeYear, e.g. 25 becomes 2025.
        /// </summary>
        public record ParsedSierraSymbol(string Root, char Month, int Year);

        /// <summary>
        /// Parses a Sierra symbol like "ESU25" or "MNQZ24-CME" into root, month, and year.
        /// Supports 1–4 digit year formats (e.g., "25", "2025").
        /// </summary>
        public static ParsedSierraSymbol? ParseAnySierraSymbol(string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol))
                return null;

            // The lazy root leaves the month as the letter just before the trailing digits:
            // "MNQZ24-CME" strips to "MNQZ24", giving MNQ, Z, 24.
            var match = Regex.Match(
                StripSuffix(symbol.Trim()),
                @"^([A-Za-z0-9]+?)([FGHJKMNQUVXZ])(\d{1,4})$",
                RegexOptions.IgnoreCase);

            if (!match.Success)
                return null;

            var root = match.Groups[1].Value.ToUpperInvariant();
            var month = char.ToUpperInvariant(match.Groups[2].Value[0]);
            // At most four digits, so int.Parse cannot overflow and never sees a sign.
            var year = NormalizeYear(int.Parse(match.Groups[3].Value));

            return new ParsedSierraSymbol(root, month, year);
        }

        /// <summary>
        /// Removes any "-XXX" suffix (like "-CME" or "-1") from the symbol.
        /// </summary>
        private static string StripSuffix(string symbol)
        {
            // Cuts at the first '-', '_' or '.'; a symbol starting with one becomes empty and
            // fails the match.
            int dashIndex = symbol.IndexOfAny(new[] { '-', '_', '.' });
            if (dashIndex == -1) return symbol;
            return symbol.Substring(0, dashIndex);
        }

        /// <summary>
        /// Normalizes a year from any format (1–4 digits) to full 4-digit year.
        /// e.g. 5 → 2025, 25 → 2025, 2025 → 2025
        /// </summary>
        private static int NormalizeYear(int rawYear)
        {
            if (rawYear < 0)
                throw new ArgumentOutOfRangeException(nameof(rawYear));

            // Single-digit years like 5 = 2025
            if (rawYear < 10)
                return 2020 + rawYear; // rolls 5 → 2025

            // Two-digit years like 25 = 2025
            if (rawYear < 100)
                return 2000 + rawYear;

            // Otherwise assume already a full 4-digit year
            return rawYear;
        }

        /// <summary>
        /// Converts a Sierra symbol to TopStep ProjectX format: CON.F.US.MNQ.H25
        /// </summary>
        public static string ConvertToProjectX(string sierraSymbol)
        {
            var parsed = ParseAnySierraSymbol(sierraSymbol);
            // Unparseable input is returned as given, not as a ProjectX id.
            if (parsed == null)
                return sierraSymbol;

            // Roots missing from RootMap are used as parsed, e.g. "ZN" stays "ZN".
            string projectXRoot = RootMap.TryGetValue(parsed.Root, out var mappedRoot)
                ? mappedRoot
                : parsed.Root;

            // TopStep: "H" for March, not "03"
            string monthLetter = parsed.Month.ToString();
            // Only the last two digits are kept: 2025 gives "25", 2005 gives "05".
            var yy = (parsed.Year % 100).ToString("00");

            // e.g. "ESU25" becomes "CON.F.US.EP.U25".
            return $"CON.F.US.{projectXRoot}.{monthLetter}{yy}";
        }
        /// <summary>
        /// Accepts either a Sierra symbol or a ProjectX id and scales the price by the Sierra root.
        /// </summary>
        public static decimal NormalizePrice(string sierraSymbol,decimal price)
        {
            string root;

            // ProjectX ids are mapped back through RootMap by their fourth dot segment; an unknown
            // segment yields a null root.
            if (sierraSymbol.StartsWith("CON"))
                        root = RootMap.FirstOrDefault(x => x.Value == sierraSymbol.Split('.')[3]).Key;
            else
                root = ParseAnySierraSymbol(sierraSymbol)?.Root;

            // A null root falls to the default branch and leaves the price unchanged.
            switch (root)
            {
                case "GC":
                    const decimal factorGC = 10m;   // TV GC = 10 × Sierra GC
                    return price * factorGC;
                case "MGC":
                    const decimal factorMGC = 10m;   // TV GC = 10 × Sierra GC
                    return price * factorMGC;
                case "CL":
                    // Decimal Math.Round uses banker's rounding, so 76.245 becomes 76.24.
                    return Math.Round(price, 2);        // e.g. 76.2417 → 76.24
                case "MCL":
                    return Math.Round(price, 2);        // micro CL same tick scale
                default:
                    return price;                       // indices and others unchanged
            }
        }
    }
}
