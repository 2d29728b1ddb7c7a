using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace MIDRevitAddin.Utils
{
    /// <summary>
    ///     The family rules (a JSON string written by the Family Rules window) kept in the family document itself,
    ///     in extensible storage on a DataStorage element, so they travel with the .rfa.
    /// </summary>
    public static class FamilyRulesStorage
    {
        // Stable GUID of the schema - never change once deployed
        private static readonly Guid SchemaGuid = new Guid("5E1B7C34-9A2D-4F6B-8C0E-3D7A1B2C4E91");
        private const string SchemaName = "MID_FamilyRules";
        private const string FieldRulesJson = "FamilyRulesJson";
        private const string DataStorageName = "MID_FamilyRules";

        /// <summary>Writes (or replaces) the rules JSON; the caller has a transaction open on the family document.</summary>
        public static void WriteFamilyRulesData(Document document, string familyRulesJson)
        {
            var schema = GetOrCreateSchema();
            // The first DataStorage with a valid entity of this schema is reused, so repeated
            // writes replace the rules instead of adding elements.
            var dataStorage = FindRulesStorage(document, schema);
            if (dataStorage == null)
            {
                dataStorage = DataStorage.Create(document);
                dataStorage.Name = DataStorageName;
            }

            var entity = new Entity(schema);
            // Null is stored as empty, and ReadFamilyRulesData returns null for empty, so writing
            // null clears the rules.
            entity.Set(FieldRulesJson, familyRulesJson ?? string.Empty);
            dataStorage.SetEntity(entity);
        }

        /// <summary>The rules JSON stored in the document, or null when it has none.</summary>
        public static string ReadFamilyRulesData(Document document)
        {
            // Only looked up, never created: reading must not register the schema. Without it no
            // document can hold the rules.
            var schema = Schema.Lookup(SchemaGuid);
            if (document == null || schema == null)
                return null;

            var entity = FindRulesStorage(document, schema)?.GetEntity(schema);
            var json = entity != null && entity.IsValid() ? entity.Get<string>(FieldRulesJson) : null;
            return string.IsNullOrEmpty(json) ? null : json;
        }

        public static bool HasFamilyRulesData(Document document)
        {
            return ReadFamilyRulesData(document) != null;
        }

        private static DataStorage FindRulesStorage(Document document, Schema schema)
        {
            // Every DataStorage is scanned; elements of other schemas give an invalid entity and
            // are skipped.
            return new FilteredElementCollector(document).OfClass(typeof(DataStorage)).ToElements()
                .OfType<DataStorage>()
                .FirstOrDefault(storage => storage.GetEntity(schema)?.IsValid() == true);
        }

        private static Schema GetOrCreateSchema()
        {
            var schema = Schema.Lookup(SchemaGuid);
            if (schema != null)
                return schema;

            var builder = new SchemaBuilder(SchemaGuid);
            builder.SetSchemaName(SchemaName);
            // Public read and write access means no vendor id is needed to use the field.
            builder.SetReadAccessLevel(AccessLevel.Public);
            builder.SetWriteAccessLevel(AccessLevel.Public);
            builder.AddSimpleField(FieldRulesJson, typeof(string));
            // Finish registers the schema for the session. The fixed GUID is what finds it again
            // in documents written earlier.
            return builder.Finish();
        }
    }
}
