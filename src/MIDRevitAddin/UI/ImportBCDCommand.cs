using System.IO;
using Autodesk.BIMContent.Revit.Core;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MID.AddIn.Common.Logger;
using MIDRevitAddin.Properties;

namespace MIDRevitAddin.UI
{
    /// <summary>
    /// Dev tools Import BCD: turns a BCD package (zip with bcd.json) the user picks into a Revit family with the
    /// BCD-to-RFA generator and loads it into the active project.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ImportBCDCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var document = commandData.Application.ActiveUIDocument?.Document;
            if (document == null || document.IsFamilyDocument)
            {
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            var bcdFilePath = PickBcdFile();
            if (string.IsNullOrEmpty(bcdFilePath))
            {
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            return ImportBCD(commandData.Application, bcdFilePath) != null
                ? Autodesk.Revit.UI.Result.Succeeded
                : Autodesk.Revit.UI.Result.Failed;
        }

        /// <summary>Generates the family of the BCD and loads it into the active document; null when that fails.</summary>
        internal static Family ImportBCD(UIApplication uiApplication, string bcdFilePath)
        {
            Logger.Info($"Start ImportBCD, bcdFilePath: {bcdFilePath}");
            var app = MidApplication.Instance;
            string rfaFilePath;
            using (var generator = new FamilyGenerator(uiApplication.Application, bcdFilePath,
                       app?.WrapFamilyParametersInFormula ?? false, app?.EnableRefPlaneCreation ?? false))
            {
                rfaFilePath = generator.CreateFamily(null);
            }

            if (string.IsNullOrEmpty(rfaFilePath) || !File.Exists(rfaFilePath))
            {
                TaskDialog.Show(Resources.RibbonButtonDevToolsImportBCDText,
                    $"No family could be generated from {Path.GetFileName(bcdFilePath)}.");
                return null;
            }

            var document = uiApplication.ActiveUIDocument.Document;
            Family family;
            using (var transaction = new Transaction(document, "Import BCD"))
            {
                transaction.Start();
                if (!document.LoadFamily(rfaFilePath, out family))
                {
                    transaction.RollBack();
                    TaskDialog.Show(Resources.RibbonButtonDevToolsImportBCDText,
                        $"The family {Path.GetFileNameWithoutExtension(rfaFilePath)} could not be loaded; is it already in the project?");
                    return null;
                }

                transaction.Commit();
            }

            Logger.Info($"End ImportBCD, loaded family {family?.Name} from {rfaFilePath}");
            return family;
        }

        private static string PickBcdFile()
        {
            using var dialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = Resources.RibbonButtonDevToolsImportBCDText,
                Filter = "BCD package (*.zip)|*.zip|All files (*.*)|*.*",
                CheckFileExists = true
            };
            return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.FileName : null;
        }
    }
}
