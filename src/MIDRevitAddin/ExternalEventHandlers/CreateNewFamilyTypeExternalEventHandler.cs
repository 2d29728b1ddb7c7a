/*
 * Creates a new family type on Revit's API thread and reports the outcome through a
 * TaskCompletionSource. A caller stores the type name, the parameter JSON and the completion
 * source with SetParameters, then raises the external event. Revit later calls Execute, which
 * checks the active document, deserializes the parameters and creates the type inside one
 * transaction. Every failure path ends in the completion source as an exception.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MID.AddIn.Common.Logger;
using MIDRevitAddin.DTO;
using MIDRevitAddinCore.Common.Utils;
using Newtonsoft.Json;

namespace MIDRevitAddin.ExternalEventHandlers
{
    /// <summary>
    /// External event handler for creating a new family type.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CreateNewFamilyTypeExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Completion source supplied by the caller. It may be null, in which case the outcome is
        /// only logged.
        /// </summary>
        private TaskCompletionSource<bool> m_taskCompletionSource;
        private string m_typeName;
        private string m_parametersJson;

        /// <summary>
        /// Call this before the event is raised, because Execute reads only these fields; a later
        /// call overwrites the values of an earlier one.
        /// </summary>
        public void SetParameters(string typeName, string parametersJson, TaskCompletionSource<bool> tcs)
        {
            m_typeName = typeName;
            m_parametersJson = parametersJson;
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

                // Deserialize parameters
                var parameters = JsonConvert.DeserializeObject<FamilyParameterDto[]>(m_parametersJson);

                // Deserialization happens before the transaction, so malformed JSON fails before
                // any change is started. A null or empty array is passed on to the service
                // unchanged, unlike in the update handler.
                using (var transaction = new Transaction(document, "Create New Family Type"))
                {
                    try
                    {
                        transaction.Start();

                        // Create new family type using the Core service
                        FamilyDocumentService.CreateNewType(document, m_typeName, parameters);

                        // Revit rolls the changes back when their regeneration raises errors
                        if (transaction.Commit() == TransactionStatus.Committed)
                            m_taskCompletionSource?.TrySetResult(true);
                        else
                            m_taskCompletionSource?.TrySetException(new InvalidOperationException("The new family type was rolled back."));
                    }
                    catch
                    {
                        // Undo the partial changes before the exception moves to the outer catch,
                        // which logs it and faults the completion source.
                        transaction.RollBack();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in CreateNewFamilyTypeExternalEventHandler", ex);
                m_taskCompletionSource?.TrySetException(ex);
            }
        }

        public string GetName()
        {
            return "CreateNewFamilyTypeExternalEventHandler";
        }
    }
}
