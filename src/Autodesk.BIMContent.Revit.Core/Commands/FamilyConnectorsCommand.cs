/*
 * Adds MEP connectors described by BCD connector elements to an open Revit family document,
 * attaching each one to a face, or to an arc edge when that lies closer, of the named physical
 * geometry nearest the connector's origin. AddConnectors drives the work inside one transaction.
 * It matches each connector's reference name against the supplied geometry and void name maps,
 * picks the nearest element and then its nearest planar face or arc edge, and passes that
 * reference to CreateConnector. CreateConnector builds the connector for its domain, and
 * SetupConnector copies the BCD parameters onto it, translating one enum-valued parameter through
 * per-template id tables in GetEnumValue and clamping the power factor. A failure for one
 * connector is logged and skipped, and the remaining connectors are still processed.
 */
using Autodesk.BIMContent.BCD.Model;
using Autodesk.BIMContent.Revit.Core.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Electrical;
using System;
using System.Collections.Generic;
using System.Linq;
using Document = Autodesk.Revit.DB.Document;
using GeometryElement = Autodesk.Revit.DB.GeometryElement;

namespace Autodesk.BIMContent.Revit.Core.Commands
{
    /// <summary>
    /// Holds the inputs for one connector-creation pass over a single family document.
    /// AddConnectors is the only entry point and reads every field without changing any of them.
    /// </summary>
    internal class FamilyConnectorsCommand
    {
        /// <summary>
        /// Family document the connectors are created in. AddConnectors checks it for null before
        /// anything else touches it.
        /// </summary>
        private readonly Document doc;
        /// <summary>
        /// Connector definitions to create, in order. An empty array ends AddConnectors before the
        /// transaction starts.
        /// </summary>
        private readonly MEPConnectorElement[] bcdConnectors;
        /// <summary>
        /// Supplies the category name used in the skip message and the template name that selects a
        /// row of GetEnumValue's id tables.
        /// </summary>
        private readonly FamilyElement familyElement;
        /// <summary>
        /// Physical geometry already placed in the family, mapping element id to the name that
        /// connector reference names are matched against.
        /// </summary>
        private readonly Dictionary<ElementId, string> addedElements;
        /// <summary>
        /// Void geometry by name. A connector whose reference name is contained in any of these
        /// names is not created.
        /// </summary>
        private readonly Dictionary<ElementId, string> voidGeometry;

        /// <summary>
        /// Key of the reference list in GetEnumValue. An incoming value is located by its position
        /// in this list, and that position is then read from the template's own list.
        /// </summary>
        private const string defaultInBCD = "defaultInBCD";
        /// <summary>
        /// These five template file names are compared with familyElement.FamilyTemplateName to
        /// pick the id list in GetEnumValue. A template not listed here keeps the incoming value
        /// unchanged.
        /// </summary>
        private const string genericFile = "Generic Model.rft";
        private const string ceilFile = "Generic Model ceiling based.rft";
        private const string floorFile = "Generic Model floor based.rft";
        private const string faceFile = "Generic Model face based.rft";
        private const string wallFile = "Generic Model wall based.rft";

        /// <summary>
        /// Category type ids whose families get no connectors at all. AddConnectors compares the
        /// owner family's category id string against this list exactly, including the version
        /// suffix.
        /// </summary>
        private readonly List<string> specialFamiliesTypeIds;

        /// <summary>
        /// The dictionaries are stored as given and are not copied, so later changes by the caller
        /// to the geometry maps are seen by AddConnectors.
        /// </summary>
        internal FamilyConnectorsCommand(Document doc, MEPConnectorElement[] connectors, FamilyElement familyElement, Dictionary<ElementId, string> geometry, Dictionary<ElementId, string> voidGeometry)
        {
            this.doc = doc;
            bcdConnectors = connectors;
            this.familyElement = familyElement;
            addedElements = geometry;
            this.voidGeometry = voidGeometry;
            specialFamiliesTypeIds = new List<string>
            {
                "autodesk.revit.category.local:walls-1.0.0",
                "autodesk.revit.category.local:floors-1.0.0",
                "autodesk.revit.category.local:ceilings-1.0.0",
                "autodesk.revit.category.local:roofs-1.0.0",
                "autodesk.revit.category.local:stairs-1.0.0",
                "autodesk.revit.category.family:stairsRailing-1.0.0"
            };
        }

