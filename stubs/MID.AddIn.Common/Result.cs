// Stand-in for MID.AddIn.Common.Result<T> (MID.AddIn.Common library): a value or an error message.
namespace MID.AddIn.Common
{
    public class Result<T>
    {
        public Result(T value) : this(value, null)
        {
        }

        public Result(T value, string errorMessage)
        {
            Value = value;
            ErrorMessage = errorMessage;
        }

        public T Value { get; }

        public string ErrorMessage { get; }
    }
}
