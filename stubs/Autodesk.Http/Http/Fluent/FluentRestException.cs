// Replacement for Autodesk.Http.Fluent.Implementation: FluentRestException (a failed call's exception) and IExceptionMarshaller.
using System.Runtime.Serialization;

namespace Autodesk.Http.Fluent.Implementation;

/// <summary>Turns a failed response into the exception to throw.</summary>
public interface IExceptionMarshaller
{
	Task<FluentRestException> GetException(HttpResponseMessage http);
}

[Serializable]
public class FluentRestException : Exception
{
	public FluentRestException(HttpResponseMessage response, string message) : base(message)
	{
	}

	public FluentRestException(HttpResponseMessage response, string message, Exception innerException) : base(message, innerException)
	{
	}

	// errorSummary: the service's own short error text (nothing reads it back here).
	public FluentRestException(HttpResponseMessage response, string message, string errorSummary) : base(message)
	{
	}

	protected FluentRestException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}
}
