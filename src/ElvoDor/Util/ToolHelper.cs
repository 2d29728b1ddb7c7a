/*
 * Runs a tool function on Revit's API thread and turns every outcome into a string, so failures
 * reach the MCP client as a JSON error instead of an exception.
 */
using System;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElvoDor.Util
{
    internal static class ToolHelper
    {
        public static string ExecuteHelper(Func<UIApplication, string> func, int timeoutMs = 30000) 
        {
            if (func == null)
                return CreateErrorJsonResponse("Error: not yet supported");
            
            try
            {
                var task = ApiUtils.EnsureApiContext(func);
                // This line blocks the current thread. A faulted task throws AggregateException
                // here. For example, when no handler is free, the result becomes "Error: Failed to
                // raise external event. All event handlers may be busy."
                if (task.Wait(timeoutMs))
                    return task.Result;
                
                return CreateErrorJsonResponse($"Error: Operation timed out after {timeoutMs}ms");
            }
            catch (AggregateException aggEx)
            {
                var innerEx = aggEx.InnerException ?? aggEx;
                return CreateErrorJsonResponse($"Error: {innerEx.Message}");
            }
            catch (TimeoutException tex)
            {
                return CreateErrorJsonResponse($"Error: {tex.Message}");
            }
            catch (Exception ex)
            {
                return CreateErrorJsonResponse($"Error: {ex.Message}");
            }
        }

        public static string CreateErrorJsonResponse(string errorMessage)
        {
            // Every error has the shape {"error":true,"message":...,"data":[]}, with an empty data
            // array.
            var errorResponse = new JObject
            {
                ["error"] = true,
                ["message"] = errorMessage,
                ["data"] = new JArray()
            };

            return JsonConvert.SerializeObject(errorResponse);
        }
    }
}