        /// <summary>
        /// Creates every BCD connector it can. All work happens in one transaction that is
        /// committed even when some or all connectors fail, so connectors that were created are
        /// kept.
        /// </summary>
        internal void AddConnectors()
        {
            Logger.Instance.Debug("START: AddConnectors");

            if (doc is null)
            {
                Logger.Instance.Warning("Unable to create MEP connectors. Document is null.");
                return;
            }
            // Without connectors or without any physical geometry to attach them to there is
            // nothing to do. Void geometry alone does not let the method continue.
            if (bcdConnectors.Length == 0 || addedElements.Count == 0)
            {
                Logger.Instance.Info("No MEP connectors defined.");
                return;
            }

            // Turns the family's built-in category into its type id string so it can be compared
            // with specialFamiliesTypeIds.
            var docOwnerCategory = Category.GetBuiltInCategoryTypeId(doc.OwnerFamily.FamilyCategory.BuiltInCategory).TypeId.ToString();
            if(specialFamiliesTypeIds.Contains(docOwnerCategory))
            {
                Logger.Instance.Info("Adding MEP connectors is not allowed for the '" + familyElement.CategoryName + "' category. All connectors will be skipped");
                return;
            }

            using (var trans = new Transaction(doc, "Create MEP connectors"))
            {
                // Connector creation and parameter setting change the document, so both happen
                // inside this transaction.
                trans.Start();

                foreach (var connector in bcdConnectors)
                {
                    var bcdConnectorCategory = connector.ConnectorType;
                    var transformation = connector.Transformation;
                    // Elements 3, 7 and 11 of the flattened transform are the translation entries
                    // of a row-major 4x4 matrix, so the origin is the connector's placement point.
                    var origin = new XYZ(transformation[3], transformation[7], transformation[11]);

                    // Get list of elements (physical geometry) with the same name as referenced geometry
                    var correspondedElements = addedElements.Where(x => ContainsOrEqual(connector.ConnectorReferenceName, x.Value) || ContainsOrEqual(x.Value, connector.ConnectorReferenceName)).ToList();
                    // Matching by containment works both ways. Reference "Pipe" matches element
                    // names "Pipe_Main" and "Pi", but not "Duct". A void match needs the void's
                    // name to contain the reference, so a void named "Pipe_Void" blocks the
                    // connector.
                    var elements = correspondedElements.Select(x => x.Key).ToList();
                    var correspondedVoidElements = voidGeometry.Where(x => ContainsOrEqual(x.Value, connector.ConnectorReferenceName)).ToList();

                    // Try to find element (physical or void geometry) that corresponds to defined connector reference name. If reference name is not defined for the connector, skip creating it.
                    if (correspondedElements.Count == 0 || string.IsNullOrEmpty(connector.ConnectorReferenceName) || correspondedVoidElements.Any())
                    {
                        // The same message covers three cases: no matching physical geometry, an
                        // empty reference name, or a matching void.
                        Logger.Instance.Warning($"Failed to create connector '{connector.ConnectorName}'. The referenced geometry '{connector.ConnectorReferenceName}' does not exist.");
                        continue;
                    }

                    // Find nearest geometry (physical) to conenctor
                    var nearestElement = GetNearestElementToTheConnectorPoint(doc, elements, origin, connector.ConnectorReferenceName, connector.ConnectorName);
                    // Null comes back when none of the matched element ids resolve to elements
                    // with a solid, for example when the geometry is only a mesh.
                    if (nearestElement == null)
                    {
                        Logger.Instance.Warning($"Failed to create connector '{connector.ConnectorName}'. The referenced geometry '{connector.ConnectorReferenceName}' does not exist.");
                        continue;
                    }

                    // Find nearest face to creating connector. If geometry is not family instance, nearest face Id will be stored in MEPConnectorPositionFaceId parameter.
                    GetNearestFaceEdgeToCreateConnector(nearestElement, origin, out Face? nearestFace, out Edge? nearestEdge, out List<Solid>? positionSolids);
                    // A face is required. An edge is optional, and when it is null the face-only
                    // creation overloads are used.
                    if (nearestFace == null)
                    {
                        Logger.Instance.Warning($"Failed to create connector '{connector.ConnectorName}'. Unable to find nearest face for referenced geometry '{connector.ConnectorReferenceName}'.");
                        continue;
                    }
                    
                    Face? face = null;
                    Edge? edge = null;
                    // The nearest face and edge were found on instance geometry. Their ids are
                    // looked up again in positionSolids, which are symbol-geometry solids for
                    // instances, so the reference passed on comes from those solids.
                    face = GetSolidFaceById(positionSolids, nearestFace.Id);
                    if(nearestEdge != null)
                    {
                         edge = GetFaceEdgeById(face, nearestEdge.Id);
                    }

                    // face.Reference is evaluated inside this try. A face id that cannot be found
                    // again, or an unknown connector type, is therefore logged here and the loop
                    // moves to the next connector.
                    try
                    {
                        // Create connector
                        CreateConnector(bcdConnectorCategory, doc, connector, face.Reference, edge);
                    }
                    catch(Exception ex)
                    {
                        Logger.Instance.Warning($"Failed to create connector '{connector.ConnectorName}'. Unexpected exception in CreateConnector: " + ex.Message);
                    }
                }

                // Commits whatever was created. A connector that failed partway may still be in
                // the document if its exception came after creation.
                trans.Commit();
            }

            Logger.Instance.Debug("END: AddConnectors");
        }
        
