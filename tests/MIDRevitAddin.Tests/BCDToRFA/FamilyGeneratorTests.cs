using Autodesk.BIMContent.Revit.Core;
using Autodesk.BIMContent.Revit.Core.Analytics;
using Autodesk.BIMContent.Revit.Core.Utils;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json.Linq;

namespace MIDRevitAddin.Tests.BCDToRFA;

/// <summary>
/// Builds RFA files from BCD zips. Each test's temporary zips, RFAs and template folders go into
/// leftovers, and Dispose deletes them.
/// </summary>
public class FamilyGeneratorTests : IDisposable
{
    private readonly List<string> leftovers = new();

    /// <summary>
    /// The matrices are written row by row, with the translation in the fourth column: the seat's
    /// [1,0,0,2, …] moves it 2 ft along X.
    /// </summary>
    private const string Identity = "[1,0,0,0, 0,1,0,0, 0,0,1,0, 0,0,0,1]";

    // A metric Furniture family: two solids (the seat moved 2 ft along X, with a user-defined subcategory), a sketch
    // with a built-in subcategory, a built-in and two user-defined parameters, and a pipe connector on the seat.
    private static string BcdJson(string familyName) => $$"""
        {
          "family": {
            "familyName": "{{familyName}}", "familyTypeName": "Type A", "familyTemplateName": "Generic Model.rft",
            "categoryName": "Furniture", "unitSystem": "Metric",
            "parameters": [
              { "typeId": "autodesk.revit.parameter:allModelManufacturer-1.0.0", "parameterValue": { "value": "Acme", "dataType": "Text" } },
              { "userDefined": true, "typeId": "custom:seatWidth-1.0.0", "name": "Seat Width", "association": "Type", "groupId": "",
                "parameterValue": { "value": 0.45, "dataType": "Double" } },
              { "userDefined": true, "typeId": "custom:finish-1.0.0", "name": "Finish", "association": "Instance",
                "parameterValue": { "value": "Oak", "dataType": "Text" } }
            ]
          },
          "subcategories": {
            "glass": { "userDefined": true, "name": "Glass" },
            "hidden": { "userDefined": false, "typeId": "autodesk.revit.category.local:genericModelHiddenLines-1.0.0" }
          },
          "geometries": [
            { "displayName": "Seat", "transformation": [1,0,0,2, 0,1,0,0, 0,0,1,0, 0,0,0,1], "geometryAssetId": "seat", "subcategoryId": "glass" },
            { "displayName": "Back", "transformation": {{Identity}}, "geometryAssetId": "back" },
            { "displayName": "Outline", "transformation": {{Identity}}, "geometryAssetId": "outline", "subcategoryId": "hidden" }
          ],
          "geometryAssets": {
            "seat": { "sourceFilePath": "geometry/seat.stp" },
            "back": { "sourceFilePath": "geometry/back.step", "geometryType": "Solid" },
            "outline": { "sourceFilePath": "geometry/outline.dwg" }
          },
          "connectors": [
            { "connectorType": "PipeConnector", "connectorName": "Drain", "connectorReferenceName": "Seat",
              "transformation": [1,0,0,2.5, 0,1,0,0.5, 0,0,1,0, 0,0,0,1],
              "parameters": [ { "typeId": "autodesk.revit.parameter:connectorDiameter-1.0.0",
                                "parameterValue": { "value": 50, "unit": "autodesk.unit.unit:millimeters-1.0.1", "dataType": "Double" } } ] }
          ]
        }
        """;

    /// <summary>
    /// A random name keeps tests from clashing. The path is recorded before the test can fail, so
    /// Dispose still removes it.
    /// </summary>
    private string MakeZip(params (string Name, string Text)[] entries)
    {
        var path = Path.Combine(Path.GetTempPath(), $"bcd-{Guid.NewGuid():N}.zip");
        File.WriteAllBytes(path, LocalHttpServer.Zip(entries));
        leftovers.Add(path);
        return path;
    }

    /// <summary>
    /// Folders, such as the copied templates, are deleted with their contents. File.Delete does not
    /// throw for a file that is already gone.
    /// </summary>
    public void Dispose()
    {
        foreach (var path in leftovers)
            if (Directory.Exists(path)) Directory.Delete(path, true);
            else File.Delete(path);
    }

