using Autodesk.Revit.DB;

namespace Autodesk.BIMContent.Revit.Core.Subcategories
{
    /// <summary>
    /// Maps a well-known subcategory discriminator string to a built-in subcategory.
    /// </summary>
    internal interface IBuiltInSubcategoryMapper
    {
        /// <summary>
        /// Attempts to map the given type id (discriminator) to a built-in subcategory.
        /// </summary>
        /// <param name="typeId">Discriminator string as defined in the taxonomy.</param>
        /// <param name="subcategoryId">Outputs a Subcategory ElementId when mapping succeeds.</param>
        /// <param name="displayName">When mapping succeeds, this is set to the subcategory's name.</param>
        bool TryMap(string typeId, out ElementId subcategoryId, out string displayName);
    }
}
