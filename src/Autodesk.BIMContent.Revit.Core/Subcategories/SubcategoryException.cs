using System;

namespace Autodesk.BIMContent.Revit.Core.Subcategories
{
    /// <summary>
    /// Base of the errors raised while resolving, creating and assigning BCD subcategories.
    /// </summary>
    public class SubcategoryException : Exception
    {
        public SubcategoryException(string message) : base(message) { }

        /// <summary>
        /// Keeps the underlying failure as InnerException, so its original message and stack trace
        /// are preserved.
        /// </summary>
        public SubcategoryException(string message, Exception inner) : base(message, inner) { }
    }
}