    [Fact]
    public void CreateFamily_WritesAnRfaThatLoadsWithItsTypeParametersSubcategoriesAndAnalytics()
    {
        // The RFA is named after the family in the temp folder, so a unique name keeps tests from
        // overwriting each other's file.
        var familyName = $"Chair {Guid.NewGuid():N}";
        var zip = MakeZip(("bcd.json", BcdJson(familyName)),
            ("geometry/seat.stp", "ISO-10303-21;"), ("geometry/back.step", "ISO-10303-21;"), ("geometry/outline.dwg", "AC1032"));
        var app = new Application();
        var mid = new[]
        {
            new MIDParameter { Name = "releaseNumber", Value = "3" },
            new MIDParameter { Name = "isConfigurable", Value = "true" },
            new MIDParameter { Name = "productName", Value = "Chair" },
        };

        string rfa;
        // The third argument is wrapIntoFormula, as in Generate.
        using (var generator = new FamilyGenerator(app, zip, false, true))
        {
            rfa = generator.CreateFamily(mid);
        }
        // The RFA is only recorded once CreateFamily returns, so a throw leaves nothing to delete.
        leftovers.Add(rfa);

        Assert.Equal(Path.Combine(Path.GetTempPath(), familyName + ".rfa"), rfa);
        var project = app.NewProjectDocument(string.Empty);
        Family family;
        using (var t = new Transaction(project, "Load"))
        {
            t.Start();
            Assert.True(project.LoadFamily(rfa, out family));
            t.Commit();
        }

        Assert.Equal("Furniture", family.FamilyCategory.Name);
        var symbol = (FamilySymbol)project.GetElement(Assert.Single(family.GetFamilySymbolIds()));
        Assert.Equal("Type A", symbol.Name);
        Assert.Equal("Acme", symbol.LookupParameter("Manufacturer").AsString());
        Assert.Equal(0.45, symbol.LookupParameter("Seat Width").AsDouble());
        // isMIDElement is 1 although it is not passed in. The text values "3" and "true" are
        // stored as the integers 3 and 1.
        Assert.Equal(1, symbol.LookupParameter("MID/isMIDElement").AsInteger());
        Assert.Equal(3, symbol.LookupParameter("MID/releaseNumber").AsInteger());
        Assert.Equal(1, symbol.LookupParameter("MID/isConfigurable").AsInteger());
        Assert.Equal("Chair", symbol.LookupParameter("MID/productName").AsString());
        // Revit refuses to place an instance of a symbol that is not active. Finish is an instance
        // parameter, so it is read from the instance, not the symbol.
        symbol.Activate();
        var instance = project.Create.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.NonStructural);
        Assert.Equal("Oak", instance.LookupParameter("Finish").AsString());

        var familyDoc = project.EditFamily(family);
        // The seat (moved to x = 2) is on the user-defined subcategory; the built-in "<Hidden Lines>" is not
        // available in a family, so the sketch stays on the family's category.
        var forms = new FilteredElementCollector(familyDoc).OfClass(typeof(FreeFormElement)).ToList();
        Assert.Equal(2, forms.Count);
        // The back sits at the identity transform, so only the seat's box starts beyond x = 1.
        var seat = Assert.Single(forms, f => f.get_BoundingBox(null).Min.X > 1);
        Assert.Equal("Glass", seat.Category.Name);
        Assert.Equal("Furniture", forms.Single(f => f != seat).Category.Name);
        var sketch = (ImportInstance)Assert.Single(new FilteredElementCollector(familyDoc).OfClass(typeof(ImportInstance)));
        Assert.Equal("Furniture", sketch.Category.Name);
        var connector = (ConnectorElement)Assert.Single(new FilteredElementCollector(familyDoc).OfClass(typeof(ConnectorElement)));
        // The connector's reference name "Seat" matches the seat geometry's displayName.
        Assert.Equal(seat.Id, connector.HostReference.ElementId);
        // The 50 mm given in the BCD comes back from internal units to 6 decimal places.
        Assert.Equal(50, UnitUtils.ConvertFromInternalUnits(connector.get_Parameter(BuiltInParameter.CONNECTOR_DIAMETER).AsDouble(), UnitTypeId.Millimeters), 6);
        Assert.Equal(6, new FilteredElementCollector(familyDoc).OfClass(typeof(ReferencePlane)).Count(r => r.Name.StartsWith("IND_")));

