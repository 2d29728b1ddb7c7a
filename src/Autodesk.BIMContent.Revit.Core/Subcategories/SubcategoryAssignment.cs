/*
 * Applies resolved subcategories to the Revit elements built from geometry models by writing each
 * element's family subcategory parameter. For each model that names a subcategory, Assign looks up
 * its record through SubcategoryResolver, maps the model to a Revit element with the injected
 * selector, and sets the record's element id through TryAssign. Built-in subcategories that cannot
 * be assigned are logged and skipped. Problems with user-defined ones stop the run with a
 * SubcategoryAssignmentException. SubcategoryResolver.CreateUserDefinedSubcategories must run
 * first, or Assign throws on the first geometry that references a user-defined record.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.BIMContent.Revit.Core.Utils;
using GeometryElementModel = Autodesk.BIMContent.BCD.Model.GeometryElement;

namespace Autodesk.BIMContent.Revit.Core.Subcategories
{
    internal class SubcategoryAssignment
    {
        private readonly SubcategoryResolver _resolver;
        private readonly Logger _logger;
        /// <summary>
        /// Maps a geometry model to the Revit element whose parameter is written; a null result
        /// makes Assign skip that geometry with a warning instead of failing.
        /// </summary>
        private readonly Func<GeometryElementModel, Element> _revitElementSelector;

        public SubcategoryAssignment(
            SubcategoryResolver resolver,
            Logger logger,
            Func<GeometryElementModel, Element> revitElementSelector)
        {
            _resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
            // A null logger falls back to the shared Logger.Instance, while the resolver and the
            // selector are required and throw when null.
            _logger = logger ?? Logger.Instance;
            _revitElementSelector = revitElementSelector ?? throw new ArgumentNullException(nameof(revitElementSelector));
        }

        // Returns number of elements assigned
        public int Assign(IEnumerable<GeometryElementModel> geometryElements)
        {
            // A null sequence is treated as empty and returns 0 without logging anything.
            if (geometryElements == null) return 0;
            var assigned = 0;

            _logger.Debug("Assigning subcategories to geometry elements...");
            foreach (var geom in geometryElements)
            {
                // Geometry with no subcategory reference is left untouched and is not counted.
                if (geom == null || string.IsNullOrEmpty(geom.SubcategoryId))
                    continue;

                ResolvedSubcategoryRecord rec = null;
                try
                {
                    // A resolver failure is rethrown with the geometry's debug id, so both the
                    // message and GeometryId name the element that referenced the key.
                    rec = _resolver.Get(geom.SubcategoryId);
                }
                catch (SubcategoryAssignmentException sae)
                {
                    // Add geometry context to the exception
                    throw new SubcategoryAssignmentException(
                        GetGeometryDebugId(geom),
                        geom.SubcategoryId,
                        sae.Message + $"\nGeometry element '{GetGeometryDebugId(geom)}' references unknown subcategory key '{geom.SubcategoryId}'.");
                }

                // If subcategory was skipped (e.g., unmapped built-in), rec will be null
                if (rec == null)
                {
                    _logger.Debug($"Skipping subcategory assignment for '{GetGeometryDebugId(geom)}': " +
                                 $"Subcategory '{geom.SubcategoryId}' was not resolved (likely an unmapped built-in subcategory).");
                    continue;
                }

                // A resolved record without a Revit subcategory means creation has not run for it;
                // this aborts the whole loop rather than skipping one element.
                if (!rec.IsCreated)
                {
                    throw new SubcategoryAssignmentException(
                        GetGeometryDebugId(geom),
                        rec.DocumentKey,
                        $"Subcategory '{rec.DocumentKey}' not created before assignment to geometry '{GetGeometryDebugId(geom)}'.");
                }

                Element revitElement = _revitElementSelector(geom);

                if (revitElement == null)
                {
                    _logger.Warning($"Skipping subcategory assignment for '{GetGeometryDebugId(geom)}': " +
                                   $"Revit element is null; cannot assign subcategory '{rec.DocumentKey}'.");
                    continue;
                }

                try
                {
                    // TryAssign returns false when the element has no writable subcategory
                    // parameter or Revit refuses the value. A built-in record is then skipped with
                    // a warning, but a user-defined one throws, and the filter on the catch below
                    // lets that exception pass through.
                    var success = TryAssign(revitElement, rec.ElementId);
                    if (!success)
                    {
                        // Handle built-in subcategories gracefully
                        if (rec.IsBuiltIn)
                        {
                            _logger.Warning($"Skipping subcategory assignment for '{GetGeometryDebugId(geom)}': " +
                                          $"Built-in subcategory '{rec.FinalName}' (id={rec.ElementId.Value}) could not be assigned. " +
                                          $"This typically occurs with view-specific subcategories like '<Hidden Lines>' " +
                                          $"which are only available in project context, not family editor.");
                            continue;
                        }
                        else
                        {
                            throw new SubcategoryAssignmentException(
                                GetGeometryDebugId(geom),
                                rec.DocumentKey,
                                $"Geometry element '{GetGeometryDebugId(geom)}' does not support subcategory assignment.");
                        }
                    }
                    else
                    {
                        // Only successful parameter writes raise the count that Assign returns;
                        // skipped geometries do not.
                        assigned++;
                        _logger.Debug($"Assigned geometry '{GetGeometryDebugId(geom)}' -> subcategory '{rec.FinalName}' " +
                                      $"(key '{rec.DocumentKey}', id={rec.ElementId.Value})");
                    }
                }
                catch (Exception ex) when (!(ex is SubcategoryAssignmentException))
                {
                    // Handle built-in subcategories gracefully in case of unexpected API exceptions
                    if (rec.IsBuiltIn)
                    {
                        // Any other exception from the Revit API is downgraded to a warning for a
                        // built-in record, and the loop moves on to the next geometry.
                        _logger.Warning($"Skipping subcategory assignment for '{GetGeometryDebugId(geom)}': " +
                                      $"Built-in subcategory '{rec.FinalName}' caused exception during assignment: {ex.Message}. " +
                                      $"This typically occurs with view-specific subcategories that don't exist in family editor context.");
                    }
                    else
                    {
                        // For a user-defined record the API exception is kept as the inner
                        // exception of the wrapper.
                        throw new SubcategoryAssignmentException(
                            GetGeometryDebugId(geom),
                            rec.DocumentKey,
                            $"Failed assigning subcategory '{rec.FinalName}' to geometry '{GetGeometryDebugId(geom)}': {ex.Message}",
                            ex);
                    }
                }
            }
            // A throw anywhere above skips this summary, and assignments already made to earlier
            // elements are not undone here.
            _logger.Info($"Geometry elements assigned: {assigned}");
            return assigned;
        }

        /// <summary>
        /// Writes the id into FAMILY_ELEM_SUBCATEGORY and reports whether Revit accepted it; a null
        /// element or id, a missing parameter or a read-only one yields false, while exceptions
        /// from Set propagate to Assign.
        /// </summary>
        private static bool TryAssign(Element revitElement, ElementId subcategoryId)
        {
            var success = false;

            if (revitElement == null || subcategoryId == null)
                return success;

            var param = revitElement.get_Parameter(BuiltInParameter.FAMILY_ELEM_SUBCATEGORY);
            if (param != null && !param.IsReadOnly)
            {
                success = param.Set(subcategoryId);
            }

            return success;
        }

        /// <summary>
        /// Builds the label used in messages: display name 'Frame' with asset id 'g1' gives 'Frame
        /// (g1)', no display name gives just 'g1', and both missing gives '&lt;no-id&gt;'.
        /// </summary>
        private static string GetGeometryDebugId(GeometryElementModel geom)
        {
            if (geom == null) return "<null>";
            if (!string.IsNullOrEmpty(geom.DisplayName))
                return $"{geom.DisplayName} ({geom.GeometryAssetId})";
            return geom.GeometryAssetId ?? "<no-id>";
        }

    }
}
