/*
 * Writes a family rules JSON string into the active family document on Revit's API thread.
 * SetParameters stores the JSON and a completion source. Execute checks for an open family
 * document, stores the string through FamilyRulesStorage in one transaction and completes with
 * true, or logs the error and passes any exception to the completion source.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MID.AddIn.Common.Logger;
using MIDRevitAddin.Utils;

namespace MIDRevitAddin.ExternalEventHandlers
{
    /// <summary>
    /// External event handler for writing family rules data to the family document.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class WriteFamilyRulesDataExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// May be null, in which case outcomes are only logged.
        /// </summary>
        private TaskCompletionSource<bool> m_taskCompletionSource;
        private string m_familyRulesJson;

        /// <summary>
        /// Call this before the event is raised, because Execute reads only what was stored here.
        /// </summary>
        public void SetParameters(string familyRulesJson, TaskCompletionSource<bool> tcs)
        {
            m_familyRulesJson = familyRulesJson;
            m_taskCompletionSource = tcs;
        }

        public void Execute(UIApplication uiApp)
        {
            try
            {
                var document = uiApp.ActiveUIDocument?.Document;
                if (document == null)
                {
                    throw new InvalidOperationException("No active document found.");
                }

                if (!document.IsFamilyDocument)
                {
                    throw new InvalidOperationException("Active document is not a family document.");
                }

                using (var transaction = new Transaction(document, "Write Family Rules Data"))
                {
                    try
                    {
                        transaction.Start();

                        // Write the family rules JSON string to the family document
                        FamilyRulesStorage.WriteFamilyRulesData(document, m_familyRulesJson);

                        transaction.Commit();

                        // Reached only when neither the write nor Commit threw.
                        m_taskCompletionSource?.TrySetResult(true);
                    }
                    catch
                    {
                        // Undo the write before the exception goes to the outer catch.
                        transaction.RollBack();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in WriteFamilyRulesDataExternalEventHandler", ex);
                m_taskCompletionSource?.TrySetException(ex);
            }
        }

        public string GetName()
        {
            return "WriteFamilyRulesDataExternalEventHandler";
        }
    }
}
