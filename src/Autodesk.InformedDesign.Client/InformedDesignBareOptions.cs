using Autodesk.Http;
using Autodesk.Http.CircuitBreaker;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Pipeline;

namespace Autodesk.InformedDesign.Client;

/// <summary>
/// Base Options for InformedDesign Usage
/// </summary>
public class InformedDesignBareOptions
{
	/// <summary>
	/// The configuration for the rest client. Cannot be null.
	/// </summary>
	public RestClientOptions RestClientOptions { get; set; }

	/// <summary>
	/// The function to execute to create the needed steps for a new instance of <see cref="IInformedDesignClient"/>.<br/>
	/// You may explicitly use these steps in the application when not using the DI/Container method.
	/// </summary>
	public IRestClientPipelineBuilder Builder { get; set; }
}
