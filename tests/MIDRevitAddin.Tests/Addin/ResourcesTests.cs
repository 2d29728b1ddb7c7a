using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.UI;
using MIDRevitAddinCore.Common.Utils;

namespace MIDRevitAddin.Tests.Addin;

/// <summary>
/// Checks three things: the designer resources, the add-in manifest next to the test assembly, and
/// the schema lookup's version fallback.
/// </summary>
public class ResourcesTests
{
    [Fact]
    public void EveryDesignerString_IsEmbedded()
    {
        // Bitmaps and icons need System.Drawing.Common, which does not run here (even their PropertyType throws):
        // the strings only, which are the PascalCase properties (the images are named in lower case).
        var strings = typeof(MIDRevitAddin.Properties.Resources)
            .GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            .Where(p => char.IsUpper(p.Name[0]) && p.Name is not ("ResourceManager" or "Culture"))
            .ToList();

        // This pins the number of string resources, so adding or removing one means changing 63.
        Assert.Equal(63, strings.Count);
        // The cast throws on a property that is not a string, so the filter above must leave only
        // strings.
        Assert.All(strings, p => Assert.False(string.IsNullOrWhiteSpace((string)p.GetValue(null)), p.Name));
        Assert.Equal("Informed Design", MIDRevitAddin.Properties.Resources.RibbonTab);
    }

    [Fact]
    public void BuiltInParameterSchemas_ResolveEnumNamesWithAVersionFallback()
    {
        // The family tests resolve Part Type's names; this one falls back from -1.0.0 to the shipped -3.0.0.
        Assert.Equal(1, BuiltInParameterSchemaService.GetEnumValueAsInt("autodesk.revit.parameter:functionParam-1.0.0", "exterior"));
    }

    [Fact]
    public void Manifest_NamesExternalApplicationsThatExist()
    {
        // The manifest is read from the test output folder, so the .addin file has to be copied
        // there with the build.
        var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "MIDRevitAddin.addin"));
        var addIns = manifest.Root!.Elements("AddIn").ToList();

        // Assert.Equal compares the sequences item by item, so the order of the AddIn elements
        // matters too.
        Assert.Equal(new[] { "MIDRevitAddin.MidApplication", "ProjectBrowser.Application" },
            addIns.Select(a => (string)a.Element("FullClassName")));
        // Guid.Parse throws on a malformed id, and two add-ins sharing one id make the distinct
        // count 1.
        Assert.Equal(2, addIns.Select(a => Guid.Parse((string)a.Element("AddInId")!)).Distinct().Count());
        foreach (var addIn in addIns)
        {
            Assert.Equal("Application", (string)addIn.Attribute("Type"));
            Assert.False(string.IsNullOrEmpty((string)addIn.Element("VendorId")));
            // The Assembly path is taken relative to the output folder. With throwOnError, a class
            // that is missing throws instead of giving null.
            var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, (string)addIn.Element("Assembly")!));
            var type = assembly.GetType((string)addIn.Element("FullClassName")!, throwOnError: true)!;
            Assert.True(typeof(IExternalApplication).IsAssignableFrom(type), type.FullName);
        }
    }
}
