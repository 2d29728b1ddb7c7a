using MID.AddIn.Common.Logger;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;

namespace MIDRevitAddinCore.Common.Utils
{
    /// <summary>
    /// Service for resolving BuiltInParameter enum values from embedded schema resources.
    /// Supports both data (spec schema chain) and value (direct) resolution.
    /// </summary>
    public static class BuiltInParameterSchemaService
    {
        // Lazy initialization of resource dictionary
        private static readonly Lazy<Dictionary<string, string>> LazyResourceDictionary =
            new Lazy<Dictionary<string, string>>(LoadAllResources);

        // Thread-safe cache: key -> Dictionary<int value, string id>
        private static readonly Dictionary<string, Dictionary<int, string>> EnumCache =
            new Dictionary<string, Dictionary<int, string>>();
        /// <summary>
        /// Guards every read and write of EnumCache, because a plain Dictionary does not support
        /// concurrent writers.
        /// </summary>
        private static readonly object CacheLock = new object();

        /// <summary>
        /// Gets the lazily-initialized resource dictionary containing all embedded schemas.
        /// </summary>
        private static Dictionary<string, string> ResourceDictionary => LazyResourceDictionary.Value;

        /// <summary>
        /// Loads all resources from the embedded resource file dynamically.
        /// </summary>
        private static Dictionary<string, string> LoadAllResources()
        {
            // Failure paths return this empty dictionary. Lazy keeps it, so a missing resource
            // makes every later lookup return null.
            var resources = new Dictionary<string, string>();

            // Get the assembly that contains the schemas
            var assembly = typeof(BuiltInParameterSchemaService).Assembly;

            // Find the resource name dynamically (identifier from assembly)
            string resourceName = FindResourceName(assembly);
            if (resourceName == null)
            {
                Logger.Warn("Built-in parameter schema resource not found in assembly. " +
                           "Enum parameter resolution will not be available.");
                return resources;
            }

            // ResourceManager takes the base name, without the ".resources" suffix.
            ResourceManager resourceManager = new ResourceManager(resourceName, assembly);

            // Get the resource set
            ResourceSet resourceSet = resourceManager.GetResourceSet(
                CultureInfo.InvariantCulture,
                createIfNotExists: true,
                tryParents: true);

            if (resourceSet == null)
            {
                Logger.Warn($"Resource set is null for resource: {resourceName}");
                return resources;
            }

            foreach (DictionaryEntry entry in resourceSet)
            {
                // Entries whose key or value is not a string are skipped.
                if (entry.Key is string key && entry.Value is string value)
                {
                    resources[key] = value;
                }
            }

            return resources;
        }

        /// <summary>
        /// Finds the resource name by scanning manifest resource names.
        /// Looks for the file ending with 'revit_built-in_param_schemas.resources'.
        /// </summary>
        private static string FindResourceName(Assembly assembly)
        {
            // The first matching name wins, compared case-insensitively. For example,
            // "Ns.revit_built-in_param_schemas.resources" gives the base name
            // "Ns.revit_built-in_param_schemas".
            var resourceNames = assembly.GetManifestResourceNames();

            // Find the resource file ending with 'revit_built-in_param_schemas.resources'
            string resourceFileName = resourceNames.FirstOrDefault(name =>
                name.EndsWith("revit_built-in_param_schemas.resources", StringComparison.OrdinalIgnoreCase));

            if (resourceFileName == null)
            {
                return null;
            }

            // Remove '.resources' suffix to get the ResourceManager name
            return resourceFileName.Substring(0, resourceFileName.Length - ".resources".Length);
        }

        /// <summary>
        /// Gets the enum values dictionary for a parameter by its typeId.
        /// Returns a dictionary mapping int values to string ids.
        /// </summary>
        /// <param name="parameterTypeId">The typeId from parameter schema properties (typeid field)</param>
        /// <returns>Dictionary mapping int value to string id, or null if not found</returns>
        public static Dictionary<int, string> GetParameterEnumValues(string parameterTypeId)
        {
            if (string.IsNullOrEmpty(parameterTypeId))
            {
                return null;
            }

            // Check cache first (keyed by the typeId without its version)
            string cacheKey = GetBaseNameWithoutVersion(parameterTypeId);
            // The key drops the version, so "p-2.0.0" and "p-3.0.0" share one entry. Whichever
            // resolves first is returned for both.
            lock (CacheLock)
            {
                // The cached dictionary itself is returned, so a caller that modifies it changes
                // what every later caller sees.
                if (EnumCache.TryGetValue(cacheKey, out Dictionary<int, string> cached))
                {
                    return cached;
                }
            }

            try
            {
                // Try to load the parameter schema by typeId with version fallback
                string parameterSchemaJson = GetSchemaWithVersionFallback(parameterTypeId);

                // Nulls are never cached, so an unknown typeId is resolved again on every call.
                if (parameterSchemaJson == null)
                {
                    Logger.Warn($"Parameter schema not found for typeId: {parameterTypeId}");
                    return null;
                }

                // Resolve enum values from parameter schema
                var enumValues = ResolveEnumValuesFromParameterSchema(parameterSchemaJson);

                // Cache the result
                if (enumValues != null)
                {
                    // The lock is not held while resolving, so two threads may resolve the same
                    // key. The later store replaces the earlier one.
                    lock (CacheLock)
                    {
                        EnumCache[cacheKey] = enumValues;
                    }
                }

                return enumValues;
            }
            catch (Exception ex)
            {
                // Any failure, including an int conversion error in ParseEnumSchema, becomes null.
                // Callers see it as "not found".
                Logger.Error($"Error resolving enum values for parameter typeId: {parameterTypeId}", ex);
                return null;
            }
        }

