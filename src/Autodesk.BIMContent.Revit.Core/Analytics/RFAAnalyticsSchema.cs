using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.BIMContent.Revit.Core.Utils;

namespace Autodesk.BIMContent.Revit.Core.Analytics
{
    /// <summary>
    /// Schema for storing RFA generation analytics data in Family Document.
    /// Uses the ExtensibleStorage API.
    /// </summary>
    public static class RFAAnalyticsSchema
    {
        // Stable GUID for the schema - should never change once deployed
        public static readonly Guid SchemaGuid = new Guid("B8F3D5A2-4E6C-4A9B-8D2E-1F7C9A3B5D8E");
        
        // Schema name (max 62 characters)
        public static readonly string SchemaName = "MID_RFAGenerationAnalytics";
        
        // Current version for backward compatibility
        public static readonly string CurrentSchemaVersion = "1.0.0";
        
        // Field names (simple ASCII, max 35 chars)
        private const string FIELD_HAS_SUBCATEGORY = "HasSubcategory";
        /// <summary>
        /// Names and types are fixed into the stored schema under SchemaGuid. Revit schemas are
        /// immutable per GUID, so renaming or adding a field needs a new GUID. Old entities missing
        /// a field read back as defaults through ReadField.
        /// </summary>
        private const string FIELD_BUILTIN_COUNT = "BuiltInCount";
        private const string FIELD_CUSTOM_COUNT = "CustomCount";
        private const string FIELD_TOTAL_GEOMETRY = "TotalGeometry";
        private const string FIELD_SOLID_COUNT = "SolidCount";
        private const string FIELD_SKETCH_COUNT = "SketchCount";
        private const string FIELD_GEOMETRY_WITH_SUBCAT = "GeometryWithSubcat";
        private const string FIELD_SOLID_WITH_SUBCAT = "SolidWithSubcat";
        private const string FIELD_SKETCH_WITH_SUBCAT = "SketchWithSubcat";
        private const string FIELD_SCHEMA_VERSION = "SchemaVersion";
        private const string FIELD_GENERATION_TIMESTAMP = "GenerationTimestamp";
        
        /// <summary>
        /// Get or create the analytics schema.
        /// Schema is created once and reused for all analytics operations.
        /// </summary>
        public static Schema GetOrCreateSchema()
        {
            // Check if schema already exists
            Schema existingSchema = Schema.Lookup(SchemaGuid);
            // Once a schema with this GUID is in memory, it is returned as-is and the definition
            // below is not applied again.
            if (existingSchema != null)
            {
                return existingSchema;
            }
            
            // Create new schema
            SchemaBuilder builder = new SchemaBuilder(SchemaGuid);
            builder.SetSchemaName(SchemaName);
            builder.SetDocumentation("Stores RFA generation analytics data for MID families. " +
                "Used to track subcategory and geometry usage for analytics purposes.");
            // Public access lets any add-in read and overwrite these entities.
            builder.SetReadAccessLevel(AccessLevel.Public);
            builder.SetWriteAccessLevel(AccessLevel.Public);
            
            // Define fields
            // HasSubcategory: Boolean flag
            builder.AddSimpleField(FIELD_HAS_SUBCATEGORY, typeof(bool))
                .SetDocumentation("Whether the family has any subcategories");
                
            // BuiltInCount: Integer count
            builder.AddSimpleField(FIELD_BUILTIN_COUNT, typeof(int))
                .SetDocumentation("Number of built-in subcategories used");
                
            // CustomCount: Integer count
            builder.AddSimpleField(FIELD_CUSTOM_COUNT, typeof(int))
                .SetDocumentation("Number of custom (user-defined) subcategories used");
                
            // TotalGeometry: Integer count
            builder.AddSimpleField(FIELD_TOTAL_GEOMETRY, typeof(int))
                .SetDocumentation("Total number of geometry elements");
                
            // SolidCount: Integer count
            builder.AddSimpleField(FIELD_SOLID_COUNT, typeof(int))
                .SetDocumentation("Number of solid geometry assets");
                
            // SketchCount: Integer count
            builder.AddSimpleField(FIELD_SKETCH_COUNT, typeof(int))
                .SetDocumentation("Number of sketch geometry assets");
                
            // GeometryWithSubcat: Integer count
            builder.AddSimpleField(FIELD_GEOMETRY_WITH_SUBCAT, typeof(int))
                .SetDocumentation("Number of geometry elements with subcategory assigned");
                
            // SolidWithSubcat: Integer count
            builder.AddSimpleField(FIELD_SOLID_WITH_SUBCAT, typeof(int))
                .SetDocumentation("Number of solid geometry assets with subcategory assigned");
                
            // SketchWithSubcat: Integer count
            builder.AddSimpleField(FIELD_SKETCH_WITH_SUBCAT, typeof(int))
                .SetDocumentation("Number of sketch geometry assets with subcategory assigned");
                
            // SchemaVersion: String
            builder.AddSimpleField(FIELD_SCHEMA_VERSION, typeof(string))
                .SetDocumentation("Schema version for forward compatibility");
                
            // GenerationTimestamp: String (ISO 8601 format)
            builder.AddSimpleField(FIELD_GENERATION_TIMESTAMP, typeof(string))
                .SetDocumentation("ISO 8601 timestamp of RFA generation");
            
            return builder.Finish();
        }
        
