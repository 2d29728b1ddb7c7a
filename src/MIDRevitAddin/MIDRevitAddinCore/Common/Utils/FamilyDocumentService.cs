/*
 * Reads and changes Revit family documents through two static methods. One returns the family's
 * title, category name and parameter list, and gets the parameters from FamilyParameterService.
 * The other adds a named family type and then applies parameter updates through the same service.
 * Both reject a null document or one that is not a family document before doing any work.
 */
using Autodesk.Revit.DB;
using MIDRevitAddin.DTO;
using System;
using System.Linq;

namespace MIDRevitAddinCore.Common.Utils
{
    public static class FamilyDocumentService
    {
        /// <summary>
        /// Gets family document information including family name, category and parameters.
        /// </summary>
        /// <param name="document">The family document to extract information from</param>
        /// <returns>Family document data with its name, category and parameters</returns>
        /// <exception cref="ArgumentNullException">Thrown when document is null</exception>
        /// <exception cref="ArgumentException">Thrown when document is not a family document</exception>
        public static FamilyDocumentDto GetFamilyDocumentData(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (!document.IsFamilyDocument)
            {
                throw new ArgumentException("Document must be a family document", nameof(document));
            }
            // The document title serves as the family name. A missing owner family or category
            // gives an empty category rather than null.
            return new FamilyDocumentDto
            {
                FamilyName = document.Title,
                Category = document.OwnerFamily?.FamilyCategory?.Name ?? string.Empty,
                Parameters = FamilyParameterService.GetAllParameters(document),
            };
        }

        /// <summary>
        /// Creates a family type and then applies the given parameter values. All arguments are
        /// checked first, so the document is unchanged when any check fails. Revit requires an open
        /// transaction for NewType, so the caller must have one running.
        /// </summary>
        public static void CreateNewType(Document document, string typeName, FamilyParameterDto[] parameterUpdates)
        {
            if(document == null)
            {
                throw new ArgumentNullException("Document cannot be null");
            }
            if (!document.IsFamilyDocument)
            {
                throw new ArgumentException("Document must be a family document");
            }
            if (string.IsNullOrWhiteSpace(typeName))
            {
                throw new ArgumentNullException("Type name cannot be null or empty");
            }
            if (parameterUpdates == null || parameterUpdates.Length == 0)
            {
                throw new ArgumentNullException("Parameter updates cannot be null or empty");
            }

            var familyManager = document.FamilyManager;
            if(familyManager == null)
            {
                throw new InvalidOperationException("FamilyManager is null");
            }
            // NewType makes the new type the current type, and the updates run only after this
            // call, so the order decides which type is current when they are applied.
            familyManager.NewType(typeName);
            FamilyParameterService.UpdateParameters(document, parameterUpdates, null);
        }
    }
}