        /// <summary>
        /// Gets the enum value label (string id) for a given integer value.
        /// </summary>
        /// <param name="parameterTypeId">The typeId from parameter schema properties</param>
        /// <param name="value">The integer value to look up</param>
        /// <returns>The corresponding id string, or null if not found</returns>
        public static string GetEnumValueAsString(string parameterTypeId, int value)
        {
            var enumValues = GetParameterEnumValues(parameterTypeId);
            if (enumValues != null && enumValues.TryGetValue(value, out string id))
            {
                return id;
            }
            return null;
        }

        /// <summary>
        /// Gets the integer value for an enum id string (reverse lookup).
        /// </summary>
        /// <param name="parameterTypeId">The typeId from parameter schema properties</param>
        /// <param name="valueString">The id string to look up (e.g. "group:aa094b17-...")</param>
        /// <returns>The integer value, or null if not found</returns>
        public static int? GetEnumValueAsInt(string parameterTypeId, string valueString)
        {
            if (string.IsNullOrEmpty(valueString))
            {
                return null;
            }

            var enumValues = GetParameterEnumValues(parameterTypeId);
            if (enumValues == null)
            {
                return null;
            }

            // Reverse lookup: find key by value (case-insensitive match for IDs)
            var match = enumValues.FirstOrDefault(kvp =>
                string.Equals(kvp.Value, valueString, StringComparison.OrdinalIgnoreCase));

            // Stored ids are never null, so a real match never equals the default pair (0, null).
            // With ids differing only by case, the first in enumeration order wins.
            if (!match.Equals(default(KeyValuePair<int, string>)))
            {
                return match.Key;
            }

            return null;
        }

        /// <summary>
        /// Clears the enum cache. Useful for testing or when resources are reloaded.
        /// </summary>
        public static void ClearCache()
        {
            lock (CacheLock)
            {
                EnumCache.Clear();
            }
        }

        /// <summary>
        /// Gets the raw resource string for debugging/testing purposes.
        /// </summary>
        public static string DebugGetResourceString(string key)
        {
            return TryGetResourceString(key);
        }

        /// <summary>
        /// Extracts the base name without version for schema fallback.
        /// e.g., "autodesk.revit.parameter:oleGeneralMerge.strictText-2.0.0" → "autodesk.revit.parameter:oleGeneralMerge.strictText"
        /// </summary>
        private static string GetBaseNameWithoutVersion(string typeId)
        {
            // Strips only a trailing three-part numeric version. "a:b.c-2.0.0" gives "a:b.c",
            // while "a:b-c" and "a:b-1.2" are returned unchanged.
            var match = Regex.Match(typeId, @"^(.+?)-\d+\.\d+\.\d+$");
            return match.Success ? match.Groups[1].Value : typeId;
        }