        /// <summary>
        /// Create an Entity from extracted analytics data.
        /// </summary>
        public static Entity CreateEntity(RFAAnalyticsData data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
                
            Schema schema = GetOrCreateSchema();
            Entity entity = new Entity(schema);
            
            // Set all fields
            entity.Set(FIELD_HAS_SUBCATEGORY, data.HasSubcategory);
            entity.Set(FIELD_BUILTIN_COUNT, data.BuiltInSubcategoriesUsed);
            entity.Set(FIELD_CUSTOM_COUNT, data.CustomSubcategoriesUsed);
            entity.Set(FIELD_TOTAL_GEOMETRY, data.TotalGeometryElements);
            entity.Set(FIELD_SOLID_COUNT, data.SolidGeometryCount);
            entity.Set(FIELD_SKETCH_COUNT, data.SketchGeometryCount);
            entity.Set(FIELD_GEOMETRY_WITH_SUBCAT, data.GeometryElementsWithSubcategory);
            entity.Set(FIELD_SOLID_WITH_SUBCAT, data.SolidGeometryWithSubcategoryCount);
            entity.Set(FIELD_SKETCH_WITH_SUBCAT, data.SketchGeometryWithSubcategoryCount);
            // Null version or timestamp is replaced, so stored strings always hold a value. A
            // substituted timestamp marks storage time, not generation time.
            entity.Set(FIELD_SCHEMA_VERSION, data.SchemaVersion ?? CurrentSchemaVersion);
            entity.Set(FIELD_GENERATION_TIMESTAMP, data.GenerationTimestamp ?? DateTime.UtcNow.ToString("o"));
            
            return entity;
        }
        
        /// <summary>
        /// Read analytics data from an Entity.
        /// </summary>
        public static RFAAnalyticsData ReadFromEntity(Entity entity)
        {
            // Returns null rather than empty data, so callers can tell "no analytics" from zero
            // counts.
            if (entity == null || !entity.IsValid())
            {
                return null;
            }
            
            // Each field is read on its own, so one missing or unreadable field falls back to its
            // default without failing the whole read.
            RFAAnalyticsData data = new RFAAnalyticsData
            {
                HasSubcategory = ReadField(entity, FIELD_HAS_SUBCATEGORY, false),
                BuiltInSubcategoriesUsed = ReadField(entity, FIELD_BUILTIN_COUNT, 0),
                CustomSubcategoriesUsed = ReadField(entity, FIELD_CUSTOM_COUNT, 0),
                TotalGeometryElements = ReadField(entity, FIELD_TOTAL_GEOMETRY, 0),
                SolidGeometryCount = ReadField(entity, FIELD_SOLID_COUNT, 0),
                SketchGeometryCount = ReadField(entity, FIELD_SKETCH_COUNT, 0),
                GeometryElementsWithSubcategory = ReadField(entity, FIELD_GEOMETRY_WITH_SUBCAT, 0),
                SolidGeometryWithSubcategoryCount = ReadField(entity, FIELD_SOLID_WITH_SUBCAT, 0),
                SketchGeometryWithSubcategoryCount = ReadField(entity, FIELD_SKETCH_WITH_SUBCAT, 0),
                SchemaVersion = ReadField(entity, FIELD_SCHEMA_VERSION, CurrentSchemaVersion),
                GenerationTimestamp = ReadField(entity, FIELD_GENERATION_TIMESTAMP, string.Empty)
            };
            
            return data;
        }
        
