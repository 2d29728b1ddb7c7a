using Autodesk.Revit.UI;
using Autodesk.UI.Windows.WebOnDesktop.Controls;
using ProjectBrowser;

namespace MIDRevitAddin.Tests;

/// <summary>Revit's Project Browser add-in (003) as its page runs it: its observer of the document and its transmitter.</summary>
public sealed class ProjectBrowserPane : IDisposable
{
    public ProjectBrowserPane(UIApplication uiApp)
    {
        UIControlledApplication = new UIControlledApplication(uiApp);
        Observer.RegisterEventHandlers(UIControlledApplication);
        // The browser is set before the transmitter joins the shared dispatcher, so any event it
        // receives has somewhere to go.
        Transmitter.SetBrowser(Browser);
        EventDispatcher.Instance.AddObserver(Transmitter);
    }

    public UIControlledApplication UIControlledApplication { get; }
    public DocumentEventObserver Observer { get; } = new(EventDispatcher.Instance);
    public WebBrowserControl Browser { get; } = new();
    public DataTransmitter Transmitter { get; } = new();

    public void Dispose()
    {
        // Reverse order of the constructor; EventDispatcher.Instance outlives this pane.
        EventDispatcher.Instance.RemoveObserver(Transmitter);
        Observer.UnRegisterEventHandlers(UIControlledApplication);
    }
}
