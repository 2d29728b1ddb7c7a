/*
 * Turns the document's subcategory dictionary into ResolvedSubcategoryRecord objects keyed by
 * document key, then creates the user-defined ones in a Revit document. The constructor does all
 * validation up front. Built-ins are mapped through IBuiltInSubcategoryMapper to an existing Revit
 * id and display name, and user-defined names are sanitized and made unique by a single
 * SubcategoryNameService. Built-ins the mapper cannot resolve are logged and left out, so Get
 * returns null for their keys. CreateUserDefinedSubcategories must run before
 * SubcategoryAssignment.Assign, which throws for user-defined records that have not been created.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.BIMContent.Revit.Core.Utils;
using SubcategoryModel = Autodesk.BIMContent.BCD.Model.Subcategory;
using BuiltInSubcategoryModel = Autodesk.BIMContent.BCD.Model.BuiltInSubcategory;
using UserDefinedSubcategoryModel = Autodesk.BIMContent.BCD.Model.UserDefinedSubcategory;

namespace Autodesk.BIMContent.Revit.Core.Subcategories
{
    // Resolves (validates) document-level subcategory declarations and prepares a concrete plan:
    // - Built-in mappings (document TypeId strings -> Revit ElementId + localized name)
    // - User-defined subcategories (names sanitized and made unique; created via CreateUserDefinedSubcategories)
    internal class SubcategoryResolver
    {
        private readonly Logger _logger;
        private readonly IBuiltInSubcategoryMapper _mapper;
        /// <summary>
        /// Ordinal, case-sensitive lookup over both kinds of record, holding no unmapped built-ins.
        /// </summary>
        private readonly Dictionary<string, ResolvedSubcategoryRecord> _recordsByKey;
        /// <summary>
        /// User-defined records in the input dictionary's enumeration order, which sets both the
        /// suffix numbering and the creation order.
        /// </summary>
        private readonly List<ResolvedSubcategoryRecord> _userDefinedOrdered;

        public SubcategoryResolver(
            IDictionary<string, SubcategoryModel> subcategories,
            IBuiltInSubcategoryMapper mapper,
            Logger logger)
        {
            _logger = logger ?? Logger.Instance;
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));

            // Local to the constructor, so names are made unique only among this dictionary's
            // user-defined entries and are not checked against subcategories already in the Revit
            // document.
            var nameService = new SubcategoryNameService();

            _recordsByKey = new Dictionary<string, ResolvedSubcategoryRecord>(StringComparer.Ordinal);
            _userDefinedOrdered = new List<ResolvedSubcategoryRecord>();

            int builtInCount = 0;
            int userCount = 0;

            if (subcategories != null)
            {
                foreach (var kvp in subcategories)
                {
                    var key = kvp.Key;
                    var sub = kvp.Value;

                    // An empty key, a null value or a type that disagrees with the UserDefined
                    // flag aborts the whole construction, unlike an unmapped built-in, which is
                    // only skipped.
                    if (string.IsNullOrEmpty(key))
                        throw new SubcategoryResolutionException("(null-or-empty-key)",
                            "Encountered an empty subcategory key in the document.");

                    if (sub == null)
                        throw new SubcategoryResolutionException(key, "Subcategory definition is null.");

                    if (sub.UserDefined)
                    {
                        // Strictly expect BCD model 
                        var uds = sub as UserDefinedSubcategoryModel
                                  ?? throw new SubcategoryResolutionException(key,
                                         "Subcategory marked userDefined but not of type UserDefinedSubcategory.");

                        string validated;
                        try
                        {
                            // Validate throws ArgumentException for null or blank names, and that
                            // exception is wrapped with the key so the caller learns which entry
                            // was bad.
                            validated = nameService.Validate(uds.Name);
                        }
                        catch (Exception ex)
                        {
                            throw new SubcategoryResolutionException(key, null,
                                "Invalid user-defined subcategory name.", ex);
                        }

                        // Two entries both named 'Trim' get the final names 'Trim' and 'Trim (2)',
                        // while each keeps 'Trim' as its validated name.
                        var finalName = nameService.GetUnique(validated);
                        // User-defined records start without an element id;
                        // CreateUserDefinedSubcategories supplies it later through SetElementId.
                        var record = new ResolvedSubcategoryRecord(
                            key,
                            false,
                            validated,
                            finalName,
                            null);

                        _recordsByKey.Add(key, record);
                        _userDefinedOrdered.Add(record);
                        userCount++;
                    }
                    else
                    {
                        var bi = sub as BuiltInSubcategoryModel
                                 ?? throw new SubcategoryResolutionException(key,
                                        "Subcategory marked built-in but not of type BuiltInSubcategory.");

                        if (string.IsNullOrEmpty(bi.TypeId))
                            throw new SubcategoryResolutionException(key, null,
                                "Built-in subcategory has an empty TypeId.");

                        // A mapper that reports success but gives a null category is treated as a
                        // failed mapping.
                        if (!_mapper.TryMap(bi.TypeId, out var builtInCat, out var revitLocName) || builtInCat == null)
                        {
                            _logger.Warning($"Skipping built-in subcategory '{key}' with TypeId '{bi.TypeId}': " +
                                          $"Not mapped. This typically occurs with view-specific subcategories " +
                                          $"(like '<Hidden Lines>') or subcategories that are only available " +
                                          $"in project context, not in family editor.");
                            continue; // Skip this subcategory and continue processing others
                        }

                        // If mapper provided a null/empty localized name, fall back to TypeId for display.
                        if (string.IsNullOrEmpty(revitLocName))
                            revitLocName = bi.TypeId;

                        // Built-in records get the mapped Revit id at once and never join the
                        // user-defined list, so no creation step touches them.
                        var record = new ResolvedSubcategoryRecord(
                            key,
                            true,
                            null,
                            revitLocName,
                            builtInCat);

                        _recordsByKey.Add(key, record);
                        builtInCount++;
                    }
                }
            }

            // Total counts every input entry, so 'Total=5 builtIn=2 userDefined=2' means one
            // built-in was skipped as unmapped.
            _logger.Info($"SubcategoryResolver initialized. Total={subcategories?.Count ?? 0} " +
                         $"builtIn={builtInCount} userDefined={userCount}");
        }

        /// <summary>
        /// Throws only for a null or empty key; an unknown key, including one skipped as unmapped,
        /// returns null and the caller decides whether to skip.
        /// </summary>
        public ResolvedSubcategoryRecord Get(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new SubcategoryAssignmentException(null, key,
                    "Subcategory key is null or empty during assignment.");

            if (!_recordsByKey.TryGetValue(key, out var rec))
            {
                // This can happen when subcategories are skipped during resolution (e.g., unmapped built-ins)
                // This is expected behavior, so we log and return null instead of throwing
                _logger.Debug($"Subcategory key '{key}' not found in resolved records - likely was skipped during resolution.");
                return null;
            }

            return rec;
        }

        // Unified creation API: user-defined subcategories only (built-ins are resolved to existing handles).
        public IEnumerable<ResolvedSubcategoryRecord> GetUserDefinedToCreate()
        {
            // Yields the live record objects lazily, so ids set later by
            // CreateUserDefinedSubcategories can be seen through them.
            foreach (var d in _userDefinedOrdered)
                yield return d;
        }

        /// <summary>
        /// Creates each user-defined record that is not yet created as a subcategory of
        /// rootCategory under its final name and stores the new id on the record. Already created
        /// records are skipped, so a second call after a failure creates only the rest. The first
        /// failure is logged and rethrown as SubcategoryCreationException, and earlier records keep
        /// their ids.
        /// </summary>
        public void CreateUserDefinedSubcategories(Document revitDoc, Category rootCategory)
        {
            if (revitDoc == null) throw new ArgumentNullException(nameof(revitDoc));
            if (rootCategory == null) throw new SubcategoryCreationException("(root)", "(root)", "Root category for user-defined subcategories is null.");

            int created = 0;
            foreach (var uds in _userDefinedOrdered)
            {
                if (uds.IsCreated) continue;
                try
                {
                    _logger.Debug($"Creating user-defined subcategory '{uds.FinalName}' (key '{uds.DocumentKey}')");
                    // A null result is turned into an exception so it goes through the same
                    // logging and wrapping path as an API error.
                    var cat = revitDoc.Settings.Categories.NewSubcategory(rootCategory, uds.FinalName)
                              ?? throw new InvalidOperationException("API returned null Category after creation.");
                    uds.SetElementId(cat.Id);
                    _logger.Debug($"Created user-defined subcategory '{uds.FinalName}' id={cat.Id.Value}");
                    created++;
                }
                catch (Exception ex)
                {
                    _logger.Error($"Failed to create user-defined subcategory '{uds.FinalName}' (key '{uds.DocumentKey}'): {ex.Message}");
                    throw new SubcategoryCreationException(
                        uds.DocumentKey, uds.FinalName,
                        $"Failed to create user-defined subcategory '{uds.FinalName}' (key '{uds.DocumentKey}').",
                        ex);
                }
            }
            // The count covers only subcategories created in this call.
            _logger.Info($"User-defined subcategories created: {created}");
        }
    }
}