        var analytics = RFAAnalyticsSchema.ReadFromDocument(familyDoc);
        Assert.True(analytics.HasSubcategory);
        // Worked numbers: 1 custom (Glass) and 1 built-in (hidden) subcategory; 3 geometries, of
        // which 2 solids (seat, back) and 1 sketch (outline). The seat and the outline each name a
        // subcategory, giving 1 and 1, even though the outline's is not applied.
        Assert.Equal((1, 1, 3, 2, 1, 1, 1),
            (analytics.CustomSubcategoriesUsed, analytics.BuiltInSubcategoriesUsed, analytics.TotalGeometryElements,
             analytics.SolidGeometryCount, analytics.SketchGeometryCount, analytics.SolidGeometryWithSubcategoryCount,
             analytics.SketchGeometryWithSubcategoryCount));
    }

    /// <summary>
    /// Every box uses the single "box" asset that SmallBcdJson declares.
    /// </summary>
    private static string Box(string name, string matrix) =>
        $$"""{ "displayName": "{{name}}", "transformation": {{matrix}}, "geometryAssetId": "box" }""";

    /// <summary>
    /// The reference is a raw JSON fragment with its trailing comma, or an empty string to leave
    /// the key out.
    /// </summary>
    private static string Connector(string type, string name, string reference, string matrix, string parameters = "") =>
        $$"""{ "connectorType": "{{type}}", "connectorName": "{{name}}", {{reference}} "transformation": {{matrix}}, "parameters": [{{parameters}}] }""";

    private static string SmallBcdJson(string familyName, string parameters, string geometries, string connectors) => $$"""
        { "family": { "familyName": "{{familyName}}", "familyTypeName": "Type A", "familyTemplateName": "Generic Model.rft",
                      "categoryName": "Furniture", "unitSystem": "Metric", "parameters": [{{parameters}}] },
          "geometries": [{{geometries}}], "geometryAssets": { "box": { "sourceFilePath": "box.stp" } }, "connectors": [{{connectors}}] }
        """;

    /// <summary>Generates the family of <paramref name="bcdJson"/> and opens it for editing in a new project.</summary>
    private (Document Project, Family Family) Generate(Application app, string bcdJson, bool wrapIntoFormula = false)
    {
        var zip = MakeZip(("bcd.json", bcdJson), ("box.stp", "ISO-10303-21;"));
        string rfa;
        using (var generator = new FamilyGenerator(app, zip, wrapIntoFormula, false))
            rfa = generator.CreateFamily(null);
        Assert.NotEmpty(rfa);
        leftovers.Add(rfa);
        var project = app.NewProjectDocument(string.Empty);
        // The transaction is disposed when the method returns, after the commit.
        using var t = new Transaction(project, "Load");
        t.Start();
        Assert.True(project.LoadFamily(rfa, out var family));
        t.Commit();
        return (project, family);
    }

    [Fact]
    public void Connectors_SkipOneWithoutReference_TakeTheNearerFaceOnATie_AndKeepAnUnmappedLoadClassification()
    {
        // Seat B (2 ft wide, from x = 1.5) and Seat A (unit box at the origin) have their centres 1 ft from the drain;
        // B's face is nearer. The power connector's load classification is not one the generator maps.
        var json = SmallBcdJson($"Connectors {Guid.NewGuid():N}", "",
            Box("Seat A", Identity) + "," + Box("Seat B", "[2,0,0,1.5, 0,1,0,0, 0,0,1,0, 0,0,0,1]"),
            Connector("PipeConnector", "Loose", "", Identity) + "," +
            Connector("PipeConnector", "Drain", "\"connectorReferenceName\": \"Seat\",", "[1,0,0,1.5, 0,1,0,0.5, 0,0,1,0.5, 0,0,0,1]") + "," +
            Connector("ElectricalConnector", "Power", "\"connectorReferenceName\": \"Seat A\",", "[1,0,0,0, 0,1,0,0.5, 0,0,1,0.5, 0,0,0,1]",
                """
                { "typeId": "autodesk.revit.parameter:rbsElecLoadClassification-1.0.0", "parameterValue": { "value": 5, "dataType": "Enum" } },
                { "typeId": "autodesk.revit.parameter:rbsConnectorDescription-1.0.0", "parameterValue": { "value": "Power", "dataType": "String" } }
                """));
        var (project, family) = Generate(new Application(), json);

        var familyDoc = project.EditFamily(family);
        var seatB = Assert.Single(new FilteredElementCollector(familyDoc).OfClass(typeof(FreeFormElement)), f => f.get_BoundingBox(null).Min.X > 1);
        var connectors = new FilteredElementCollector(familyDoc).OfClass(typeof(ConnectorElement)).Cast<ConnectorElement>().ToList();
        Assert.Equal(2, connectors.Count);
        Assert.Equal(seatB.Id, connectors.Single(c => c.Domain == Domain.DomainPiping).HostReference.ElementId);
        var power = connectors.Single(c => c.Domain == Domain.DomainElectrical);
        // The unmapped value 5 is kept as the element id value as given.
        Assert.Equal(5, power.get_Parameter(BuiltInParameter.RBS_ELEC_LOAD_CLASSIFICATION).AsElementId().Value);
        Assert.Equal("Power", power.get_Parameter(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION).AsString());
    }

    [Fact]
    public void ALengthWrappedIntoAFormula_KeepsItsValue()
    {
        // A template with the built-in length family parameter "Default Elevation".
        var app = new Application();
        // The copied template folder is deleted recursively by Dispose.
        var templates = Path.Combine(Path.GetTempPath(), $"templates-{Guid.NewGuid():N}");
        leftovers.Add(templates);
        // The template here is JSON, so a copy can be written with one more family parameter.
        var template = JObject.Parse(File.ReadAllText(Path.Combine(app.FamilyTemplatePath, "Metric Generic Model.rft")));
        ((JArray)template["FamilyParameters"]).Add(new JObject { ["Id"] = -1001041, ["Name"] = "Default Elevation",
            ["BuiltIn"] = "FAMILY_FREEINST_DEFAULT_ELEVATION", ["Spec"] = SpecTypeId.Length.TypeId, ["Storage"] = "Double" });
        Directory.CreateDirectory(Path.Combine(templates, "Family Templates"));
        File.WriteAllText(Path.Combine(templates, "Family Templates", "Metric Generic Model.rft"), template.ToString());
        // The generator now reads its templates from the copy.
        app.FamilyTemplatePath = Path.Combine(templates, "Family Templates");

        var json = SmallBcdJson($"Elevated {Guid.NewGuid():N}", """
            { "typeId": "autodesk.revit.parameter:familyFreeinstDefaultElevation-1.0.0",
              "parameterValue": { "value": 450, "unit": "autodesk.unit.unit:millimeters-1.0.1", "dataType": "Double" } }
            """, Box("Seat", Identity), "");
        var (project, family) = Generate(app, json, wrapIntoFormula: true);

        var symbol = (FamilySymbol)project.GetElement(Assert.Single(family.GetFamilySymbolIds()));
        // 450 mm must come back from internal units unchanged to 6 decimal places.
        Assert.Equal(450, UnitUtils.ConvertFromInternalUnits(symbol.LookupParameter("Default Elevation").AsDouble(), UnitTypeId.Millimeters), 6);
    }

    [Fact]
    public void ParameterTypeId_IsNullForParametersThatAreNotBuiltIn()
    {
        var app = new Application();
        var familyDoc = app.NewFamilyDocument(Path.Combine(app.FamilyTemplatePath, "Metric Generic Model.rft"));
        // The transaction is never committed, so disposing it rolls back the added parameter.
        using var t = new Transaction(familyDoc, "Add");
        t.Start();
        Assert.Null(CoreUtils.GetParameterTypeId(familyDoc.FamilyManager.AddParameter("Seat Width", GroupTypeId.General, SpecTypeId.Length, false)));
        Assert.Null(CoreUtils.GetParameterTypeId(new Parameter(new InternalDefinition("Finish", SpecTypeId.String.Text), StorageType.String)));
    }

    [Fact]
    public void TransformationMatrix_RoundTripsThroughItsArray()
    {
        // A 90° turn about Z with the translation (2, 3, 4). The array goes out and back through
        // the implicit conversions.
        var matrix = new TransformationMatrix(new double[] { 0, -1, 0, 2, 1, 0, 0, 3, 0, 0, 1, 4, 0, 0, 0, 1 });
        double[] array = matrix;
        TransformationMatrix back = array;
        Assert.Equal(matrix.ToArray(), back.ToArray());
        Assert.Equal(matrix.ZAngle, back.ZAngle);
    }

    [Fact]
    public void ABcdWithoutBcdJson_IsRefused()
    {
        var zip = MakeZip(("model.json", "{}"));
        // The constructor itself throws, before CreateFamily is ever called.
        var error = Assert.Throws<FileNotFoundException>(() => new FamilyGenerator(new Application(), zip, false, false));
        Assert.StartsWith("No bcd.json file found", error.Message);
    }

    [Fact]
    public void UnitMaps_NameAUnitOfEachSpec()
    {
        // The metric map gives Length in millimetres and the imperial map in feet. Every entry
        // must pair a spec with a unit valid for it.
        foreach (var (resource, length) in new[] { (Resources.measurableSpecsUnitsMetric_json, UnitTypeId.Millimeters), (Resources.measurableSpecsUnitsImperial_json, UnitTypeId.Feet) })
        {
            using var reader = new StreamReader(FileUtils.GetResStream(resource));
            var map = JObject.Parse(reader.ReadToEnd());
            Assert.Equal(length.TypeId, (string)map[SpecTypeId.Length.TypeId]);
            Assert.All(map.Properties(), p => Assert.True(UnitUtils.IsValidUnit(new ForgeTypeId(p.Name), new ForgeTypeId((string)p.Value)), p.Name));
        }
    }
}
