/*
 * Lets code on any thread run a function against the Revit API. The function is wrapped in a
 * worker and handed to the shared pool of external event handlers. The caller gets back a Task
 * that completes when Revit invokes the handler, carrying the function's result or its exception.
 * If no handler accepts the request, the Task is faulted at once.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.UI;

namespace ElvoDor.Util
{
    public static class ApiUtils
    {
        /// <summary>
        /// A static method to safely execute API methods from other threads.
        /// </summary>
        /// <typeparam name="T">returning type</typeparam>
        /// <param name="funcToRun"></param>        
        /// <returns></returns>
        public static Task<T> EnsureApiContext<T>(Func<UIApplication, T> funcToRun)
        {
            if (funcToRun == null) throw new ArgumentNullException(nameof(funcToRun));
            var tcs = new TaskCompletionSource<T>();
            var worker = new ApiContextWorker<T>(tcs, funcToRun);

            // This returns false when all three pooled handlers are busy or when Revit does not
            // accept the raise. In that case the worker never runs, so the task must be faulted
            // here, or the caller would wait on it until it times out.
            var isExecuted = ExternalEventsManager.Instance.Execute(worker);

            if (!isExecuted)
            {
                tcs.SetException(new InvalidOperationException(
                    "Failed to raise external event. All event handlers may be busy."));
            }

            return tcs.Task;
        }

        /// <summary>
        /// A static method to safely execute API methods (actions) from other threads.
        /// </summary>
        public static Task EnsureApiContext(Action<UIApplication> actionToRun)
        {
            if (actionToRun == null) throw new ArgumentNullException(nameof(actionToRun));
            // Reuses the generic path with object as T. The null result is hidden behind the
            // non-generic Task type.
            return EnsureApiContext<object>(uiApp =>
            {
                actionToRun(uiApp);
                return null;
            });
        }

        private class ApiContextWorker<T> : IExternalEventWorker
        {
            private readonly Func<UIApplication, T> m_funcToRun;
            private readonly TaskCompletionSource<T> m_taskCompletionSource;

            public ApiContextWorker(TaskCompletionSource<T> taskCompletionSource, Func<UIApplication, T> funcToRun)
            {
                m_taskCompletionSource = taskCompletionSource;
                m_funcToRun = funcToRun;
            }

            public void Execute(UIApplication revitApp)
            {
                try
                {
                    var result = m_funcToRun(revitApp);
                    m_taskCompletionSource.SetResult(result);
                }
                catch (Exception exception)
                {
                    // Catching here hands the exception to the waiting caller through the task, so
                    // it does not escape into ExternalEventHandler.Execute.
                    m_taskCompletionSource.SetException(exception);
                }
            }

            /// <summary>
            /// For this generic class the name comes out as "ApiContextWorker`1", whatever T is.
            /// </summary>
            public string GetName() => GetType().Name;
        }
    }
}
