using Autodesk.Http;
using System;
using System.Threading.Tasks;

namespace Autodesk.InformedDesign.Client;
/// <summary>
/// Options for 3-Legged Authentication.
/// </summary>
public class InformedDesignThreeLeggedOptions : InformedDesignSharedOptions
{
    /// <summary>
    /// Desktop OAuth 2.0 token provider. To enable DCTA support.
    /// </summary>
    public Func<CancellationToken, Task<string>>? DesktopTokenProvider { get; set; }

    /// <summary>
    /// Desktop OAuth 2.0 token invalidator. To enable DCTA support.
    /// </summary>
    public Action? DesktopTokenInvalidate { get; set; }
}
/// <summary>
/// Options for 2-Legged Authentication.
/// </summary>
public class InformedDesignTwoLeggedOptions : InformedDesignSharedOptions
{
    /// <summary>
    /// The configuration for the OAuth2 authentication.
    /// </summary>
    public PipelineOptions? OAuth2Options { get; set; }
}
