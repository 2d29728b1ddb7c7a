using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json;

namespace MIDRevitAddin
{
    /// <summary>
    ///     What the web app is told about a family loaded in the document (GetFamilyByName): its category and types.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FamilyData
    {
        [JsonProperty]
        public string FamilyId { get; private set; }

        [JsonProperty]
        public string FamilyName { get; private set; }

        [JsonProperty]
        public string Category { get; private set; }

        [JsonProperty]
        public List<string> FamilyTypeNames { get; private set; }

        [JsonProperty]
        public bool IsMidFamily { get; private set; }

        public FamilyData(Family family)
        {
            FamilyId = family.Id.ToString();
            FamilyName = family.Name;
            Category = family.FamilyCategory?.Name;
            var symbols = family.GetFamilySymbolIds()
                .Select(id => family.Document.GetElement(id))
                .OfType<FamilySymbol>()
                .ToList();
            FamilyTypeNames = symbols.Select(symbol => symbol.Name).OrderBy(name => name).ToList();
            IsMidFamily = symbols.Any(symbol => symbol.LookupParameter("MID/isMIDElement")?.AsInteger() == 1);
        }
    }
}
