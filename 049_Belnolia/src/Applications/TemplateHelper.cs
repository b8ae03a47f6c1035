/*
 * Finds and fills {{name}} placeholders in text. ReplacePlaceholders collects the distinct names
 * and asks the resolver for all of them in one call. It then replaces each match whose name is in
 * the returned dictionary and leaves the rest as written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Belnolia.Applications
{
    public static class TemplateHelper
    {
        /// <summary>
        /// Group 1 is the name without its surrounding whitespace and cannot contain braces, so "{{
        /// First Name }}" yields "First Name".
        /// </summary>
        private static readonly Regex PlaceholderRegex = new Regex(@"\{\{\s*([^{}]+?)\s*\}\}", RegexOptions.Compiled);

        public static IReadOnlyList<string> GetPlaceholders(string input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            // Names differing only in case count once, and the first spelling in the text is kept.
            return PlaceholderRegex.Matches(input)
                .Cast<Match>()
                .Select(m => m.Groups[1].Value)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        public static string ReplacePlaceholders(string input, Func<IReadOnlyCollection<string>, IDictionary<string, string>> resolver)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));
            if (resolver == null)
                throw new ArgumentNullException(nameof(resolver));

            var placeholders = GetPlaceholders(input);
            var values = resolver(placeholders);

            return PlaceholderRegex.Replace(input, match =>
            {
                var key = match.Groups[1].Value;
                // Unresolved placeholders stay in the output exactly as matched, braces included.
                return values.TryGetValue(key, out var replacement) ? replacement : match.Value;
            });
        }
    }
}
