using System;
using Autodesk.Revit.DB;

namespace Autodesk.BIMContent.Revit.Core.Subcategories;

/// <summary>
/// Captures the resolved metadata for a BCF Subcategory after document-scoped resolution.
/// </summary>
internal class ResolvedSubcategoryRecord
{
    /// <summary>
    /// Creates an immutable record of a resolved BCF subcategory.
    /// </summary>
    /// <param name="documentKey">The document key that associated with this resolved subcategory.</param>
    /// <param name="isBuiltIn">Indicates whether the subcategory originates from the built-in vocabulary.</param>
    /// <param name="requestedName">User-requested name (non-built-in only).</param>
    /// <param name="finalName">Resolved / guaranteed unique name.</param>
    /// <param name="elementId">Final or (eventually) created Revit ElementId (null if not created yet).</param>
    public ResolvedSubcategoryRecord(
        string documentKey,
        bool isBuiltIn,
        string? requestedName,
        string finalName,
        ElementId? elementId)
    {
        // Empty strings are rejected as well as null.
        if (string.IsNullOrEmpty(documentKey))
            throw new ArgumentException("Document key cannot be null or empty.", nameof(documentKey));

        if (string.IsNullOrEmpty(finalName))
            throw new ArgumentException("Final subcategory name cannot be null or empty.", nameof(finalName));

        // A built-in's FinalName is its canonical name, so any requested name is rejected, even an
        // empty string.
        if (isBuiltIn && requestedName != null)
            throw new ArgumentException("RequestedName must be null for built-in subcategories.", nameof(requestedName));

        DocumentKey = documentKey;
        IsBuiltIn = isBuiltIn;
        RequestedName = requestedName;
        FinalName = finalName;
        ElementId = elementId;
    }

    /// <summary>Identifies the owning document.</summary>
    public string DocumentKey { get; }

    /// <summary>True when this entry maps to a built-in subcategory TypeId.</summary>
    public bool IsBuiltIn { get; }

    /// <summary>Name requested by the user (null for built-ins).</summary>
    public string? RequestedName { get; }

    /// <summary>Final resolved name (either canonical built-in name or assigned unique name).</summary>
    public string FinalName { get; }

    /// <summary>Resolved ElementId (may be null if not yet assigned/created).</summary>
    public ElementId? ElementId { get; private set; }

    /// <summary>Has an actual Revit subcategory (or built-in reference) been established?</summary>
    public bool IsCreated => ElementId != null;

    /// <summary>
    /// Assigns the final ElementId (single assignment enforcement).
    /// </summary>
    public void SetElementId(ElementId id)
    {
        if (id == null)
            throw new ArgumentNullException(nameof(id));

        // Assigning an id that compares equal under ElementId's != operator is a no-op. Only a
        // different id after the first assignment throws, so callers may repeat the same
        // assignment.
        if (ElementId != null && ElementId != id)
            throw new InvalidOperationException($"ElementId already set for subcategory '{DocumentKey}' (FinalName='{FinalName}').");

        ElementId = id;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // The Requested segment is left out when it is null, and ElementId prints as 'null' until
        // it is assigned.
        return $"[{DocumentKey}] {(IsBuiltIn ? "BuiltIn" : "UserDefined")} Final='{FinalName}' " +
               (RequestedName != null ? $"Requested='{RequestedName}' " : string.Empty) +
               $"ElementId={(ElementId != null ? ElementId.Value.ToString() : "null")}";
    }
}
