using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using MID.AddIn.Common.Logger;
using MIDRevitAddinCore.Common.Utils;

namespace MIDRevitAddin
{
    /// <summary>
    ///     The current parameter values of a family loaded in a document, as read by <see cref="FamilyTypeInfoScanner" />.
    /// </summary>
    public class FamilyTypeInfo
    {
        public string familyName { get; set; }

        /// <summary>Parameter name to its value (as the family's current type shows it).</summary>
        public Dictionary<string, string> parameter { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    ///     Reads the parameter values of a loaded family, to prefill the Replace window with them.
    /// </summary>
    public class FamilyTypeInfoScanner
    {
        public FamilyTypeInfo getFamilyParameterValues(Document doc, string familyName)
        {
            var info = new FamilyTypeInfo { familyName = familyName };
            if (doc == null || string.IsNullOrEmpty(familyName))
            {
                return info;
            }

            var family = new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>()
                .FirstOrDefault(f => f.Name == familyName);
            if (family == null)
            {
                Logger.Info($"getFamilyParameterValues: family '{familyName}' is not loaded in the document");
                return info;
            }

            Document familyDoc = null;
            try
            {
                familyDoc = doc.EditFamily(family);
                foreach (var parameter in FamilyParameterService.GetAllParameters(familyDoc))
                {
                    info.parameter[parameter.Name] = parameter.Value;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error reading the parameter values of family '{familyName}'", ex);
            }
            finally
            {
                familyDoc?.Close(false);
            }

            return info;
        }
    }
}
