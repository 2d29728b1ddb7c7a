using Autodesk.Revit.DB;
using Newtonsoft.Json;

namespace MIDRevitAddin
{
    /// <summary>
    ///     What the web app is told about one family instance of the document (GetAllFamilyInstances).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FamilyInstanceData
    {
        [JsonProperty]
        public string ElementId { get; private set; }

        [JsonProperty]
        public string UniqueId { get; private set; }

        [JsonProperty]
        public string FamilyName { get; private set; }

        [JsonProperty]
        public string FamilyTypeName { get; private set; }

        [JsonProperty]
        public string Category { get; private set; }

        [JsonProperty]
        public string LevelName { get; private set; }

        [JsonProperty]
        public bool IsMidInstance { get; private set; }

        public FamilyInstanceData(Element element)
        {
            ElementId = element.Id.ToString();
            UniqueId = element.UniqueId;
            Category = element.Category?.Name;
            FamilyTypeName = element.Name;
            if (element is FamilyInstance familyInstance)
            {
                FamilyName = familyInstance.Symbol?.FamilyName;
                FamilyTypeName = familyInstance.Symbol?.Name ?? element.Name;
                IsMidInstance = familyInstance.Symbol?.LookupParameter("MID/isMIDElement")?.AsInteger() == 1;
                LevelName = element.Document?.GetElement(familyInstance.LevelId) is Level level ? level.Name : null;
            }
        }
    }
}
