// Replaces the FuzzyString package (not served here): approximate string equality from the longest common
// subsequence, the longest common substring and the Jaro-Winkler similarity, as LogisticAssignActivity asks for it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FuzzyString
{
    public enum FuzzyStringComparisonOptions { UseJaroWinklerDistance, UseLongestCommonSubsequence, UseLongestCommonSubstring }

    public enum FuzzyStringComparisonTolerance { Strong }

    public static class ComparisonMetrics
    {
        /// <summary>The largest mean distance that still counts as equal under the strong tolerance.</summary>
        const double StrongLimit = 0.25;

        /// <summary>
        /// True when the mean of the chosen distances (0 the same, 1 nothing in common) stays under the tolerance's
        /// limit. Case is ignored; with no option chosen only equal strings match.
        /// </summary>
        public static bool ApproximatelyEquals(this string source, string target, List<FuzzyStringComparisonOptions> options, FuzzyStringComparisonTolerance tolerance)
        {
            string a = (source ?? string.Empty).ToLowerInvariant(), b = (target ?? string.Empty).ToLowerInvariant();
            if (a == b)
                return true;
            var distances = options.Distinct().Select(o => Distance(o, a, b)).ToList();
            return distances.Count > 0 && distances.Average() < StrongLimit;
        }

        static double Distance(FuzzyStringComparisonOptions option, string a, string b)
        {
            int longer = Math.Max(a.Length, b.Length);
            switch (option)
            {
                case FuzzyStringComparisonOptions.UseLongestCommonSubsequence:
                    return 1.0 - (double)CommonLength(a, b, false) / longer;
                case FuzzyStringComparisonOptions.UseLongestCommonSubstring:
                    return 1.0 - (double)CommonLength(a, b, true) / longer;
                default:
                    return 1.0 - JaroWinkler(a, b);
            }
        }

        /// <summary>Length of the longest common substring (contiguous) or subsequence (in order, gaps allowed).</summary>
        static int CommonLength(string a, string b, bool contiguous)
        {
            var previous = new int[b.Length + 1];
            var current = new int[b.Length + 1];
            int best = 0;
            for (int i = 1; i <= a.Length; i++)
            {
                for (int j = 1; j <= b.Length; j++)
                {
                    if (a[i - 1] == b[j - 1])
                        current[j] = previous[j - 1] + 1;
                    else
                        current[j] = contiguous ? 0 : Math.Max(previous[j], current[j - 1]);
                    best = Math.Max(best, current[j]);
                }
                var swap = previous;
                previous = current;
                current = swap;
            }
            return best;
        }

        /// <summary>Jaro similarity raised by up to four shared leading characters (scale 0.1).</summary>
        static double JaroWinkler(string a, string b)
        {
            if (a.Length == 0 || b.Length == 0)
                return 0;
            int window = Math.Max(0, Math.Max(a.Length, b.Length) / 2 - 1);
            var aMatched = new bool[a.Length];
            var bMatched = new bool[b.Length];
            int matches = 0;
            for (int i = 0; i < a.Length; i++)
            {
                for (int j = Math.Max(0, i - window); j < Math.Min(b.Length, i + window + 1); j++)
                {
                    if (!bMatched[j] && a[i] == b[j])
                    {
                        aMatched[i] = bMatched[j] = true;
                        matches++;
                        break;
                    }
                }
            }
            if (matches == 0)
                return 0;
            int outOfOrder = 0;
            for (int i = 0, j = 0; i < a.Length; i++)
            {
                if (!aMatched[i])
                    continue;
                while (!bMatched[j])
                    j++;
                if (a[i] != b[j++])
                    outOfOrder++;
            }
            double m = matches;
            double jaro = (m / a.Length + m / b.Length + (m - outOfOrder / 2.0) / m) / 3;
            int prefix = 0;
            while (prefix < 4 && prefix < Math.Min(a.Length, b.Length) && a[prefix] == b[prefix])
                prefix++;
            return jaro + prefix * 0.1 * (1 - jaro);
        }
    }
}
