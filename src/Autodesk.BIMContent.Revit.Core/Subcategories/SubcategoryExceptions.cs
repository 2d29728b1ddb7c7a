/*
 * Defines the exceptions raised while resolving, creating and assigning subcategories, each
 * derived from SubcategoryException and carrying the identifiers needed to find the failing entry.
 * SubcategoryResolver throws the resolution and creation kinds, and SubcategoryAssignment throws
 * the assignment kind; any property not passed to a constructor stays null.
 */
using System;

namespace Autodesk.BIMContent.Revit.Core.Subcategories
{
    public class SubcategoryResolutionException : SubcategoryException
    {
        /// <summary>
        /// Key of the failing entry in the document's subcategory dictionary, or the placeholder
        /// text the resolver uses when that key is itself empty.
        /// </summary>
        public string DocumentKey { get; }
        /// <summary>
        /// The resolver's calls shown here always pass null for this value.
        /// </summary>
        public string TypeId { get; }

        public SubcategoryResolutionException(string message) : base(message) { }

        public SubcategoryResolutionException(string documentKey, string message)
            : base(message)
        {
            DocumentKey = documentKey;
        }

        public SubcategoryResolutionException(string documentKey, string typeId, string message)
            : base(message)
        {
            DocumentKey = documentKey;
            TypeId = typeId;
        }

        public SubcategoryResolutionException(string documentKey, string typeId, string message, Exception inner)
            : base(message, inner)
        {
            DocumentKey = documentKey;
            TypeId = typeId;
        }
    }

    public class SubcategoryCreationException : SubcategoryException
    {
        public string DocumentKey { get; }
        /// <summary>
        /// Sanitized, uniquified name that Revit was asked to create.
        /// </summary>
        public string FinalName { get; }

        public SubcategoryCreationException(string message) : base(message) { }

        public SubcategoryCreationException(string documentKey, string finalName, string message)
            : base(message)
        {
            DocumentKey = documentKey;
            FinalName = finalName;
        }

        public SubcategoryCreationException(string documentKey, string finalName, string message, Exception inner)
            : base(message, inner)
        {
            DocumentKey = documentKey;
            FinalName = finalName;
        }
    }

    public class SubcategoryAssignmentException : SubcategoryException
    {
        /// <summary>
        /// Label in the format of SubcategoryAssignment.GetGeometryDebugId; null when
        /// SubcategoryResolver.Get rejects an empty key.
        /// </summary>
        public string GeometryId { get; }
        /// <summary>
        /// Document subcategory key that the geometry referenced.
        /// </summary>
        public string SubcategoryKey { get; }

        public SubcategoryAssignmentException(string message) : base(message) { }

        public SubcategoryAssignmentException(string geometryId, string message)
            : base(message)
        {
            GeometryId = geometryId;
        }

        public SubcategoryAssignmentException(string geometryId, string subcategoryKey, string message)
            : base(message)
        {
            GeometryId = geometryId;
            SubcategoryKey = subcategoryKey;
        }

        public SubcategoryAssignmentException(string geometryId, string subcategoryKey, string message, Exception inner)
            : base(message, inner)
        {
            GeometryId = geometryId;
            SubcategoryKey = subcategoryKey;
        }
    }
}
