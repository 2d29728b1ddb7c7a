/*
 * Builds an RFAAnalyticsData from a BCD document in two passes, one over subcategories and one
 * over geometry, both writing into the same data object. ExtractFromBCD stamps the version and
 * timestamp first, then calls each pass; both read the same Geometries array but set different
 * properties, so their order does not change the result. Null collections and null entries are
 * skipped rather than failing, and an exception falls back to an all-zero result. Geometry type
 * comes from the asset's GeometryType, or from the source file extension when that is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.BIMContent.Revit.Core.Utils;
using Autodesk.BIMContent.BCD.Model;

namespace Autodesk.BIMContent.Revit.Core.Analytics
{
    /// <summary>
    /// Extracts analytics data from BCD documents.
    /// Counts subcategories and geometry elements for analytics tracking.
    /// </summary>
    public static class RFAAnalyticsExtractor
    {
        /// <summary>
        /// Extracts analytics data from an existing BCD document.
        /// </summary>
        /// <param name="bcdDocument">The BCD document to extract analytics from.</param>
        /// <returns>RFAAnalyticsData containing counts and statistics.</returns>
        public static RFAAnalyticsData ExtractFromBCD(Document bcdDocument)
        {
            // A null document yields zeros with a fresh timestamp instead of throwing.
            if (bcdDocument == null)
            {
                Logger.Instance.Warning("BCD document is null, returning empty analytics");
                return RFAAnalyticsData.CreateEmpty();
            }

            try
            {
                var data = new RFAAnalyticsData
                {
                    SchemaVersion = RFAAnalyticsSchema.CurrentSchemaVersion,
                    GenerationTimestamp = DateTime.UtcNow.ToString("o")
                };

                // Extract subcategory analytics
                ExtractSubcategoryAnalytics(bcdDocument.Subcategories, bcdDocument.Geometries, data);

                // Extract geometry analytics
                ExtractGeometryAnalytics(bcdDocument.Geometries, bcdDocument.GeometryAssets, data);

                Logger.Instance.Info($"Extracted analytics: {data}");
                return data;
            }
            catch (Exception ex)
            {
                // A failure discards counts already written and returns an all-zero object, so
                // callers get a non-null result on every path.
                Logger.Instance.Error($"Error extracting analytics from BCD: {ex.Message}");
                return RFAAnalyticsData.CreateEmpty();
            }
        }

        /// <summary>
        /// Extracts subcategory analytics from BCD subcategories and geometry elements.
        /// </summary>
        private static void ExtractSubcategoryAnalytics(
            IDictionary<string, Subcategory> subcategories,
            GeometryElement[] geometries,
            RFAAnalyticsData data)
        {
            // With no subcategory dictionary, nothing can be classed as built-in or custom, so
            // usage is reported as none even if elements carry subcategory ids.
            if (subcategories == null || subcategories.Count == 0)
            {
                data.HasSubcategory = false;
                data.BuiltInSubcategoriesUsed = 0;
                data.CustomSubcategoriesUsed = 0;
                return;
            }

            // Determine which subcategories are actually used by geometry elements
            var usedSubcategoryIds = new HashSet<string>();
            // Collects distinct ids, so ten elements on one subcategory count as one use.
            if (geometries != null)
            {
                foreach (var geom in geometries)
                {
                    if (geom != null && !string.IsNullOrEmpty(geom.SubcategoryId))
                    {
                        usedSubcategoryIds.Add(geom.SubcategoryId);
                    }
                }
            }

            // If no geometry elements have subcategories assigned, then HasSubcategory is false
            if (usedSubcategoryIds.Count == 0)
            {
                // Subcategories that exist but are assigned to no element do not count as used.
                data.HasSubcategory = false;
                data.BuiltInSubcategoriesUsed = 0;
                data.CustomSubcategoriesUsed = 0;
                Logger.Instance.Debug("Subcategory analytics: No geometry elements reference subcategories");
                return;
            }

            // Set from the referenced ids alone: an id absent from the dictionary still makes this
            // true, though it adds to neither count.
            data.HasSubcategory = true;

            // Count built-in vs custom subcategories (only those actually used)
            int builtInCount = 0;
            int customCount = 0;

            // Example: a dictionary {A built-in, B custom, C built-in} with elements on A, A, B
            // and an unknown Z gives BuiltIn=1 and Custom=1; C is unused and Z is not in the
            // dictionary.
            foreach (var subcat in subcategories)
            {
                if (subcat.Value != null && usedSubcategoryIds.Contains(subcat.Key))
                {
                    // UserDefined marks a custom subcategory; every other used entry counts as
                    // built-in.
                    if (subcat.Value.UserDefined)
                    {
                        customCount++;
                    }
                    else
                    {
                        builtInCount++;
                    }
                }
            }

            data.BuiltInSubcategoriesUsed = builtInCount;
            data.CustomSubcategoriesUsed = customCount;

            Logger.Instance.Debug($"Subcategory analytics: HasSubcategory={data.HasSubcategory}, " +
                                 $"BuiltIn={builtInCount}, Custom={customCount}, " +
                                 $"UsedSubcategoryIds={usedSubcategoryIds.Count}");
        }

        /// <summary>
        /// Extracts geometry element counts and breakdowns.
        /// </summary>
        private static void ExtractGeometryAnalytics(
            GeometryElement[] geometries,
            IDictionary<string, GeometryAsset> geometryAssets,
            RFAAnalyticsData data)
        {
            // Total geometry elements
            data.TotalGeometryElements = geometries != null ? geometries.Length : 0;

            // Count geometry elements with subcategory
            if (geometries != null)
            {
                // Left at its default of 0 when geometries is null. This counts elements, not
                // distinct subcategories.
                data.GeometryElementsWithSubcategory = geometries.Count(g =>
                    g != null && !string.IsNullOrEmpty(g.SubcategoryId));
            }

            // Count solid vs sketch geometry assets
            int solidCount = 0;
            int sketchCount = 0;

            // Every asset in the dictionary is counted once, whether or not any element refers to
            // it.
            if (geometryAssets != null && geometryAssets.Count > 0)
            {
                foreach (var asset in geometryAssets)
                {
                    var geomAsset = asset.Value;
                    if (geomAsset != null)
                    {
                        // An explicit type wins over the file extension.
                        if (geomAsset.GeometryType.HasValue)
                        {
                            switch (geomAsset.GeometryType.Value)
                            {
                                case GeometryType.Sketch:
                                    sketchCount++;
                                    break;
                                case GeometryType.Solid:
                                    solidCount++;
                                    break;
                            }
                            // A set type other than Solid or Sketch is counted as neither and
                            // never reaches the extension fallback.
                            continue;
                        }

                        // Back-compat: classify by file extension when geometry type isn't available in BCD
                        string path = (geomAsset.SourceFilePath ?? string.Empty).ToLowerInvariant();
                        // The path is lower-cased first, so "Part.STEP" counts as solid. A null
                        // path becomes empty and matches nothing, so the asset is left out of both
                        // counts.
                        if (path.EndsWith(".stp") || path.EndsWith(".step"))
                        {
                            solidCount++;
                        }
                        else if (path.EndsWith(".dwg"))
                        {
                            sketchCount++;
                        }
                    }
                }
            }

            data.SolidGeometryCount = solidCount;
            data.SketchGeometryCount = sketchCount;

            // Count geometry elements with subcategory by type
            // Need to cross-reference geometry elements with their assets to determine type
            int solidWithSubcat = 0;
            int sketchWithSubcat = 0;

            // This second pass works per element: each element with a subcategory is typed through
            // the asset its GeometryAssetId points to, so an asset shared by three such elements
            // adds 3.
            if (geometries != null && geometryAssets != null)
            {
                foreach (var geom in geometries)
                {
                    if (geom != null && !string.IsNullOrEmpty(geom.SubcategoryId))
                    {
                        // Elements that lack an asset id, or whose asset is missing or null, are
                        // logged and left out of the per-type counts, though they stay in
                        // GeometryElementsWithSubcategory.
                        if (string.IsNullOrEmpty(geom.GeometryAssetId))
                        {
                            Logger.Instance.Warning(
                                $"Analytics: Geometry '{geom.DisplayName}' has a subcategory but no GeometryAssetId; cannot determine type for per-type subcategory counts.");
                            continue;
                        }

                        GeometryAsset asset;
                        // TryGetValue avoids a KeyNotFoundException for asset ids with no
                        // dictionary entry.
                        bool hasAsset = geometryAssets.TryGetValue(geom.GeometryAssetId, out asset);
                        if (!hasAsset || asset == null)
                        {
                            Logger.Instance.Warning(
                                $"Analytics: Geometry '{geom.DisplayName}' (AssetId='{geom.GeometryAssetId}') has a subcategory but the referenced asset is missing; cannot determine type for per-type subcategory counts.");
                            continue;
                        }

                        // Prefer the asset's explicit type
                        GeometryType? resolvedType = asset.GeometryType;
                        // Uses the same rule as the asset count: explicit type first, then .stp or
                        // .step as solid and .dwg as sketch.
                        if (!resolvedType.HasValue)
                        {
                            // Same fallback as global count
                            string path = (asset.SourceFilePath ?? string.Empty).ToLowerInvariant();
                            if (path.EndsWith(".stp") || path.EndsWith(".step"))
                            {
                                resolvedType = GeometryType.Solid;
                            }
                            else if (path.EndsWith(".dwg"))
                            {
                                resolvedType = GeometryType.Sketch;
                            }
                            else
                            {
                                Logger.Instance.Warning(
                                    $"Analytics: Geometry '{geom.DisplayName}' (AssetId='{geom.GeometryAssetId}') has a subcategory but asset type is unknown; file='{asset.SourceFilePath}'.");
                            }
                        }

                        // An unknown extension leaves resolvedType null, and a type other than
                        // Solid or Sketch matches neither branch; both cases add nothing.
                        if (resolvedType.HasValue)
                        {
                            if (resolvedType.Value == GeometryType.Solid)
                                solidWithSubcat++;
                            else if (resolvedType.Value == GeometryType.Sketch)
                                sketchWithSubcat++;
                        }
                    }
                }
            }

            data.SolidGeometryWithSubcategoryCount = solidWithSubcat;
            data.SketchGeometryWithSubcategoryCount = sketchWithSubcat;

            // Logs the local counters, which equal the values just stored on data.
            Logger.Instance.Debug($"Geometry analytics: Total={data.TotalGeometryElements}, " +
                                 $"Solid={solidCount}, Sketch={sketchCount}, " +
                                 $"WithSubcat={data.GeometryElementsWithSubcategory}, " +
                                 $"SolidWithSubcat={solidWithSubcat}, SketchWithSubcat={sketchWithSubcat}");
        }

    }
}
