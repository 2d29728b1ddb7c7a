/*
 * Turns raw user-defined subcategory names into usable ones. Validate trims the name and strips
 * disallowed characters, and GetUnique adds numbered suffixes to repeated names. Both keep
 * per-instance dictionaries, so names are unique only among those passed through the same
 * instance, and the suffixes depend on call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Autodesk.BIMContent.Revit.Core.Subcategories
{
    // Minimal validation and sanitization for user-defined subcategory names.
    internal class SubcategoryNameService
    {
        /// <summary>
        /// Holds every name GetUnique has returned, including suffixed ones, so no result is handed
        /// out twice; for a base name the value is the last suffix used.
        /// </summary>
        private readonly Dictionary<string, int> _usageCounts = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _sanitizedNames = new Dictionary<string, string>();
        private readonly string _defaultUserDefinedName = "User-defined subcategory ";
        public string Validate(string raw)
        {
            if (raw == null)
                throw new ArgumentException("User-defined subcategory name cannot be null.", nameof(raw));

            var trimmed = raw.Trim();
            if (trimmed.Length == 0)
                throw new ArgumentException("User-defined subcategory name cannot be empty or whitespace.", nameof(raw));

            // Sanitize rewrites trimmed in place, so when nothing survives, trimmed is empty here
            // and every such name shares the one cached default, e.g. 'User-defined subcategory
            // 0'; GetUnique then tells them apart.
            if (Sanitize(ref trimmed))
                return trimmed;

            if (_sanitizedNames.TryGetValue(trimmed, out string sanitized))
                return sanitized;

            _sanitizedNames[trimmed] = _defaultUserDefinedName + _sanitizedNames.Count.ToString();

            return _sanitizedNames[trimmed];
        }

        /// <summary>
        /// Drops control characters, surrogate halves (so characters outside the Basic Multilingual
        /// Plane vanish whole) and the listed punctuation, writes the result back through name, and
        /// returns false for null, empty or fully stripped input.
        /// </summary>
        public static bool Sanitize(ref string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            var invalidChars = new List<char> { '\"', '\\', ':', '{', '}', '[', ']', '|', ';', '<', '>', '?',
        '`', '~' };
            var chars = new StringBuilder(name.Length);

            foreach (char ch in name)
            {
                // Only validation: skip unsupported chars or control/surrogate semantics.
                if (char.IsControl(ch) || char.IsSurrogate(ch) || invalidChars.Contains(ch))
                {
                    continue;
                }
                chars.Append(ch);
            }
            name = chars.ToString();

            return !string.IsNullOrEmpty(name);
        }

        // Make names unique deterministically.
        public string GetUnique(string validatedName)
        {
            if (validatedName == null)
                throw new ArgumentNullException(nameof(validatedName));

            if (!_usageCounts.TryGetValue(validatedName, out var count))
            {
                _usageCounts[validatedName] = 1;
                return validatedName;
            }

            // Example: the second 'Wall' finds count 1 and tries 'Wall (2)', moving on to 'Wall
            // (3)' if that was already issued; the recursive call then records the suffixed name
            // with count 1.
            do count++; while (_usageCounts.ContainsKey($"{validatedName} ({count})"));
            _usageCounts[validatedName] = count;
            return GetUnique($"{validatedName} ({count})");
        }
    }
}
