using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Autodesk.BIMContent.Revit.Core.Utils;
using Autodesk.Revit.DB;

namespace Autodesk.BIMContent.Revit.Core.Subcategories;

/// <summary>
/// Maps BCF Built-In Subcategory TypeId values to their corresponding Revit ElementId and
/// canonical display names.
/// </summary>
internal class BuiltInSubcategoryMapper : IBuiltInSubcategoryMapper
{
    private readonly Logger _logger;

    // Normalized (version-stripped) TypeId -> mapping entry.
    private static readonly Dictionary<string, MappingEntry> s_mappings =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Matches only a trailing '-major.minor.patch' made of digits, so
    /// 'autodesk.revit.category.local:wallsDefault-1.0.0' becomes
    /// 'autodesk.revit.category.local:wallsDefault'. A two-part suffix such as '-1.0' or one with a
    /// tail such as '-1.0.0-beta' is left in place, and that TypeId will then not match any key.
    /// </summary>
    private static readonly Regex s_versionSuffix = new(@"-\d+\.\d+\.\d+$", RegexOptions.Compiled);

    /// <summary>
    /// Runs once, before the type is first used. This is the only place s_mappings is written, so
    /// afterwards lookups only read it. Keys are stored normalized, so two registrations that
    /// differ only by version or letter case end up as one entry, and the later call wins.
    /// </summary>
    static BuiltInSubcategoryMapper()
    {
        // The integers are negative Revit built-in ElementId values. Display names are not unique
        // across entries (every '<Hidden Lines>' row shares one), so the ElementId, not the name,
        // tells targets apart.
        RegisterMapping("autodesk.revit.category.local:genericModelHiddenLines-1.0.0", -2009512, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:plumbingFixturesHiddenLines-1.0.0", -2009521, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:mechanicalEquipmentHiddenLines-1.0.0", -2009520, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:lightingFixturesHiddenLines-1.0.0", -2009519, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:electricalEquipmentHiddenLines-1.0.0", -2009516, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:caseworkHiddenLines-1.0.0", -2009515, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:entourageHiddenLines-1.0.0", -2009529, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:plantingHiddenLines-1.0.0", -2009528, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:specialityEquipmentHiddenLines-1.0.0", -2009527, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:parkingHiddenLines-1.0.0", -2009522, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:columnsHiddenLines-1.0.0", -2009506, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:roofsHiddenLines-1.0.0", -2009502, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:ceilingsHiddenLines-1.0.0", -2009503, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:windowsHiddenLines-1.0.0", -2009500, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:doorsHiddenLines-1.0.0", -2009501, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:stairsHiddenLines-1.0.0", -2009507, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:rampsHiddenLines-1.0.0", -2009509, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:curtainWallPanelsHiddenLines-1.0.0", -2009510, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:curtainWallMullionsHiddenLines-1.0.0", -2009511, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:hardscapeHiddenLines-1.0.0", -2001037, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:signageHiddenLines-1.0.0", -2001059, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:verticalCirculationHiddenLines-1.0.0", -2001053, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:medicalEquipmentHiddenLines-1.0.0", -2001047, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:foodServiceEquipmentHiddenLines-1.0.0", -2001044, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:temporaryStructureHiddenLines-1.0.0", -2001041, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:audioVisualDevicesHiddenLines-1.0.0", -2001056, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:electricalFixturesHiddenLines-1.0.0", -2009517, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:fireProtectionHiddenLines-1.0.0", -2001050, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:furnitureHiddenLines-1.0.0", -2009505, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:furnitureSystemsHiddenLines-1.0.0", -2009518, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:mechanicalControlDevicesHiddenLines-1.0.0", -2009550, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:plumbingEquipmentHiddenLines-1.0.0", -2009551, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:roadsHiddenLines-1.0.0", -2009523, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:siteHiddenLines-1.0.0", -2009524, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:rebarHiddenLines-1.0.0", -2009050, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:structConnectionHiddenLines-1.0.0", -2009032, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:structuralColumnLocationLine-1.0.0", -2001357, "Location Lines");
        RegisterMapping("autodesk.revit.category.local:structuralFramingLocationLine-1.0.0", -2001356, "Location Lines");
        RegisterMapping("autodesk.revit.category.local:hiddenStructuralColumnLines-1.0.0", -2001334, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:hiddenStructuralFramingLines-1.0.0", -2001329, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:hiddenStructuralFoundationLines-1.0.0", -2001302, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:structuralStiffenerHiddenLines-1.0.0", -2001358, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:structuralTendonHiddenLines-1.0.0", -2006275, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:structConnectionAnchors-1.0.0", -2009039, "Anchors");
        RegisterMapping("autodesk.revit.category.local:structConnectionBolts-1.0.0", -2009041, "Bolts");
        RegisterMapping("autodesk.revit.category.local:structConnectionHoles-1.0.0", -2009045, "Holes");
        RegisterMapping("autodesk.revit.category.local:structConnectionModifiers-1.0.0", -2009047, "Modifiers");
        RegisterMapping("autodesk.revit.category.local:structConnectionOthers-1.0.0", -2009042, "Others");
        RegisterMapping("autodesk.revit.category.local:structConnectionPlates-1.0.0", -2009038, "Plates");
        RegisterMapping("autodesk.revit.category.local:structConnectionProfiles-1.0.0", -2009037, "Profiles");
        RegisterMapping("autodesk.revit.category.local:structConnectionReference-1.0.0", -2009036, "Reference");
        RegisterMapping("autodesk.revit.category.local:structConnectionShearStuds-1.0.0", -2009044, "Shear Studs");
        RegisterMapping("autodesk.revit.category.local:structConnectionSymbol-1.0.0", -2009033, "Symbol");
        RegisterMapping("autodesk.revit.category.local:structConnectionWelds-1.0.0", -2009046, "Welds");
        RegisterMapping("autodesk.revit.category.local:conduitCenterLine-1.0.0", -2008139, "Center line");
        RegisterMapping("autodesk.revit.category.local:cableTrayCenterLine-1.0.0", -2008136, "Center line");
        RegisterMapping("autodesk.revit.category.local:pipeCurvesCenterLine-1.0.0", -2008045, "Center Line");
        RegisterMapping("autodesk.revit.category.local:ductCurvesCenterLine-1.0.0", -2008001, "Center line");
        RegisterMapping("autodesk.revit.category.local:conduitDrop-1.0.0", -2008138, "Drop");
        RegisterMapping("autodesk.revit.category.local:conduitRiseDrop-1.0.0", -2008137, "Rise");
        RegisterMapping("autodesk.revit.category.local:conduitFittingCenterLine-1.0.0", -2008141, "Center line");
        RegisterMapping("autodesk.revit.category.local:cableTrayDrop-1.0.0", -2008135, "Drop");
        RegisterMapping("autodesk.revit.category.local:cableTrayRiseDrop-1.0.0", -2008134, "Rise");
        RegisterMapping("autodesk.revit.category.local:ductCurvesDrop-1.0.0", -2008062, "Drop");
        RegisterMapping("autodesk.revit.category.local:ductCurvesRiseDrop-1.0.0", -2008036, "Rise");
        RegisterMapping("autodesk.revit.category.local:ductCurvesContour-1.0.0", -2008002, "Contour");
        RegisterMapping("autodesk.revit.category.local:ductCurvesInsulation-1.0.0", -2008063, "Insulation");
        RegisterMapping("autodesk.revit.category.local:ductCurvesLining-1.0.0", -2008064, "Lining");
        RegisterMapping("autodesk.revit.category.local:pipeCurvesDrop-1.0.0", -2008069, "Drop");
        RegisterMapping("autodesk.revit.category.local:pipeCurvesRiseDrop-1.0.0", -2008054, "Rise");
        RegisterMapping("autodesk.revit.category.local:pipeCurvesContour-1.0.0", -2008046, "Contour");
        RegisterMapping("autodesk.revit.category.local:pipeCurvesInsulation-1.0.0", -2008070, "Insulation");
        RegisterMapping("autodesk.revit.category.local:flexDuctCurvesCenterLine-1.0.0", -2008021, "Center line");
        RegisterMapping("autodesk.revit.category.local:flexDuctCurvesPattern-1.0.0", -2008023, "Pattern");
        RegisterMapping("autodesk.revit.category.local:flexDuctCurvesContour-1.0.0", -2008022, "Contour");
        RegisterMapping("autodesk.revit.category.local:flexPipeCurvesCenterLine-1.0.0", -2008051, "Center Line");
        RegisterMapping("autodesk.revit.category.local:flexPipeCurvesPattern-1.0.0", -2008053, "Pattern");
        RegisterMapping("autodesk.revit.category.local:flexPipeCurvesContour-1.0.0", -2008052, "Contour");
        RegisterMapping("autodesk.revit.category.local:ductFittingCenterLine-1.0.0", -2008066, "Center line");
        RegisterMapping("autodesk.revit.category.local:ductFittingInsulation-1.0.0", -2008067, "Insulation");
        RegisterMapping("autodesk.revit.category.local:ductFittingLining-1.0.0", -2008068, "Lining");
        RegisterMapping("autodesk.revit.category.local:pipeFittingCenterLine-1.0.0", -2008072, "Center line");
        RegisterMapping("autodesk.revit.category.local:pipeFittingInsulation-1.0.0", -2008073, "Insulation");
        RegisterMapping("autodesk.revit.category.local:rebarSketchLines-1.0.0", -2009001, "Rebar Sketch Lines");
        RegisterMapping("autodesk.revit.category.local:rebarLines-1.0.0", -2009002, "Default Rebar");
        RegisterMapping("autodesk.revit.category.local:fabricReinforcementBoundary-1.0.0", -2009026, "Boundary");
        RegisterMapping("autodesk.revit.category.local:fabricReinforcementWire-1.0.0", -2009027, "Fabric Wire");
        RegisterMapping("autodesk.revit.category.local:fabricAreaBoundary-1.0.0", -2009029, "Boundary");
        RegisterMapping("autodesk.revit.category.local:stairsRiserLines-1.0.0", -2000936, "Riser Lines");
        RegisterMapping("autodesk.revit.category.local:stairsRiserLinesAboveCut-1.0.0", -2000937, "<Above> Riser Lines>");
        RegisterMapping("autodesk.revit.category.local:stairsNosingLines-1.0.0", -2000932, "Nosing Lines");
        RegisterMapping("autodesk.revit.category.local:stairsNosingLinesAboveCut-1.0.0", -2000933, "<Above> Nosing Lines>");
        RegisterMapping("autodesk.revit.category.local:stairsOutlines-1.0.0", -2000934, "Outlines");
        RegisterMapping("autodesk.revit.category.local:stairsOutlinesAboveCut-1.0.0", -2000935, "<Above> Outlines>");
        RegisterMapping("autodesk.revit.category.local:stairsCutMarks-1.0.0", -2000930, "Cut Marks");
        RegisterMapping("autodesk.revit.category.local:stairsCutMarksAboveCut-1.0.0", -2000931, "<Above> Cut Marks>");
        RegisterMapping("autodesk.revit.category.local:stairsTriserNumbers-1.0.0", -2000944, "Stair Tread/Riser Numbers");
        RegisterMapping("autodesk.revit.category.local:stairsSupports-1.0.0", -2000952, "Supports");
        RegisterMapping("autodesk.revit.category.local:stairsSupportsAboveCut-1.0.0", -2000124, "<Above> Supports>");
        RegisterMapping("autodesk.revit.category.local:stairsTrisers-1.0.0", -2000921, "Treads/Risers");
        RegisterMapping("autodesk.revit.category.local:stairsRailingAboveCut-1.0.0", -2000132, "<Above> Railings Cut Line>");
        RegisterMapping("autodesk.revit.category.local:stairsRailingHiddenLines-1.0.0", -2009508, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:stairsRailingRail-1.0.0", -2000128, "Rails");
        // The 'family:' and 'local:' prefixes are part of the key and normalization leaves them
        // alone. A TypeId must carry the same prefix as registered to match.
        RegisterMapping("autodesk.revit.category.family:stairsRailingBaluster-1.0.0", -2000127, "Balusters");
        RegisterMapping("autodesk.revit.category.local:railingHandRail-1.0.0", -2000947, "Handrails");
        RegisterMapping("autodesk.revit.category.local:railingTopRail-1.0.0", -2000946, "Top Rails");
        RegisterMapping("autodesk.revit.category.local:railingHandRailAboveCut-1.0.0", -2000951, "<Above> Handrails>");
        RegisterMapping("autodesk.revit.category.local:railingTopRailAboveCut-1.0.0", -2000950, "<Above> Top Rails>");
        RegisterMapping("autodesk.revit.category.family:railingTermination-1.0.0", -2000949, "Terminations");
        RegisterMapping("autodesk.revit.category.family:railingSupport-1.0.0", -2000948, "Supports");
        RegisterMapping("autodesk.revit.category.local:railingRailPathLines-1.0.0", -2000953, "Railing Rail Path Lines");
        RegisterMapping("autodesk.revit.category.local:railingRailPathExtensionLines-1.0.0", -2000954, "Railing Rail Path Extension Lines");
        RegisterMapping("autodesk.revit.category.family:abutmentFoundations-1.0.0", -2006202, "Abutment Foundations");
        RegisterMapping("autodesk.revit.category.family:abutmentPiles-1.0.0", -2006203, "Abutment Piles");
        RegisterMapping("autodesk.revit.category.family:abutmentWalls-1.0.0", -2006204, "Abutment Walls");
        RegisterMapping("autodesk.revit.category.family:approachSlabs-1.0.0", -2006205, "Approach Slabs");
        RegisterMapping("autodesk.revit.category.family:bridgeArches-1.0.0", -2006134, "Arches");
        RegisterMapping("autodesk.revit.category.family:bridgeFoundations-1.0.0", -2006136, "Pier Foundations");
        RegisterMapping("autodesk.revit.category.family:bridgeFramingCrossBracing-1.0.0", -2006245, "Cross Bracing");
        RegisterMapping("autodesk.revit.category.family:bridgeFramingDiaphragms-1.0.0", -2006246, "Diaphragms");
        RegisterMapping("autodesk.revit.category.family:bridgeFramingTrusses-1.0.0", -2006248, "Trusses");
        RegisterMapping("autodesk.revit.category.family:bridgeGirders-1.0.0", -2006137, "Primarys");
        RegisterMapping("autodesk.revit.category.family:bridgeTowers-1.0.0", -2006132, "Pier Towers");
        RegisterMapping("autodesk.revit.category.family:pierCaps-1.0.0", -2006219, "Pier Caps");
        RegisterMapping("autodesk.revit.category.family:pierColumns-1.0.0", -2006221, "Pier Columns");
        RegisterMapping("autodesk.revit.category.family:pierPiles-1.0.0", -2006225, "Pier Piles");
        RegisterMapping("autodesk.revit.category.family:pierWalls-1.0.0", -2006229, "Pier Walls");
        RegisterMapping("autodesk.revit.category.family:vibrationDampers-1.0.0", -2006263, "Vibration Dampers");
        RegisterMapping("autodesk.revit.category.family:vibrationIsolators-1.0.0", -2006265, "Vibration Isolators");
        RegisterMapping("autodesk.revit.category.local:bridgeAbutmentHiddenLines-1.0.0", -2006150, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:bridgeBearingHiddenLines-1.0.0", -2006158, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:bridgeDeckHiddenLines-1.0.0", -2006155, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:bridgeFramingHiddenLines-1.0.0", -2006242, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:bridgePierHiddenLines-1.0.0", -2006151, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:expansionJointHiddenLines-1.0.0", -2006272, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:vibrationManagementHiddenLines-1.0.0", -2006262, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:doorsFrameMullionProjection-1.0.0", -2000029, "Frame/Mullion");
        RegisterMapping("autodesk.revit.category.local:doorsGlassProjection-1.0.0", -2000031, "Glass");
        RegisterMapping("autodesk.revit.category.local:doorsOpeningProjection-1.0.0", -2000027, "Opening");
        RegisterMapping("autodesk.revit.category.local:doorsPanelProjection-1.0.0", -2000025, "Panel");
        RegisterMapping("autodesk.revit.category.local:windowsFrameMullionProjection-1.0.0", -2000018, "Frame/Mullion");
        RegisterMapping("autodesk.revit.category.local:windowsGlassProjection-1.0.0", -2000016, "Glass");
        RegisterMapping("autodesk.revit.category.local:windowsOpeningProjection-1.0.0", -2000022, "Opening");
        RegisterMapping("autodesk.revit.category.local:windowsSillHeadProjection-1.0.0", -2000020, "Sill/Head");
        RegisterMapping("autodesk.revit.category.local:massExteriorWall-1.0.0", -2003413, "Mass Exterior Wall");
        RegisterMapping("autodesk.revit.category.local:massFloor-1.0.0", -2003403, "Mass Floor");
        RegisterMapping("autodesk.revit.category.local:massForm-1.0.0", -2003404, "Form");
        RegisterMapping("autodesk.revit.category.local:massGlazing-1.0.0", -2003415, "Mass Glazing");
        RegisterMapping("autodesk.revit.category.local:massHiddenLines-1.0.0", -2009532, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:massInteriorWall-1.0.0", -2003412, "Mass Interior Wall");
        RegisterMapping("autodesk.revit.category.local:massOpening-1.0.0", -2003417, "Mass Opening");
        RegisterMapping("autodesk.revit.category.local:massRoof-1.0.0", -2003414, "Mass Roof");
        RegisterMapping("autodesk.revit.category.local:massShade-1.0.0", -2003418, "Mass Shade");
        RegisterMapping("autodesk.revit.category.local:massSkylights-1.0.0", -2003416, "Mass Skylight");
        RegisterMapping("autodesk.revit.category.local:massZone-1.0.0", -2003411, "Mass Zone");
        RegisterMapping("autodesk.revit.category.local:dividedSurface_Gridlines-1.0.0", -2003325, "Gridlines");
        RegisterMapping("autodesk.revit.category.local:dividedSurface_Nodes-1.0.0", -2003324, "Nodes");
        RegisterMapping("autodesk.revit.category.local:dividedSurface_PatternFill-1.0.0", -2003327, "Pattern Fill");
        RegisterMapping("autodesk.revit.category.local:dividedSurface_PatternLines-1.0.0", -2003326, "Pattern Lines");
        RegisterMapping("autodesk.revit.category.local:buildingPad-1.0.0", -2001263, "Pads");
        RegisterMapping("autodesk.revit.category.local:projectBasePoint-1.0.0", -2001271, "Project Base Point");
        RegisterMapping("autodesk.revit.category.local:sharedBasePoint-1.0.0", -2001272, "Survey Point");
        RegisterMapping("autodesk.revit.category.local:siteProperty-1.0.0", -2001265, "Property Lines");
        RegisterMapping("autodesk.revit.category.local:ceilingsDefault-1.0.0", -2000616, "Common Edges");
        RegisterMapping("autodesk.revit.category.local:hiddenFloorLines-1.0.0", -2000607, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:floorsDefault-1.0.0", -2000606, "Common Edges");
        RegisterMapping("autodesk.revit.category.local:floorsInteriorEdges-1.0.0", -2000609, "Interior Edges");
        RegisterMapping("autodesk.revit.category.local:edgeSlab-1.0.0", -2001392, "Slab Edges");
        RegisterMapping("autodesk.revit.category.local:floorsSplitLines-1.0.0", -2001076, "Split Lines");
        RegisterMapping("autodesk.revit.category.local:roofsDefault-1.0.0", -2000596, "Common Edges");
        RegisterMapping("autodesk.revit.category.local:fascia-1.0.0", -2001390, "Fascias");
        RegisterMapping("autodesk.revit.category.local:gutter-1.0.0", -2001391, "Gutters");
        RegisterMapping("autodesk.revit.category.local:roofsInteriorEdges-1.0.0", -2000598, "Interior Edges");
        RegisterMapping("autodesk.revit.category.local:roofSoffit-1.0.0", -2001393, "Roof Soffits");
        RegisterMapping("autodesk.revit.category.local:hiddenWallLines-1.0.0", -2000587, "<Hidden Lines>");
        RegisterMapping("autodesk.revit.category.local:wallsDefault-1.0.0", -2000586, "Common Edges");
    }

    public BuiltInSubcategoryMapper(Logger logger)
    {
        // A null logger falls back to the shared instance, so _logger is never null after
        // construction.
        _logger = logger ?? Logger.Instance;
    }

    /// <summary>
    /// Both out values are null whenever false is returned. The version suffix is ignored and
    /// matching is case-insensitive, so 'Autodesk.Revit.Category.Local:WallsDefault-2.1.0' resolves
    /// to the wallsDefault entry.
    /// </summary>
    public bool TryMap(string typeId, out ElementId subcategoryId, out string displayName)
    {
        subcategoryId = null;
        displayName = null;

        // Null or empty input logs a warning and fails instead of throwing.
        if (string.IsNullOrEmpty(typeId))
        {
            _logger.Warning("Attempted to map an empty built-in subcategory TypeId.");
            return false;
        }

        var normalizedTypeId = NormalizeTypeId(typeId);

        // Keys were normalized at registration, so the normalized form is the lookup expected to
        // hit.
        if (s_mappings.TryGetValue(normalizedTypeId, out var entry) ||
            s_mappings.TryGetValue(typeId, out entry))
        {
            subcategoryId = entry.Id;
            displayName = entry.DisplayName;
            return true;
        }

        // Both forms are logged so a miss caused by an unrecognised version suffix can be told
        // apart from an unknown id.
        _logger.Warning(
            $"Built-in subcategory TypeId '{typeId}' (normalized '{normalizedTypeId}') is not mapped.");
        return false;
    }

    /// <summary>
    /// Null or empty TypeIds are skipped without any message. A null display name falls back to the
    /// normalized TypeId.
    /// </summary>
    private static void RegisterMapping(string versionedTypeId, int elementIdValue, string displayName)
    {
        if (string.IsNullOrEmpty(versionedTypeId))
        {
            return;
        }

        var elementId = new ElementId(elementIdValue);
        var normalizedTypeId = NormalizeTypeId(versionedTypeId);

        // Assigning through the indexer means a duplicate normalized key replaces the earlier
        // entry without error. The versioned TypeId is kept in the entry so it still records the
        // exact registered string.
        s_mappings[normalizedTypeId] = new MappingEntry(
            elementId,
            displayName ?? normalizedTypeId,
            versionedTypeId);
    }

    /// <summary>
    /// Null and empty pass through unchanged because Regex.Replace throws on a null input.
    /// </summary>
    private static string NormalizeTypeId(string typeId)
    {
        if (string.IsNullOrEmpty(typeId))
        {
            return typeId;
        }

        // Only the suffix at the very end is removed; a version-like run earlier in the string is
        // kept.
        return s_versionSuffix.Replace(typeId, string.Empty);
    }

    /// <summary>
    /// Value type whose equality covers all three fields.
    /// </summary>
    private readonly struct MappingEntry : IEquatable<MappingEntry>
    {
        public ElementId Id { get; }
        public string DisplayName { get; }
        public string OriginalTypeId { get; }

        public MappingEntry(ElementId id, string displayName, string originalTypeId)
        {
            Id = id;
            DisplayName = displayName;
            OriginalTypeId = originalTypeId;
        }

        /// <summary>
        /// DisplayName and OriginalTypeId compare ordinally, which is case-sensitive, unlike the
        /// case-insensitive dictionary keys.
        /// </summary>
        public bool Equals(MappingEntry other)
        {
            return Id == other.Id &&
                   string.Equals(DisplayName, other.DisplayName, StringComparison.Ordinal) &&
                   string.Equals(OriginalTypeId, other.OriginalTypeId, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is MappingEntry other && Equals(other);
        }

        public override int GetHashCode()
        {
            // unchecked keeps the multiply-add from throwing OverflowException in a checked build.
            // Wrapping around is harmless for a hash.
            unchecked
            {
                var hash = 17;
                // Null fields hash as 0, so default(MappingEntry), whose members are all null,
                // still produces a hash.
                hash = hash * 23 + (Id?.GetHashCode() ?? 0);
                // string.GetHashCode is ordinal, which keeps it consistent with the ordinal
                // comparison in Equals.
                hash = hash * 23 + (DisplayName?.GetHashCode() ?? 0);
                hash = hash * 23 + (OriginalTypeId?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
