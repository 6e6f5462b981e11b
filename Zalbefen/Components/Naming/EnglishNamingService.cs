/*
 * Converts English nouns between singular and plural, and is the naming service the locator hands
 * out. Both directions share one path. Blank input and uncountable words come back unchanged. Next
 * the irregular table is searched, and only after that is the first matching suffix rule applied.
 * The tables and rules are static and built once, and the private constructor leaves Instance as
 * the only object.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Zalbefen.Services;

namespace Zalbefen.Components.Naming
{
    /// <summary>
    /// Pluralizes and singularizes English nouns: irregular words, words with no plural, then the
    /// regular suffix rules. The case of the first letter is kept.
    /// </summary>
    public sealed class EnglishNamingService : INamingService
    {
        public static readonly EnglishNamingService Instance = new EnglishNamingService();

        private static readonly string[,] irregulars =
        {
            { "person", "people" }, { "man", "men" }, { "woman", "women" }, { "child", "children" },
            { "mouse", "mice" }, { "goose", "geese" }, { "foot", "feet" }, { "tooth", "teeth" },
            { "ox", "oxen" }, { "datum", "data" }, { "index", "indices" }, { "criterion", "criteria" },
        };

        /// <summary>
        /// The word is lowered before it is compared, so 'Sheep' and 'SHEEP' both come back exactly
        /// as given.
        /// </summary>
        private static readonly string[] uncountables = { "equipment", "information", "rice", "money", "series", "species", "sheep", "fish", "deer", "news" };

        /// <summary>
        /// Pattern and replacement pairs, tried in order; the first matching pattern wins.
        /// </summary>
        private static readonly Tuple<Regex, string>[] pluralRules =
        {
            Rule("(?<=[^aeiou])y$", "ies"),
            Rule("(s|x|z|ch|sh)$", "$1es"),
            Rule("$", "s"),
        };

        /// <summary>
        /// The last rule matches every word and removes nothing, so words ending in 'ss', such as
        /// 'Glass', come back unchanged.
        /// </summary>
        private static readonly Tuple<Regex, string>[] singularRules =
        {
            Rule("(?<=[^aeiou])ies$", "y"),
            Rule("(ss|x|z|ch|sh)es$", "$1"),
            Rule("(?<!s)s$", ""),
            Rule("$", ""),
        };

        private EnglishNamingService()
        {
        }

        public CultureInfo Culture
        {
            get { return CultureInfo.GetCultureInfo("en"); }
        }

        public string Pluralize(string singular)
        {
            // 0 and 1 are the singular and plural columns of the irregular table.
            return Convert(singular, 0, 1, pluralRules);
        }

        public string Singularize(string plural)
        {
            return Convert(plural, 1, 0, singularRules);
        }

        private static string Convert(string word, int from, int to, Tuple<Regex, string>[] rules)
        {
            if (string.IsNullOrEmpty(word))
                return word;

            var lower = word.ToLowerInvariant();
            if (uncountables.Contains(lower))
                return word;

            // A word already in the target form is returned as it is, so Pluralize('people') gives
            // 'people'. Otherwise the source form is swapped and the word's own first letter is
            // kept: 'Person' becomes 'P' + 'eople'.
            for (int i = 0; i < irregulars.GetLength(0); i++)
            {
                if (lower == irregulars[i, to])
                    return word;

                if (lower == irregulars[i, from])
                    return word.Substring(0, 1) + irregulars[i, to].Substring(1);
            }

            // First never throws here, because each rule list ends with the pattern '$', which
            // matches any word.
            var rule = rules.First(r => r.Item1.IsMatch(word));
            return rule.Item1.Replace(word, rule.Item2, 1);
        }

        private static Tuple<Regex, string> Rule(string pattern, string replacement)
        {
            return Tuple.Create(new Regex(pattern, RegexOptions.IgnoreCase), replacement);
        }
    }
}
