/*
 * Holds one set of RFA generation analytics as plain settable properties. RFAAnalyticsExtractor
 * fills it from a BCD document, and RFAAnalyticsSchema copies each property to and from a stored
 * Entity, so a new property needs a matching field there too.
 */
using System;

namespace Autodesk.BIMContent.Revit.Core.Analytics
{
    /// <summary>
    /// Data container for RFA generation analytics.
    /// Stores subcategory and geometry usage statistics for analytics tracking.
    /// </summary>
    public class RFAAnalyticsData
    {
        // Subcategory Analytics
        public bool HasSubcategory { get; set; }
        /// <summary>
        /// Counts only subcategories that some geometry element references; the extractor leaves
        /// both at 0 when none is referenced.
        /// </summary>
        public int BuiltInSubcategoriesUsed { get; set; }
        public int CustomSubcategoriesUsed { get; set; }

        // Geometry Analytics - Totals
        public int TotalGeometryElements { get; set; }
        /// <summary>
        /// Solid and sketch counts are taken over geometry assets, not elements, so they need not
        /// add up to TotalGeometryElements.
        /// </summary>
        public int SolidGeometryCount { get; set; }
        public int SketchGeometryCount { get; set; }

        // Geometry Analytics - With Subcategory
        public int GeometryElementsWithSubcategory { get; set; }
        /// <summary>
        /// These are per-element counts: two elements with subcategories that share one solid asset
        /// add 2 to the solid figure.
        /// </summary>
        public int SolidGeometryWithSubcategoryCount { get; set; }
        public int SketchGeometryWithSubcategoryCount { get; set; }

        // Metadata
        public string SchemaVersion { get; set; }
        public string GenerationTimestamp { get; set; }

        /// <summary>
        /// Creates a default analytics data object with zero values.
        /// </summary>
        public static RFAAnalyticsData CreateEmpty()
        {
            // The version comes from RFAAnalyticsSchema.CurrentSchemaVersion, and the timestamp
            // uses the round-trip "o" format in UTC, matching what ExtractFromBCD writes.
            return new RFAAnalyticsData
            {
                HasSubcategory = false,
                BuiltInSubcategoriesUsed = 0,
                CustomSubcategoriesUsed = 0,
                TotalGeometryElements = 0,
                SolidGeometryCount = 0,
                SketchGeometryCount = 0,
                GeometryElementsWithSubcategory = 0,
                SolidGeometryWithSubcategoryCount = 0,
                SketchGeometryWithSubcategoryCount = 0,
                SchemaVersion = RFAAnalyticsSchema.CurrentSchemaVersion,
                GenerationTimestamp = DateTime.UtcNow.ToString("o")
            };
        }

        /// <summary>
        /// Summary for logging; it leaves out GenerationTimestamp.
        /// </summary>
        public override string ToString()
        {
            return $"RFAAnalytics[HasSubcat={HasSubcategory}, BuiltIn={BuiltInSubcategoriesUsed}, " +
                   $"Custom={CustomSubcategoriesUsed}, TotalGeo={TotalGeometryElements}, " +
                   $"Solid={SolidGeometryCount}, Sketch={SketchGeometryCount}, " +
                   $"GeoWithSubcat={GeometryElementsWithSubcategory}, " +
                   $"SolidWithSubcat={SolidGeometryWithSubcategoryCount}, " +
                   $"SketchWithSubcat={SketchGeometryWithSubcategoryCount}, " +
                   $"Version={SchemaVersion}]";
        }
    }
}
