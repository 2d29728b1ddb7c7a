using System;
using Newtonsoft.Json;

namespace Autodesk.InformedDesign.Client.ExceptionHandling;

/// <summary>
/// The base error type using unique names for the service to prevent issues with namespaces and type naming collisions with response errors from the design optimization service.
/// </summary>
[Serializable]
public class InformedDesignError
{
	/// <summary>
	/// This is part of the raw response from InformedDesign directly.
	/// </summary>
	[JsonProperty("error")]
	public string? Error { get; set; }

	/// <inheritdoc cref="object.ToString"/>
	public override string ToString()
	{
		// Error may be null, in which case the text ends right after the prefix with nothing
		// following it.
		return $"InformedDesign Error: {Error}";
	}
}
