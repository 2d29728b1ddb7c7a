/*
 * Two external event handlers move family-parameter work onto Revit's API thread and return
 * results through TaskCompletionSource objects. Each is primed with SetParameters and then raised;
 * Execute checks that the active document is a family document before calling the Core parameter
 * service. The update handler writes values inside a committed transaction and completes with
 * true. The read handler runs the service inside a transaction it always rolls back, and completes
 * with a camelCase JSON string. Errors are logged and passed to the completion source as
 * exceptions.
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
    /// External event handler for updating family parameters.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class UpdateFamilyParametersExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Optional completion source; when it is null, results and errors are only logged.
        /// </summary>
        private TaskCompletionSource<bool> m_taskCompletionSource;
        private string m_parametersJson;
        private string m_typeName;

        /// <summary>
        /// The argument order differs from the create handler: JSON first, then the type name. Call
        /// this before raising the event.
        /// </summary>
        public void SetParameters(string parametersJson, string typeName, TaskCompletionSource<bool> tcs)
        {
            m_parametersJson = parametersJson;
            m_typeName = typeName;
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

                // If the JSON is "null" or an empty array, the update counts as success without
                // opening a transaction, so the caller still receives true.
                if (parameters == null || parameters.Length == 0)
                {
                    Logger.Info("UpdateFamilyParameters - No parameters to update");
                    m_taskCompletionSource?.TrySetResult(true);
                    return;
                }

                using (var transaction = new Transaction(document, "Update Family Parameters"))
                {
                    try
                    {
                        transaction.Start();

                        // Update parameters using the Core service        
                        FamilyParameterService.UpdateParameters(document, parameters, m_typeName);

                        // Revit rolls the changes back when their regeneration raises errors
                        if (transaction.Commit() == TransactionStatus.Committed)
                            m_taskCompletionSource?.TrySetResult(true);
                        else
                            m_taskCompletionSource?.TrySetException(new InvalidOperationException("The family parameter changes were rolled back."));
                    }
                    catch
                    {
                        // Discard partial edits, then rethrow so the outer catch logs the error
                        // and faults the completion source.
                        transaction.RollBack();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in UpdateFamilyParametersExternalEventHandler", ex);
                m_taskCompletionSource?.TrySetException(ex);
            }
        }

        public string GetName()
        {
            return "UpdateFamilyParametersExternalEventHandler";
        }
    }

    /// <summary>
    /// External event handler for getting all family types with parameters.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class GetAllFamilyTypesWithParametersExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Completes with serialized JSON text rather than objects, so the caller receives a plain
        /// string.
        /// </summary>
        private TaskCompletionSource<string> m_taskCompletionSource;
        private string[] m_parameterNames;

        /// <summary>
        /// Names of the parameters to read. Set them before raising the event.
        /// </summary>
        public void SetParameters(string[] parameterNames, TaskCompletionSource<string> tcs)
        {
            m_parameterNames = parameterNames;
            m_taskCompletionSource = tcs;
        }

        public void Execute(UIApplication uiApp)
        {
            try
            {
                // Unlike the other handlers, this one also tolerates a null uiApp, which ends in
                // the "No active document found." exception.
                var document = uiApp?.ActiveUIDocument?.Document;
                if (document == null)
                {
                    throw new InvalidOperationException("No active document found.");
                }

                if (!document.IsFamilyDocument)
                {
                    throw new InvalidOperationException("Active document is not a family document.");
                }

                // When no names are requested, it completes at once with the empty JSON array "[]"
                // and never opens a transaction.
                if (m_parameterNames == null || m_parameterNames.Length == 0)
                {
                    Logger.Info("GetAllFamilyTypesWithParameters - No parameter names provided");
                    m_taskCompletionSource?.TrySetResult("[]");
                    return;
                }

                // The open transaction allows document changes during the read, and the rollback
                // below discards all of them, leaving the document as it was.
                using (var transaction = new Transaction(document, "Get All Family Types With Parameters"))
                {
                    try
                    {
                        transaction.Start();

                        // Get all family types with parameters using the Core service
                        var result = FamilyParameterService.GetAllFamilyTypesWithParameters(document, m_parameterNames);
                        
                        // The camel-case resolver lowers the first letter of each property name,
                        // so a property named TypeName is written as typeName.
                        var jsonResult = JsonConvert.SerializeObject(result, new JsonSerializerSettings
                        {
                            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                        });

                        // Serialization runs before the rollback, so the JSON holds the values
                        // read while the transaction was open.
                        transaction.RollBack();

                        m_taskCompletionSource?.TrySetResult(jsonResult);
                    }
                    catch
                    {
                        // Reached when reading or serialization throws; the exception then goes to
                        // the outer catch.
                        transaction.RollBack();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in GetAllFamilyTypesWithParametersExternalEventHandler", ex);
                m_taskCompletionSource?.TrySetException(ex);
            }
        }

        public string GetName()
        {
            return "GetAllFamilyTypesWithParametersExternalEventHandler";
        }
    }
}
