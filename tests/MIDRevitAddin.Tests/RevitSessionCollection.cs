namespace MIDRevitAddin.Tests;

/// <summary>Tests that share process-wide state (the Revit stand-in's session and idle queue,
/// MidApplication.Instance, the cache folder setting) run one at a time in this collection.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class RevitSessionCollection
{
    /// <summary>
    /// DisableParallelization also keeps this collection from running alongside any other
    /// collection.
    /// </summary>
    public const string Name = "Revit session";
}