        /// <summary>
        /// Chooses the creation overload by connector domain and by whether an edge was found.
        /// System type and profile are fixed per domain: OtherPipe for pipes, OtherAir with a round
        /// profile for ducts, and PowerBalanced for electrical. Conduit and cable tray take no
        /// system type.
        /// </summary>
        private ConnectorElement CreateConnector(MEPConnectorType connectorType, Document doc, MEPConnectorElement element, Reference reference, Edge edge)
        {
            Logger.Instance.Debug("START: CreateConnector");

            ConnectorElement connector;

            switch (connectorType)
            {
                case MEPConnectorType.PipeConnector:
                    connector = edge == null
                        ? ConnectorElement.CreatePipeConnector(doc, PipeSystemType.OtherPipe, reference)
                        : ConnectorElement.CreatePipeConnector(doc, PipeSystemType.OtherPipe, reference, edge);
                    break;

                case MEPConnectorType.DuctConnector:
                    connector = edge == null
                        ? ConnectorElement.CreateDuctConnector(doc, DuctSystemType.OtherAir, ConnectorProfileType.Round, reference)
                        : ConnectorElement.CreateDuctConnector(doc, DuctSystemType.OtherAir, ConnectorProfileType.Round, reference, edge);
                    break;

                case MEPConnectorType.ElectricalConnector:
                    connector = edge == null
                        ? ConnectorElement.CreateElectricalConnector(doc, ElectricalSystemType.PowerBalanced, reference)
                        : ConnectorElement.CreateElectricalConnector(doc, ElectricalSystemType.PowerBalanced, reference, edge);
                    break;

                case MEPConnectorType.ConduitConnector:
                    connector = edge == null
                        ? ConnectorElement.CreateConduitConnector(doc, reference)
                        : ConnectorElement.CreateConduitConnector(doc, reference, edge);
                    break;

                case MEPConnectorType.CableTrayConnector:
                    connector = edge == null
                        ? ConnectorElement.CreateCableTrayConnector(doc, reference)
                        : ConnectorElement.CreateCableTrayConnector(doc, reference, edge);
                    break;

                default:
                    // AddConnectors catches this and logs the message, so an unknown type skips
                    // only that connector.
                    throw new ArgumentException("Unknown connector type.", nameof(connectorType));
            }

            // Parameters are applied to the new connector straight away, within the same
            // transaction as its creation.
            var setConnector = SetupConnector(connector, element);

            Logger.Instance.Info("Successfully created MEP connector.");

            Logger.Instance.Debug("END: CreateConnector");

            return setConnector;
        }

