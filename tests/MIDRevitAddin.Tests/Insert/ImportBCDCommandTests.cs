using Autodesk.Revit.UI;
using MIDRevitAddin.UI;

namespace MIDRevitAddin.Tests.Insert;

/// <summary>The dev tools' Import BCD button: the picked BCD becomes a family (007) loaded into the project.</summary>
[Collection(RevitSessionCollection.Name)]
public class ImportBCDCommandTests : InsertSession
{
    [Fact]
    public void ImportBCD_GeneratesTheFamilyAndLoadsIt_ABcdWithoutBcdJsonLoadsNothing()
    {
        var bcd = Path.Combine(TempDir, "stool.zip");
        File.WriteAllBytes(bcd, LocalHttpServer.Zip(("bcd.json", """
            { "family": { "familyName": "Stool", "familyTypeName": "Type A", "familyTemplateName": "Generic Model.rft",
                          "categoryName": "Furniture", "unitSystem": "Metric", "parameters": [] },
              "geometries": [], "geometryAssets": {} }
            """)));

        // ImportBCD takes the path of the picked zip. This one holds only bcd.json with no
        // geometries, so the family comes from the family block alone.
        var family = ImportBCDCommand.ImportBCD(StandInHost.UIApplication, bcd);

        Assert.Equal(("Stool", "Furniture"), (family.Name, family.FamilyCategory.Name));
        Assert.Equal(family.Id, Assert.Single(Families).Id);

        // A zip without bcd.json throws FileNotFoundException and loads nothing, so the Stool
        // family stays the only one.
        var empty = Path.Combine(TempDir, "empty.zip");
        File.WriteAllBytes(empty, LocalHttpServer.Zip(("readme.txt", "no bcd")));
        Assert.Throws<FileNotFoundException>(() => ImportBCDCommand.ImportBCD(StandInHost.UIApplication, empty));
        Assert.Single(Families);
    }
}
