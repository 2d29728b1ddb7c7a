/*
 * Holds publisher and access identifiers, product, release and variant details, authoring app
 * data, inputs, behavior and category, session and cloud-model fields, and supplier data in one
 * flat object with no logic. Unset values keep their defaults: null strings, zero ints and false
 * flags.
 */
namespace MID.RevitAddin.Common.DTO
{
    public class InsertRFAMetadataV2
    {
        public int MetadataVersion { get; set; }
        public string AccessType { get; set; }
        public string AccessId { get; set; }
        public string PublisherAccessType { get; set; }
        public string PublisherAccessId { get; set; }
        public string PublisherName { get; set; }
        public string ProductId { get; set; }
        public string ReleaseId { get; set; }
        public string VariantId { get; set; }
        public string ProductName { get; set; }
        public int ReleaseNumber { get; set; }
        /// <summary>
        /// Both creation dates are plain strings, and nothing here parses or checks their format.
        /// </summary>
        public string ReleaseCreationDate { get; set; }
        public string VariantCreationDate { get; set; }
        public string AssemblyName { get; set; }
        public string AuthoringApp { get; set; }
        public string AuthoringAppVersion { get; set; }
        public bool IsConfigurable { get; set; }
        public string Representation { get; set; }
        /// <summary>
        /// This is kept as a string, and nothing here encodes or decodes it.
        /// </summary>
        public string InputsBase64Encoded { get; set; }
        public string Thumbnail { get; set; }
        public string FamilyName { get; set; }
        public string Behavior { get; set; }
        public string Category { get; set; }
        public string SignedUrl { get; set; }
        public string SessionId { get; set; }
        public string SelectedAccountId { get; set; }
        public string AccRegion { get; set; }
        public string VariantName { get; set; }
        /// <summary>
        /// This count is a separate int with no enforced link to InputsBase64Encoded, so the two
        /// can disagree.
        /// </summary>
        public int NumberOfInputs { get; set; }
        public bool UseLocalRfaGeneration { get; set; }
        public bool HasRules { get; set; }
        public bool HasInputRules { get; set; }
        public string DesignerCompanyName { get; set; }
        public bool IsModelInCloud { get; set; }
        public string CloudModelUrn { get; set; }
        public string RevitProjectId { get; set; }
        public bool IsSampleProject { get; set; }
        public string BehaviorType { get; set; }
        public string PublishDestinationType { get; set; }
        public string SupplierId { get; set; }
        public string SupplierName { get; set; }
        public string AccessKey { get; set; }
        public string AccessValue { get; set; }
    }
}