        /// <summary>
        /// Safely read a field value from entity.
        /// </summary>
        private static T ReadField<T>(Entity entity, string fieldName, T defaultValue)
        {
            try
            {
                Schema schema = entity.Schema;
                if (schema == null)
                {
                    Logger.Instance.Warning($"Entity schema is null when reading field '{fieldName}'");
                    return defaultValue;
                }
                
                // GetField returns null for a name the schema lacks, as in entities built under a
                // schema without that field.
                Field field = schema.GetField(fieldName);
                
                if (field == null)
                {
                    Logger.Instance.Warning($"Field '{fieldName}' not found in schema '{schema.SchemaName}'");
                    return defaultValue;
                }
                
                // T must match the stored field type exactly, for example int for the count
                // fields. A mismatch ends in the catch below and yields the default.
                return entity.Get<T>(fieldName);
            }
            catch (Exception ex)
            {
                Logger.Instance.Warning($"Error reading field '{fieldName}': {ex.Message}");
                return defaultValue;
            }
        }
        
        /// <summary>
        /// Store analytics data in the family document.
        /// Creates a DataStorage element with the analytics Entity.
        /// </summary>
        /// <param name="familyDoc">The family document to store data in.</param>
        /// <param name="data">The analytics data to store.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public static bool StoreInDocument(Document familyDoc, RFAAnalyticsData data)
        {
            // Unlike the read methods, null arguments throw here instead of returning a failure
            // value.
            if (familyDoc == null)
                throw new ArgumentNullException("familyDoc");
            if (data == null)
                throw new ArgumentNullException("data");

            // Creating elements changes the document, so the caller must have a transaction open.
            // Otherwise the exception is caught and false is returned.
            try
            {
                // Create DataStorage element to hold the Entity
                DataStorage dataStorage = DataStorage.Create(familyDoc);
                // The name plays no part in lookup; ReadFromDocument finds the element by schema
                // alone.
                dataStorage.Name = "MID_RFAAnalytics"; // Name the element for easier identification
                
                // Create and set the entity with our analytics schema
                Entity entity = CreateEntity(data);
                dataStorage.SetEntity(entity);
                
                Logger.Instance.Debug($"Analytics stored in DataStorage element (Id={dataStorage.Id.Value})");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"Failed to store analytics in document: {ex.Message}");
                return false;
            }
        }
        
        /// <summary>
        /// Read analytics data from a family document.
        /// Looks for DataStorage elements with MID analytics schema.
        /// </summary>
        /// <param name="familyDoc">The family document to read from.</param>
        /// <returns>Analytics data, or null if not found.</returns>
        public static RFAAnalyticsData ReadFromDocument(Document familyDoc)
        {
            if (familyDoc == null)
                return null;

            try
            {
                // A null lookup means no schema with this GUID is in memory, so no element can
                // hold the data.
                Schema schema = Schema.Lookup(SchemaGuid);
                if (schema == null)
                {
                    Logger.Instance.Debug("Analytics schema not found - family may not have analytics data");
                    return null;
                }
                
                // Search for DataStorage elements with our schema
                FilteredElementCollector collector = new FilteredElementCollector(familyDoc);
                // Collector order is not specified. When several elements carry the schema, which
                // one is returned is not fixed.
                ICollection<Element> dataStorageElements = collector.OfClass(typeof(DataStorage)).ToElements();
                
                foreach (Element element in dataStorageElements)
                {
                    DataStorage dataStorage = element as DataStorage;
                    if (dataStorage != null)
                    {
                        Entity entity = dataStorage.GetEntity(schema);
                        if (entity != null && entity.IsValid())
                        {
                            Logger.Instance.Debug($"Found analytics in DataStorage element (Id={dataStorage.Id.Value})");
                            // The first valid entity wins and the remaining elements are not
                            // examined.
                            return ReadFromEntity(entity);
                        }
                    }
                }

                Logger.Instance.Debug("No analytics data found in document");
                return null;
            }
            catch (Exception ex)
            {
                // Null therefore means either no data or a failed read; only the log tells them
                // apart.
                Logger.Instance.Error($"Error reading analytics from document: {ex.Message}");
                return null;
            }
        }
    }
}
