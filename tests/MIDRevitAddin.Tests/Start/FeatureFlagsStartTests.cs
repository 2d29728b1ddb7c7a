using System.Reflection;
using MID.AddIn.Common.FeatureFlags;

namespace MIDRevitAddin.Tests.Start;

/// <summary>
/// Changes an environment variable and creates a MidApplication, both process-wide.
/// </summary>
[Collection(RevitSessionCollection.Name)]
public class FeatureFlagsStartTests
{
    [Fact]
    public void ConnectingFeatureFlags_AppliesTheFlagsFileToTheAddinsSwitches()
    {
        // A unique name per run keeps runs from sharing a file.
        var flagsFile = Path.Combine(Path.GetTempPath(), $"flags-{Guid.NewGuid():N}.json");
        File.WriteAllText(flagsFile, """{ "wrapFamilyParametersInFormula": true, "enableRefPlaneCreation": true }""");
        var previous = Environment.GetEnvironmentVariable(FeatureFlagsService.FlagsFileVariable);
        Environment.SetEnvironmentVariable(FeatureFlagsService.FlagsFileVariable, flagsFile);
        var midApplication = new MidApplication();
        try
        {
            // OnStartup's flags step; it ends by creating the dock panes, which are WPF (not here).
            try
            {
                Invoke(midApplication, "ConnectFeatureFlagsService");
            }
            catch (TargetInvocationException)
            {
            }

            Assert.True(midApplication.WrapFamilyParametersInFormula);
            Assert.True(midApplication.EnableRefPlaneCreation);
            Assert.False(midApplication.ConvertAllGeometryToFreeForm); // not in the file: the add-in's default

            // An edit read while the file is still empty is picked up by the next change event.
            File.WriteAllText(flagsFile, "");
            // Gives the empty write its own change event before the full content is written.
            Thread.Sleep(500);
            File.WriteAllText(flagsFile, """{ "wrapFamilyParametersInFormula": true, "enableRefPlaneCreation": false }""");
            // Polls up to 50 × 100 ms = 5 s for the watcher to apply the change, stopping early
            // once it has.
            for (var i = 0; i < 50 && midApplication.EnableRefPlaneCreation; i++) Thread.Sleep(100);
            Assert.False(midApplication.EnableRefPlaneCreation);
        }
        finally
        {
            // Runs even when an assertion fails, so the watcher stops before the file is deleted.
            Invoke(midApplication, "DisconnectFeatureFlagsService");
            Environment.SetEnvironmentVariable(FeatureFlagsService.FlagsFileVariable, previous);
            File.Delete(flagsFile);
        }
    }

    /// <summary>
    /// The methods are non-public; their exceptions arrive wrapped in TargetInvocationException.
    /// </summary>
    private static void Invoke(MidApplication midApplication, string method) =>
        typeof(MidApplication).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(midApplication, null);
}
