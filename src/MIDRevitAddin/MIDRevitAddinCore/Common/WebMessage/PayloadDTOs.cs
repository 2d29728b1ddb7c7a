/*
 * Typed shapes for the payloads of specific web messages. Their JsonProperty names match the
 * camel-case field names in the JSON.
 */
using Autodesk.Revit.UI;

using Newtonsoft.Json;


namespace MIDRevitAddinCore.Common.WebMessage
{
    #region FindInProjectBrowser

    /// <summary>
    /// The category, family name and family type name are read from the message's JSON fields of
    /// the same names.
    /// </summary>
    class FindInProjectBrowserPayload
    {
        [JsonProperty("category")]
        public string Category { get; set; }
        [JsonProperty("familyName")]
        public string FamilyName { get; set; }
        [JsonProperty("familyTypeName")]
        public string FamilyTypeName { get; set; }
    }
    #endregion
    #region  GetAllInstanceData
    class GetAllInstanceDataPayload
    {
        [JsonProperty("refresh")]
        public bool Refresh { get; set; }
    }
    #endregion
    #region GetBIMProperties
    class GetBIMPropertiesPayload
    {
        [JsonProperty("releaseId")]
        public string ReleaseId { get; set; }

        [JsonProperty("signedUrl")]
        public string SignedUrl { get; set; }
    }
    #endregion
}
