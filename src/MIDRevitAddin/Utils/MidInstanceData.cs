/*
 * Captures the MID metadata of one Revit family instance in a JSON-ready object. The constructor
 * reads the "MID/" parameters of the instance's type (Symbol), along with names from the type, its
 * category chain and its level. Any string field whose parameter is missing stays null.
 * GetJsonString checks the required identifiers through IsValid, then serializes only the opted-in
 * properties with camel-cased names, or returns null. Most setters are private, so values come
 * from the constructor, but callers can overwrite FamilyName, Category, ReleaseFamilyName,
 * FamilyTypeName and LevelName before serializing.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace MIDRevitAddin.Utils
{
    /// <summary>
    /// OptIn means only members marked JsonProperty are written, so IsMidInstance, which has no
    /// attribute, drives validation but never appears in the JSON.
    /// </summary>
    [JsonObject( MemberSerialization.OptIn)]
    public class MidInstanceData
    {
        [JsonProperty]
        public  string ElementId { get; private set; }
        [JsonProperty]
        public  string TenancyId { get; private set; }
        [JsonProperty]
        public  string ContentId { get; private set; }
        [JsonProperty]
        public  string VariantId { get; private set; }
        /// <summary>
        /// True only when the type's MID/isMIDElement integer parameter equals 1; a missing
        /// parameter yields null, and null == 1 is false.
        /// </summary>
        public  bool IsMidInstance { get; private set; }
        [JsonProperty]
        public  string ModelState { get; private set; }
        [JsonProperty]
        public  int ReleaseNumber { get; private set; }
        [JsonProperty]
        public  string FamilyName { get; set; }
        [JsonProperty]
        public  string FolderUrn { get; private set; }
        [JsonProperty]
        public  string TargetTenancyId { get; private set; }
        [JsonProperty]
        public  string AccessType { get; private set; }
        [JsonProperty]
        public  string AccessId { get; private set; }
        [JsonProperty]
        public  string PublisherAccessType { get; private set; }
        [JsonProperty]
        public  string PublisherAccessId { get; private set; }

        [JsonProperty]
        public string ProductId { get; private set; }
        [JsonProperty]
        public string ReleaseId { get; private set; }
        [JsonProperty]
        public string VariantCreationDate { get; private set; }

        [JsonProperty]
        public string ReleaseCreationDate { get; private set; }

        [JsonProperty]
        public string ProductName { get; private set; }

        [JsonProperty]
        public string AssemblyName { get; private set; }

        [JsonProperty]
        public string AuthoringApp { get; private set; }

        [JsonProperty]
        public string AuthoringAppVersion { get; private set; }

        [JsonProperty]
        public string RevitVersion { get; private set; }

        /// <summary>
        /// The lower-case name is kept as it stands, so the camel-case resolver leaves it as
        /// isConfigurable, and it holds the parameter's value string rather than a bool.
        /// </summary>
        [JsonProperty]
        public string isConfigurable { get; private set; }

        [JsonProperty]
        public string Representation { get; private set; }

        [JsonProperty]
        public string InputsBase64Encoded { get; private set; }

        [JsonProperty]
        public string Thumbnail { get; private set; }

        [JsonProperty]
        public int MetadataVersion { get; private set; }
        [JsonProperty]
        public string Category { get; set; }
        [JsonProperty]
        public string RootCategory { get; private set; }
        [JsonProperty]
        public string ReleaseFamilyName { get; set; }
        [JsonProperty]
        public string FamilyTypeName { get; set; }
        [JsonProperty]
        public string LevelName { get; set; }
        [JsonProperty]
        public string PublisherName { get; private set; }
        [JsonProperty]
        public string Behavior { get; private set; }

        /// <summary>
        /// Only a FamilyInstance is accepted; any other element raises ArgumentException. Nearly
        /// every value is read from the instance's type, so instances sharing a type report the
        /// same MID data, while ElementId and LevelName come from the instance itself.
        /// </summary>
        public  MidInstanceData(Element element)
        {
            if (element is FamilyInstance fi)
            {
                ElementId = element.Id.ToString();
                IsMidInstance = fi.Symbol.LookupParameter("MID/isMIDElement")?.AsInteger() == 1;
                VariantId = fi.Symbol.LookupParameter("MID/variantId")?.AsValueString();
                ContentId = fi.Symbol.LookupParameter("MID/contentId")?.AsValueString();
                TenancyId = fi.Symbol.LookupParameter("MID/tenancyId")?.AsValueString();
                ModelState = fi.Symbol.LookupParameter("MID/modelState")?.AsValueString();
                // MID/release wins when both parameters exist; when neither exists the release
                // number is -1. For example, a type with only MID/releaseNumber set to 3 gives 3.
                ReleaseNumber = fi.Symbol.LookupParameter("MID/release")?.AsInteger() ?? fi.Symbol.LookupParameter("MID/releaseNumber")?.AsInteger() ?? -1;
                FamilyName = fi.Symbol.FamilyName;
                Category = fi.Symbol.Category.Name;
                // Category keeps the type's own category name, while RootCategory keeps the name
                // at the top of that category's Parent chain.
                RootCategory = GetRootCategory(fi.Symbol.Category);
                FolderUrn = fi.Symbol.LookupParameter("MID/folderUrn")?.AsValueString();
                TargetTenancyId = fi.Symbol.LookupParameter("MID/targetTenancyId")?.AsValueString();
                FamilyTypeName = fi.Name;
                AccessType = fi.Symbol.LookupParameter("MID/accessType")?.AsValueString();
                AccessId = fi.Symbol.LookupParameter("MID/accessId")?.AsValueString();
                PublisherAccessType = fi.Symbol.LookupParameter("MID/publisherAccessType")?.AsValueString();
                PublisherAccessId = fi.Symbol.LookupParameter("MID/publisherAccessId")?.AsValueString();
                ProductId = fi.Symbol.LookupParameter("MID/productId")?.AsValueString();
                ReleaseId = fi.Symbol.LookupParameter("MID/releaseId")?.AsValueString();
                VariantCreationDate = fi.Symbol.LookupParameter("MID/variantCreationDate")?.AsValueString();
                ReleaseCreationDate = fi.Symbol.LookupParameter("MID/releaseCreationDate")?.AsValueString();
                ProductName = fi.Symbol.LookupParameter("MID/productName")?.AsValueString();
                AssemblyName = fi.Symbol.LookupParameter("MID/assemblyName")?.AsValueString();
                AuthoringApp = fi.Symbol.LookupParameter("MID/authoringApp")?.AsValueString();
                AuthoringAppVersion = fi.Symbol.LookupParameter("MID/authoringAppVersion")?.AsValueString();
                RevitVersion = fi.Symbol.LookupParameter("MID/revitVersion")?.AsValueString();
                isConfigurable = fi.Symbol.LookupParameter("MID/isConfigurable")?.AsValueString();
                Representation = fi.Symbol.LookupParameter("MID/representation")?.AsValueString();
                // Falls back to MID/inputParameters when the type has no MID/inputsBase64Encoded
                // parameter.
                InputsBase64Encoded = fi.Symbol.LookupParameter("MID/inputsBase64Encoded")?.AsValueString() ?? fi.Symbol.LookupParameter("MID/inputParameters")?.AsValueString();
                Thumbnail = fi.Symbol.LookupParameter("MID/thumbnail")?.AsValueString();
                // Defaults to 1 when the type has no MID/metadataVersion parameter.
                MetadataVersion = fi.Symbol.LookupParameter("MID/metadataVersion")?.AsInteger() ?? 1;
                PublisherName = fi.Symbol.LookupParameter("MID/publisherName")?.AsValueString();
                Behavior = fi.Symbol.LookupParameter("MID/behavior")?.AsValueString();
                // When the instance's level id does not resolve to a Level element, the pattern
                // match fails and LevelName is null.
                LevelName = fi.Document.GetElement(fi.LevelId) is Level level ? level.Name : null;
            }
            else
            {
                throw new ArgumentException("Cannot initialize MidInstanceData as the passed element is not of a family instance type.");
            }
        }

        /// <summary>
        /// Returns null instead of throwing when IsValid fails, so every caller must handle a null
        /// result. The camel-case resolver turns names such as ElementId into elementId in the
        /// output.
        /// </summary>
        public  string GetJsonString()
        {
            if (IsValid())
            {
                return JsonConvert.SerializeObject(this, new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                });
            }
            return null;
        }

        /// <summary>
        /// Requires the MID flag, a non-empty VariantId, at least one non-empty value among
        /// ContentId and ProductId, and at least one among TenancyId and AccessId. Example: flag
        /// true, ProductId "p", AccessId "a", VariantId "v", with ContentId and TenancyId null,
        /// gives true.
        /// </summary>
        private  bool IsValid()
        {
            if (IsMidInstance
                && (!string.IsNullOrEmpty(ContentId)
                || !string.IsNullOrEmpty(ProductId))
                && (!string.IsNullOrEmpty(TenancyId)
                || !string.IsNullOrEmpty(AccessId))
                && !string.IsNullOrEmpty(VariantId))
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// Follows Parent links until none is left and returns the last name reached. A top-level
        /// category returns its own name, a subcategory under a top-level one returns the parent's
        /// name, and a null category returns an empty string.
        /// </summary>
        private  string GetRootCategory(Category category)
        {
            if (category == null)
            {
                return string.Empty;
            }
            var parentCategory = category.Parent;
            var ancestorCategoryName = category.Name;
            while (parentCategory != null)
            {
                ancestorCategoryName = parentCategory.Name;
                parentCategory = parentCategory.Parent;

            }
            return ancestorCategoryName;
        }
    }
}
