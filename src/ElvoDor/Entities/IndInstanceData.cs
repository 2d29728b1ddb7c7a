using System;
using Autodesk.Revit.DB;

namespace ElvoDor.Entities
{
    /// <summary>
    /// The Informed Design data of a placed instance: the MID/* parameters of its family type
    /// (the same parameters MIDRevitAddin.Utils.MidInstanceData reads).
    /// </summary>
    public class IndInstanceData
    {
        public string ElementId { get; private set; }
        public string TenancyId { get; private set; }
        public string ContentId { get; private set; }
        public string VariantId { get; private set; }
        public int ReleaseNumber { get; private set; }
        public string FamilyName { get; private set; }
        public string FolderUrn { get; private set; }
        public string TargetTenancyId { get; private set; }
        public string AccessType { get; private set; }
        public string AccessId { get; private set; }
        public string PublisherAccessType { get; private set; }
        public string PublisherAccessId { get; private set; }
        public string ProductId { get; private set; }
        public string ReleaseId { get; private set; }
        public string ProductName { get; private set; }
        public string Representation { get; private set; }
        public string InputsBase64Encoded { get; private set; }

        public IndInstanceData(Element element)
        {
            // Only family instances have a type carrying these parameters. Any other element
            // throws ArgumentException.
            if (element is not FamilyInstance fi)
            {
                throw new ArgumentException("Cannot initialize IndInstanceData as the passed element is not of a family instance type.");
            }

            // All MID values come from the family type, so every instance of one type reports the
            // same data. Only ElementId is per instance.
            FamilySymbol symbol = fi.Symbol;
            ElementId = element.Id.ToString();
            // A missing parameter yields null rather than an exception.
            TenancyId = symbol.LookupParameter("MID/tenancyId")?.AsValueString();
            ContentId = symbol.LookupParameter("MID/contentId")?.AsValueString();
            VariantId = symbol.LookupParameter("MID/variantId")?.AsValueString();
            // MID/release wins over MID/releaseNumber, and -1 means neither parameter exists.
            ReleaseNumber = symbol.LookupParameter("MID/release")?.AsInteger() ?? symbol.LookupParameter("MID/releaseNumber")?.AsInteger() ?? -1;
            FamilyName = symbol.FamilyName;
            FolderUrn = symbol.LookupParameter("MID/folderUrn")?.AsValueString();
            TargetTenancyId = symbol.LookupParameter("MID/targetTenancyId")?.AsValueString();
            AccessType = symbol.LookupParameter("MID/accessType")?.AsValueString();
            AccessId = symbol.LookupParameter("MID/accessId")?.AsValueString();
            PublisherAccessType = symbol.LookupParameter("MID/publisherAccessType")?.AsValueString();
            PublisherAccessId = symbol.LookupParameter("MID/publisherAccessId")?.AsValueString();
            ProductId = symbol.LookupParameter("MID/productId")?.AsValueString();
            ReleaseId = symbol.LookupParameter("MID/releaseId")?.AsValueString();
            ProductName = symbol.LookupParameter("MID/productName")?.AsValueString();
            Representation = symbol.LookupParameter("MID/representation")?.AsValueString();
            // MID/inputParameters is read only when MID/inputsBase64Encoded gives null.
            InputsBase64Encoded = symbol.LookupParameter("MID/inputsBase64Encoded")?.AsValueString()
                ?? symbol.LookupParameter("MID/inputParameters")?.AsValueString();
        }
    }
}