        /// <summary>
        /// Attempts to find a schema by typeId, falling back to common versions if exact match not found.
        /// </summary>
        private static string GetSchemaWithVersionFallback(string typeId)
        {
            // Try exact match first
            string result = TryGetResourceString(typeId);
            if (result != null)
            {
                return result;
            }

            // Extract base name without version
            string baseName = GetBaseNameWithoutVersion(typeId);
            // Without a version suffix there is no base name to combine with the fallback
            // versions.
            if (baseName == typeId)
            {
                // No version in the typeId, can't try alternatives
                return null;
            }

            // Try common versions in descending order
            string[] versionsToTry = { "5.0.0", "4.0.0", "3.0.0", "2.0.0", "1.0.0" };

            // The first key found wins, highest major first. If "p-2.1.0" is absent but "p-3.0.0"
            // and "p-1.0.0" exist, "p-3.0.0" is returned. Minor and patch versions other than zero
            // are never tried.
            foreach (var version in versionsToTry)
            {
                string versionedKey = baseName + "-" + version;
                result = TryGetResourceString(versionedKey);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Tries to get a resource string by key, returns null if not found.
        /// </summary>
        private static string TryGetResourceString(string key)
        {
            // Also catches an exception rethrown by the Lazy when LoadAllResources failed. Lazy
            // caches that failure, so each access throws again and yields null here.
            try
            {
                return ResourceDictionary.TryGetValue(key, out string result) ? result : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves enum values from parameter schema using the deterministic resolution chain:
        /// Method A (data): properties[id=data].typeid → fetch spec schema → its properties[id=value].typeid → enum
        /// Method B (value): properties[id=value].typeid → fetch that schema → enum
        /// </summary>
        private static Dictionary<int, string> ResolveEnumValuesFromParameterSchema(string parameterSchemaJson)
        {
            JObject parameterSchema;
            try
            {
                parameterSchema = JObject.Parse(parameterSchemaJson);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to parse parameter schema JSON", ex);
                return null;
            }

            // If "properties" is missing or is not an array, the schema has no enum.
            var propertiesArray = parameterSchema["properties"] as JArray;
            if (propertiesArray == null)
            {
                return null;
            }

            // Step 1: Iterate over properties, looking for:
            // - properties[id=data].typeid (Method A)
            // - properties[id=value].typeid (Method B)
            string dataTypeId = null;
            string valueTypeId = null;

            // A "data" entry ends the scan and takes precedence, so an earlier "value" entry is
            // ignored and a later one is never read.
            foreach (var property in propertiesArray)
            {
                var propertyId = property["id"]?.ToString();
                var typeId = property["typeid"]?.ToString();

                if (propertyId == "data" && !string.IsNullOrEmpty(typeId))
                {
                    dataTypeId = typeId;
                    break; // data package found, no need to continue
                }
                else if (propertyId == "value" && !string.IsNullOrEmpty(typeId))
                {
                    valueTypeId = typeId;
                }
            }

            // Step 2: If only a value inline package was found, its schema holds the enum directly
            if (string.IsNullOrEmpty(dataTypeId) && !string.IsNullOrEmpty(valueTypeId))
            {
                // If the value schema is missing, execution falls through. dataTypeId is still
                // empty, so null is returned below.
                string valueSchemaJson = GetSchemaWithVersionFallback(valueTypeId);
                if (valueSchemaJson != null)
                {
                    return ParseEnumSchema(valueSchemaJson);
                }
            }

            if (string.IsNullOrEmpty(dataTypeId))
            {
                return null;
            }

            // Step 3: Follow the data inline package to the spec schema
            string specSchemaJson = GetSchemaWithVersionFallback(dataTypeId);
            if (specSchemaJson == null)
            {
                return null;
            }

            JObject specSchema;
            try
            {
                specSchema = JObject.Parse(specSchemaJson);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to parse spec schema JSON", ex);
                return null;
            }

            var specPropertiesArray = specSchema["properties"] as JArray;
            if (specPropertiesArray == null)
            {
                return null;
            }

            // Step 4: Look in spec schema for properties[id=value].typeid (enum schema)
            string enumTypeId = null;

            foreach (var specProperty in specPropertiesArray)
            {
                // Unlike step 1, only a non-null token is required here. An empty typeid gives an
                // empty enumTypeId, and the check below rejects it.
                if (specProperty["id"]?.ToString() == "value" && specProperty["typeid"] != null)
                {
                    enumTypeId = specProperty["typeid"].ToString();
                    break;
                }
            }

            if (string.IsNullOrEmpty(enumTypeId))
            {
                return null;
            }

            // Step 5: Fetch enum schema and parse its values
            string enumSchemaJson = GetSchemaWithVersionFallback(enumTypeId);
            if (enumSchemaJson == null)
            {
                return null;
            }

            return ParseEnumSchema(enumSchemaJson);
        }

        /// <summary>
        /// Parses an enum schema from JSON. Supports both:
        /// - dtByEnum style: { "enum": [ { "id": "...", "value": N }, ... ] }
        /// - dtRealNumberN style: { "properties": [ { "id": "value", "value": N }, ... ] }
        /// </summary>
        private static Dictionary<int, string> ParseEnumSchema(string enumSchemaJson)
        {
            var result = new Dictionary<int, string>();

            JObject enumSchema;
            try
            {
                enumSchema = JObject.Parse(enumSchemaJson);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to parse enum schema JSON", ex);
                return null;
            }

            // Try dtByEnum style first: "enum" array
            var enumArray = enumSchema["enum"] as JArray;
            // An "enum" array takes precedence even when it is empty. In that case "properties" is
            // not read and the result is null.
            if (enumArray != null)
            {
                foreach (var item in enumArray)
                {
                    string id = item["id"]?.ToString();
                    // A value that cannot convert to int throws rather than being skipped.
                    // GetParameterEnumValues then logs the error and returns null for the whole
                    // parameter.
                    int? value = item["value"]?.ToObject<int>();

                    if (id != null && value != null)
                    {
                        // If two items share a value, the later id replaces the earlier one.
                        result[value.Value] = id;
                    }
                }
            }
            else
            {
                // Try dtRealNumberN style: "properties" array with id="value"
                var propertiesArray = enumSchema["properties"] as JArray;

                if (propertiesArray != null)
                {
                    foreach (var property in propertiesArray)
                    {
                        string id = property["id"]?.ToString();
                        int? value = property["value"]?.ToObject<int>();

                        if (id != null && value != null)
                        {
                            // Same duplicate rule as the "enum" branch: the last id wins.
                            result[value.Value] = id;
                        }
                    }
                }
            }

            // An empty result becomes null, so it is neither cached nor treated as a valid enum.
            return result.Count > 0 ? result : null;
        }
    }
}