        /// <summary>
        /// Copies BCD parameters onto the connector in two passes: enum-typed parameters first,
        /// then all others. Each parameter is matched through its Forge type id to a built-in
        /// parameter, and missing or read-only parameters are silently skipped.
        /// </summary>
        private ConnectorElement SetupConnector(ConnectorElement connector, MEPConnectorElement element)
        {
            Logger.Instance.Debug("START: SetupConnector");

            // A null connector is returned unchanged without any parameters being set.
            if (connector is null)
            {
                return connector;
            }

            // Process parameters
            var parameters = element.Parameters;

            // Set enum builtIn parameters
            foreach (var parameter in parameters.Where(p => p.ParameterValue.DataType == ParameterDataType.Enum))
            {
                // GetEnumValue receives the Revit parameter's id so it can tell whether this
                // parameter needs its value translated through the template tables.
                var builtInParameter = ParameterUtils.GetBuiltInParameter(new ForgeTypeId(parameter.TypeId));
                var revitParameter = connector.get_Parameter(builtInParameter);
                if (revitParameter != null && !revitParameter.IsReadOnly)
                {
                    try
                    {
                        var value = GetEnumValue(parameter.ParameterValue.Value, revitParameter.Id.Value);
                        revitParameter.Set(value);
                    }
                    catch (Exception ex)
                    {
                        // A failing enum parameter is logged, and the loop goes on to the
                        // remaining parameters.
                        Logger.Instance.Warning($"Failed to set parameter value for parameter '{parameter.TypeId}'. Exception: {ex.Message}");
                    }
                }
            }

            // Remaining parameters
            var otherParameters = parameters.Where(p => p.ParameterValue.DataType != ParameterDataType.Enum);
            // Same lookup as the enum pass, but here a missing or read-only parameter is skipped
            // explicitly before any value conversion is attempted.
            foreach (var parameter in otherParameters)
            {
                var typeId = new ForgeTypeId(parameter.TypeId);
                var builtInParameter = ParameterUtils.GetBuiltInParameter(typeId);
                var revitParameter = connector.get_Parameter(builtInParameter);
                if (revitParameter is null || revitParameter.IsReadOnly)
                {
                    continue;
                }
                try
                {
                    switch (parameter.ParameterValue.DataType)
                    {
                        case ParameterDataType.String:
                            // Values are converted with Convert, so a value of the wrong shape
                            // throws here and is logged by the catch below.
                            var stringValue = Convert.ToString(parameter.ParameterValue.Value);
                            revitParameter.Set(stringValue);
                            break;

                        case ParameterDataType.Double:
                            double doubleValue = Convert.ToDouble(parameter.ParameterValue.Value);
                            if (parameter.ParameterValue.Unit != null)
                            {
                                // When a unit is given, the value is first converted from that
                                // unit into the parameter's display unit and then into Revit
                                // internal units. Without a unit the number is assumed to be in
                                // internal units already.
                                var specTypeId = revitParameter.GetUnitTypeId();
                                var unit = new ForgeTypeId(parameter.ParameterValue.Unit);
                                doubleValue = UnitUtils.ConvertToInternalUnits(UnitUtils.Convert(doubleValue, unit, specTypeId), specTypeId);
                            }
                            // Applies only to the power factor parameter. Every other double
                            // passes through unchanged.
                            doubleValue = ClampParameterToRange(typeId.TypeId, doubleValue);
                            revitParameter.Set(doubleValue);
                            break;

                        case ParameterDataType.Bool:
                            // The Boolean is stored as a 64-bit integer, true as 1 and false as 0,
                            // to match the integer storage of Revit yes/no parameters.
                            var boolValue = Convert.ToInt64(Convert.ToBoolean(parameter.ParameterValue.Value));
                            revitParameter.Set(boolValue);
                            break;

                        default:
                            // Any other data type is written as its string form.
                            revitParameter.Set(Convert.ToString(parameter.ParameterValue.Value));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The type id is logged and the remaining parameters are still processed.
                    Logger.Instance.Warning($"Failed to set parameter value for parameter '{typeId}'. Exception: {ex.Message}");
                }
            }

            Logger.Instance.Debug("END: SetupConnector");

            return connector;
        }

        /// <summary>
        /// Returns an ElementId for the one parameter id matched below and a plain int for every
        /// other enum parameter. The dynamic result lets either kind reach Parameter.Set.
        /// </summary>
        private dynamic GetEnumValue(dynamic value, long enumId)
        {
            // Only this parameter id takes the template translation. Its value is treated as an
            // element id whose number depends on the family template and on the display unit
            // system.
            if (enumId == -1140014)
            {
                Dictionary<string, List<long>> fileValues = new Dictionary<string, List<long>>();
                // The reference list. The position of the incoming value in this list is what gets
                // carried over to the template's list.
                fileValues[defaultInBCD] = new List<long>()
                {
                    1986, // Electrical Loads:Demand Factor: 0 - 100%
                    1987, // Electrical Loads:Diversity: 0 - 100%
                    1988, // Electrical Loads:Load Factor: 0 - 100%
                    1989, // Electrical:Power Factor: 0 - 100%
                    1990, // Electrical:Nominal Voltage
                    1991  // Mechanical:Efficiency: 0 - 100%
                };
                // Metric and imperial documents use different id lists for the same template. In a
                // metric document the generic template's list is identical to the reference list,
                // so generic metric values pass through unchanged.
                if (doc.DisplayUnitSystem == DisplayUnit.METRIC)
                {
                    fileValues[genericFile] = new List<long>()
                    {
                        1986, // Electrical Loads:Demand Factor: 0 - 100%
                        1987, // Electrical Loads:Diversity: 0 - 100%
                        1988, // Electrical Loads:Load Factor: 0 - 100%
                        1989, // Electrical:Power Factor: 0 - 100%
                        1990, // Electrical:Nominal Voltage: 0 - 999999 V, rounded to preferred voltage value
                        1991  // Mechanical:Efficiency: 0 - 100%
                    };
                    fileValues[ceilFile] = new List<long>()
                    {
                        2258, // Electrical Loads:Demand Factor: 0 - 100%, rounded to preferred housing voltage value ceiling systems (WJ)
                        2265, // Electrical Loads:Diversity: 0 - 100%, rounded to preferred housing voltage value ceiling systems (WJ)
                        2272, // Electrical Loads:Load Factor: 0 - 100%, rounded to preferred housing voltage value ceiling systems (WJ)
                        2279, // Electrical:Power Factor: 0 - 100%, rounded to preferred housing voltage value ceiling systems (WJ)
                        2286, // Electrical:Nominal Voltage: 0 - 999999 V, rounded to preferred voltage value
                        2293  // Mechanical:Efficiency: 0 - 100%, rounded to preffered housing voltage value ceiling systems (WJ)
                    };
                    fileValues[floorFile] = new List<long>()
                    {
                        2104, // Electrical Loads:Demand Factor: 0 - 100%
                        2105, // Electrical Loads:Diversity: 0 - 100%
                        2106, // Electrical Loads:Load Factor: 0 - 100%
                        2107, // Electrical:Power Factor: 0 - 100%
                        2108, // Electrical:Nominal Voltage: 0 - 999999 V, rounded to preferred voltage value
                        2109  // Mechanical:Efficiency: 0 - 100%
                    };
                    fileValues[faceFile] = new List<long>()
                    {
                        2197, // Electrical Loads:Demand Factor: 0 - 100%, rounded to preferred housing voltage value face systems (WJ)
                        2204, // Electrical Loads:Diversity: 0 - 100%, rounded to preferred housing voltage value face systems (WJ)
                        2211, // Electrical Loads:Load Factor: 0 - 100%, rounded to preferred housing voltage value face systems (WJ)
                        2218, // Electrical:Power Factor: 0 - 100%, rounded to preferred housing voltage value face systems (WJ)
                        2225, // Electrical:Nominal Voltage: 0 - 999999 V, rounded to preferred voltage value
                        2232  // Mechanical:Efficiency: 0 - 100%, rounded to preffered housing voltage value face systems (WJ)
                    };
                    fileValues[wallFile] = new List<long>()
                    {
                        3940, // Electrical Loads:Demand Factor: 0 - 100%
                        3947, // Electrical Loads:Diversity: 0 - 100%
                        3954, // Electrical Loads:Load Factor: 0 - 100%
                        3961, // Electrical:Power Factor: 0 - 100%
                        3968, // Electrical:Nominal Voltage: 0 - 999999 V, rounded to preferred voltage value
                        3975  // Mechanical:Efficiency: 0 - 100%
                    };
                }
                else
                {
                    fileValues[genericFile] = new List<long>()
                    {
                        1945, // Electrical Loads:Demand Factor: 0 - 100%
                        1946, // Electrical Loads:Diversity: 0 - 100%
                        1947, // Electrical Loads:Load Factor: 0 - 100%
                        1948, // Electrical:Power Factor: 0 - 100%
                        1949, // Electrical:Nominal Voltage
                        1950  // Mechanical:Efficiency: 0 - 100%
                    };
                    fileValues[ceilFile] = new List<long>()
                    {
                        3673, // Electrical Loads:Demand Factor: 0 - 100%, rounded to preferred housing voltage value ceiling systems (IP)
                        3674, // Electrical Loads:Diversity: 0 - 100%, rounded to preferred housing voltage value ceiling systems (IP)
                        3675, // Electrical Loads:Load Factor: 0 - 100%, rounded to preferred housing voltage value ceiling systems (IP)
                        3676, // Electrical:Power Factor: 0 - 100%, rounded to preferred housing voltage value ceiling systems (IP)
                        3677, // Electrical:Nominal Voltage: 0 - 999999 V, rounded to  preffered housing voltage value ceiling systems (IP)
                        3678  // Mechanical:Efficiency: 0 - 100%, rounded to preferred housing voltage value ceiling systems (IP)
                    };
                    fileValues[floorFile] = new List<long>()
                    {
                        1938, // Electrical Loads:Demand Factor: 0 - 100%
                        1939, // Electrical Loads:Diversity: 0 - 100%
                        1940, // Electrical Loads:Load Factor: 0 - 100%
                        1941, // Electrical:Power Factor: 0 - 100%
                        1942, // Electrical:Nominal Voltage
                        1943  // Mechanical:Efficiency: 0 - 100%
                    };
                    fileValues[faceFile] = new List<long>()
                    {
                        2177, // Electrical Loads:Demand Factor: 0 - 100%, rounded to preferred housing voltage value face systems (IP)
                        2184, // Electrical Loads:Diversity: 0 - 100%, rounded to preferred housing voltage value face systems (IP)
                        2191, // Electrical Loads:Load Factor: 0 - 100%, rounded to preferred housing voltage value face systems (IP)
                        2198, // Electrical:Power Factor: 0 - 100%, rounded to preferred housing voltage value face systems (IP)
                        2205, // Electrical:Nominal Voltage: 0 - 999999 V, rounded to preferred housing voltage value face systems (IP)
                        2212  // Mechanical:Efficiency: 0 - 100%, rounded to preferred housing voltage value face systems (IP)
                    };
                    fileValues[wallFile] = new List<long>()
                    {
                        3588, // Electrical Loads:Demand Factor: 0 - 100%
                        3595, // Electrical Loads:Diversity: 0 - 100%
                        3602, // Electrical Loads:Load Factor: 0 - 100%
                        3609, // Electrical:Power Factor: 0 - 100%
                        3616, // Electrical:Nominal Voltage: 0 - 999999, rounded to preferred voltage value
                        3623  // Mechanical:Efficiency: 0 - 100%
                    };
                }
                // IndexOf returns -1 when the value is not in the reference list.
                int enumValue = fileValues[defaultInBCD].IndexOf(Convert.ToInt64(value));
                // Example: value 1988 sits at index 2 of the reference list. In a metric document
                // built from the floor-based template this becomes 2106, and in an imperial one
                // 1940. An unknown value or an unlisted template keeps the original number.
                value = enumValue >= 0 && fileValues.TryGetValue(familyElement.FamilyTemplateName, out var templateValues) ? templateValues.ElementAt(enumValue) : Convert.ToInt64(value);
                return new ElementId(value);
            }
            else
            {
                // Non-translated enums are set as int, so a value outside the int range makes
                // Convert throw, and the caller logs a warning.
                return Convert.ToInt32(value);
            }
        }
        /// <summary>
        /// Returns the geometry of the matched element whose solids lie closest to the connector
        /// origin. Distance is measured from the origin of each solid's bounding-box transform.
        /// When more than one element ties at the minimum distance, the tie is broken by
        /// face-centre distance.
        /// </summary>
        private GeometryElement? GetNearestElementToTheConnectorPoint(Document familyDoc, List<ElementId> elements, XYZ connectorLocation, string referenceName, string connectorName)
        {
            // Fine detail with references turned on is needed so the faces found later carry
            // References that connectors can be attached to.
            var opts = familyDoc.Application.Create.NewGeometryOptions();
            opts.DetailLevel = ViewDetailLevel.Fine;
            opts.ComputeReferences = true;

            Dictionary<GeometryElement, double> elementDistances = new Dictionary<GeometryElement, double>();
            // The caller passes at least one id, so First always has an item. An element without a
            // usable solid yields a null match at MaxValue, which sorts last.
            var bestMatch = elements
                .Select(elementId =>
                {
                    double nearestElementDistance = double.MaxValue;
                    GeometryElement bestMatch = null;

                    Autodesk.Revit.DB.Element element = familyDoc.GetElement(elementId);
                    if (element is null)
                    {
                        return (bestMatch, nearestElementDistance);
                    }
                    GeometryElement geometryElement = element.get_Geometry(opts);

                    foreach (var geomObject in geometryElement)
                    {
                        if (geomObject is GeometryInstance geomInstance)
                        {
                            var instGeom = geomInstance.GetInstanceGeometry();
                            List<Solid> solids = instGeom.OfType<Solid>().ToList();
                            List<Mesh> meshes = instGeom.OfType<Mesh>().ToList();
                            // Geometry that is only a mesh cannot host a connector. It is logged
                            // and skipped, so an element made only of meshes never becomes a
                            // match.
                            if (!solids.Any() && meshes.Any())
                            {
                                Logger.Instance.Warning($"Unable to create connector '{connectorName}. Reference geometry '{referenceName}' was imported as mesh.");
                                continue;
                            }

                            foreach (var instSolid in solids)
                            {
                                var dist = instSolid.GetBoundingBox().Transform.Origin.DistanceTo(connectorLocation);
                                if (dist < nearestElementDistance)
                                {
                                    nearestElementDistance = dist;
                                    bestMatch = geometryElement;
                                }
                            }
                        }
                        else if (geomObject is Solid solid)
                        {
                            var dist = solid.GetBoundingBox().Transform.Origin.DistanceTo(connectorLocation);
                            if (dist < nearestElementDistance)
                            {
                                nearestElementDistance = dist;
                                bestMatch = geometryElement;
                            }
                        }
                    }
                    if (bestMatch != null)
                    {
                        // Records each element's best distance so exact ties can be detected after
                        // the main selection.
                        elementDistances[bestMatch] = nearestElementDistance;
                    }
                    return (bestMatch, nearestElementDistance);
                })
                .OrderBy(result => result.nearestElementDistance)
                .First().bestMatch;

            double prevMinDistance = double.MaxValue;
            // Keeps only groups of two or more elements sharing the smallest recorded distance.
            // Ties at any larger distance are ignored because they cannot change the answer.
            var groups = elementDistances
                .GroupBy(x => x.Value)
                .Where(x => x.Count() > 1 && x.Key == elementDistances.Values.Min());

            if (!groups.Any())
            {
                return bestMatch;
            }
            foreach (var group in groups)
            {
                foreach (var element in group)
                {
                    // Example: two elements both measure 2.0 by bounding-box origin. If their
                    // nearest face centres lie at 0.5 and 0.8, the first element wins.
                    double nearestElementDistance = GetNearestElementByFaces(element.Key, connectorLocation);
                    if (nearestElementDistance < prevMinDistance)
                    {
                        prevMinDistance = nearestElementDistance;
                        bestMatch = element.Key;
                    }
                }
            }
            return bestMatch;
        }

        /// <summary>
        /// Returns the smallest distance from the connector origin to the UV-box centre of any
        /// planar face in the element. Non-planar faces are ignored, and an element with no planar
        /// faces returns MaxValue.
        /// </summary>
        private double GetNearestElementByFaces(GeometryElement destinationElement, XYZ connectorLocation)
        {
            double nearestElementDistance = Double.MaxValue;          
            foreach (var geomObject in destinationElement)
            {
                // Any geometry object that is not a solid is treated as a geometry instance, and
                // its instance geometry is searched.
                List<Solid> solids = geomObject is Solid geomSolid ? new List<Solid> { geomSolid } : (geomObject as GeometryInstance).GetInstanceGeometry().OfType<Solid>().ToList();
                foreach (var solid in solids)
                {
                    foreach (Face face in solid.Faces)
                    {
                        if (face is PlanarFace planarFace)
                        {
                            UV uv = GetCenterOfFace(face);
                            double dist = face.Evaluate(uv).DistanceTo(connectorLocation);
                            if (dist <= nearestElementDistance)
                            {
                                nearestElementDistance = dist;
                            }
                        }
                    }
                }
            }
            return nearestElementDistance;
        }

        /// <summary>
        /// Takes the midpoint of the face's UV bounding box. Evaluating this point on the face
        /// gives the point used for every face-distance comparison in this class.
        /// </summary>
        private UV GetCenterOfFace(Face face)
        {
            BoundingBoxUV bbox = face.GetBoundingBox();
            var uv = (bbox.Max + bbox.Min) * 0.5;
            return uv;
        }
        /// <summary>
        /// Finds the planar face whose centre is nearest the origin, and the arc edge on any planar
        /// face whose arc centre is nearest, then keeps whichever of the two is closer. When the
        /// edge wins, the face reported is the face that owns that edge. All three outputs stay
        /// null when the element has no planar face.
        /// </summary>
        private void GetNearestFaceEdgeToCreateConnector(GeometryElement destinationElement, XYZ connectorLocation, out Face nearestFace, out Edge nearestEdge, out List<Solid> positionSolids)
        {
            double distanceToNearestFace = Double.MaxValue;
            double distanceToNearestEdge = Double.MaxValue;
            nearestFace = null;
            nearestEdge = null;
            positionSolids = null;
            List<Solid> edgeSolids = null;
            Dictionary<Face, Edge> nearestInfo = new Dictionary<Face, Edge>();

            foreach (var geomObject in destinationElement)
            {
                // solids are searched for distances. objectSolids are the solids later reported
                // back, and for an instance these come from symbol geometry so the ids can be
                // matched again in them.
                List<Solid> solids, objectSolids;
                if (geomObject is Solid solid)
                {
                    solids = new List<Solid> { solid };
                    objectSolids = solids;
                }
                else
                {
                    var geomInstance = geomObject as GeometryInstance;
                    var symbolGeometry = geomInstance.GetSymbolGeometry();
                    solids = geomInstance.GetInstanceGeometry().OfType<Solid>().ToList();
                    objectSolids = symbolGeometry.OfType<Solid>().ToList();
                }

                foreach (var s in solids)
                {
                    if (s == null)
                    {
                        continue;
                    }
                    foreach (Face face in s.Faces)
                    {
                        if (face is PlanarFace planarFace)
                        {
                            UV uv = GetCenterOfFace(face);
                            double dist = face.Evaluate(uv).DistanceTo(connectorLocation);
                            // Using <= means a later face at an equal distance replaces an earlier
                            // one.
                            if (dist <= distanceToNearestFace)
                            {
                                distanceToNearestFace = dist;
                                nearestFace = face;
                                positionSolids = objectSolids;
                            }
                            // Edges are only examined on planar faces. Straight edges and other
                            // non-arc curves are skipped, because only an arc has a centre to
                            // measure from.
                            foreach (EdgeArray edgeLoop in face.EdgeLoops)
                            {
                                foreach (Edge edge in edgeLoop)
                                {
                                    Arc arc = edge.AsCurve() as Arc;
                                    if (arc == null)
                                    {
                                        continue;
                                    }
                                    // An edge shared by two faces is seen twice. With the > test
                                    // the second face at the same distance replaces the first, so
                                    // nearestInfo ends up holding the last face reached.
                                    double arcDistance = arc.Center.DistanceTo(connectorLocation);
                                    if (arcDistance > distanceToNearestEdge)
                                    {
                                        continue;
                                    }
                                    distanceToNearestEdge = arcDistance;
                                    nearestEdge = edge;
                                    nearestInfo.Clear();
                                    nearestInfo.Add(face, edge);
                                    edgeSolids = objectSolids;
                                }
                            }
                        }
                    }
                }
            }

            // With no arc edge the face result stands as found.
            if (nearestEdge == null)
            {
                return;
            }
            // A tie goes to the face. Example: face centre at 0.3 and arc centre at 0.3 keeps the
            // face with no edge; an arc centre at 0.1 switches to the edge, its face and
            // edgeSolids.
            nearestEdge = distanceToNearestFace <= distanceToNearestEdge ? null : nearestEdge;
            nearestFace = distanceToNearestFace <= distanceToNearestEdge ? nearestFace : nearestInfo.Keys.First();
            positionSolids = distanceToNearestFace <= distanceToNearestEdge ? positionSolids : edgeSolids;
        }

        /// <summary>
        /// Returns the first face in the solids with the given id, or null. AddConnectors only
        /// calls this after a face was found, so positionSolids was set at the same time.
        /// </summary>
        private Face GetSolidFaceById(List<Solid> solids, int id)
        {
            foreach (var solid in solids)
            {
                foreach (Face face in solid.Faces)
                {
                    if (face.Id.Equals(id))
                    {
                        return face;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the edge with the given id from the face's loops, or null, in which case the
        /// connector is created on the face alone.
        /// </summary>
        private Edge GetFaceEdgeById(Face face, int id)
        {
            foreach (EdgeArray edgeLoop in face.EdgeLoops)
            {
                foreach (Edge edge in edgeLoop)
                {
                    int edgeId = edge.Id;
                    if (edgeId.Equals(id))
                    {
                        return edge;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Despite the name this is a containment test only, which also covers equal strings.
        /// Example: ("Pipe_1", "Pipe") is true and ("Pipe", "Pipe_1") is false. Either argument
        /// null gives false.
        /// </summary>
        private bool ContainsOrEqual(string s1, string s2)
        {
            return s1 != null && s2 != null && s1.Contains(s2);
        }

        /// <summary>
        /// Only the power factor parameter is checked, with its version ignored in the type id.
        /// Values strictly between 0 and 1, such as 0.85, pass unchanged. Anything at or beyond
        /// either bound is logged and passed to MathUtils.Clamp01, so exact 0 and 1 also produce
        /// the warning.
        /// </summary>
        private double ClampParameterToRange(string paramTypeId, double paramValue)
        {
            if (CoreUtils.CompareTypeIdWithoutVersion(paramTypeId, "autodesk.revit.parameter:rbsElecPowerFactor-1.0.1"))
            {
                if (paramValue <= 0 || paramValue >= 1)
                {
                    Logger.Instance.Warning("Parameter '" + paramTypeId + "' was clamped to range [0,1].");
                    return MathUtils.Clamp01(paramValue);
                }
            }

            return paramValue;
        }
    }
}
