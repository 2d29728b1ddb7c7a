using Autodesk.Extensions;
using Autodesk.Http.Fluent.Implementation;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;

namespace Autodesk.InformedDesign.Client.ExceptionHandling;
/// <summary>
/// This is the base InformedDesign exception.<br />
/// It uses a more generic <see cref="InformedDesignError" /> object to type the exception information to help uniquely identify this Exception as one created by the InformedDesignClient, 
/// and to prevent any strange issues with having objects with the same names or the names of the exceptions that came from other services (or that this service will create) from colliding with namespaces.<br />
/// Messages are handled using this type of exception when the exception marshaller is unable to resolve what type needs to represent the error.
/// </summary>
[Serializable]
public abstract class BaseInformedDesignException : FluentRestException
{
	/// <inheritdoc />
	protected BaseInformedDesignException(HttpResponseMessage response, string message) : base(response, message)
	{
	}

	/// <inheritdoc />
	protected BaseInformedDesignException(HttpResponseMessage response, string message, Exception innerException) : base(response, message, innerException)
	{
	}

	/// <inheritdoc />
	protected BaseInformedDesignException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
		Check.IsNotNull(info,nameof(info));
	}

	/// <inheritdoc />
	protected BaseInformedDesignException(HttpResponseMessage response, string message, string errorSummary) : base(response, message, errorSummary)
	{
	}

	/// <inheritdoc />
	[Obsolete("GetObjectData method is obsolete due to SYSLIB0051.", DiagnosticId = "SYSLIB0051")]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		// Rejects a null info before the base writes to it.
		Check.IsNotNull(info,nameof(info));
		base.GetObjectData(info, context);
	}
}

/// <summary>
/// The InformedDesign exception carrying the typed <see cref="InformedDesignError"/> returned by the service.
/// </summary>
[Serializable]
public class InformedDesignException : BaseInformedDesignException
{
	/// <summary>
	/// Creates the exception from a typed error.
	/// </summary>
	/// <param name="error">The error returned by the service.</param>
	/// <param name="response">The http response.</param>
	public InformedDesignException(InformedDesignError? error, HttpResponseMessage response) : base(response, error?.ToString(), error?.Error)
	{
		// Message and error summary were taken from error. A null error leaves them and this
		// property null.
		InformedDesignError = error;
	}

	/// <inheritdoc />
	public InformedDesignException(HttpResponseMessage response, string message) : base(response, message)
	{
		// No typed error when built from a plain message.
		InformedDesignError = null;
	}

	/// <inheritdoc />
	public InformedDesignException(HttpResponseMessage response, string message, Exception innerException) : base(response, message, innerException)
	{
		InformedDesignError = null;
	}

	/// <inheritdoc />
	protected InformedDesignException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
		// Reads the key GetObjectData writes. Both use nameof(InformedDesignError), so renaming
		// the property changes the key and data serialized earlier no longer matches.
		InformedDesignError = (InformedDesignError?)info.GetValue(nameof(InformedDesignError), typeof(InformedDesignError));
	}

	/// <inheritdoc />
	[Obsolete("GetObjectData method is obsolete due to SYSLIB0051.", DiagnosticId = "SYSLIB0051")]
	public override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		// Stored before the base data. The value may be null.
		info.AddValue(nameof(InformedDesignError), InformedDesignError);
		base.GetObjectData(info, context);
	}

	/// <summary>
	/// The typed error returned by the service, if any.
	/// </summary>
	public InformedDesignError? InformedDesignError { get; }
}
