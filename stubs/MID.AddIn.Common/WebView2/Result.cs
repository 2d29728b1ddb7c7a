// Stand-in for MID.AddIn.Common.WebView2.Result (MID.AddIn.Common library): the untyped result handed to the web page
// through the WebView2 host object, and ToResult() turning a Result<T> into it.
using System.Runtime.InteropServices;

namespace MID.AddIn.Common.WebView2
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Result
    {
        public Result(object value) : this(value, null)
        {
        }

        public Result(object value, string errorMessage)
        {
            Value = value;
            ErrorMessage = errorMessage;
        }

        public object Value { get; }

        public string ErrorMessage { get; }
    }

    public static class ResultExtensions
    {
        public static Result ToResult<T>(this Result<T> result)
        {
            return result == null ? null : new Result(result.Value, result.ErrorMessage);
        }
    }
}
