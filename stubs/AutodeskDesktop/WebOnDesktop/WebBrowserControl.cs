// Stand-in for Autodesk.UI.Windows.WebOnDesktop(.Controls): the web-on-desktop browser control (a Chromium browser
// as a WPF control). There is no browser here: it records the address, the host objects and the posted web messages,
// and raises its initialization and frame-loaded events when an address is set. What it shows in a WPF panel is a blank
// Border with its background; the WPF element is made on first use (and converts implicitly to UIElement), so the
// control's own members (PostWebMessage, host objects) work where WPF can't run.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Autodesk.UI.Windows.WebOnDesktop
{
    public enum BrowserImplementation { ChromiumBrowser = 0 }

    public class IsBrowerInitializedChangedEventArgs : EventArgs
    {
        public IsBrowerInitializedChangedEventArgs(bool isBrowserInitialized) { IsBrowserInitialized = isBrowserInitialized; }
        public bool IsBrowserInitialized { get; }
        public IDictionary<string, string> ToAdpDataset() => new Dictionary<string, string> { ["IsBrowserInitialized"] = IsBrowserInitialized.ToString() };
    }

    public class BrowserInitializationFailedArgs : EventArgs
    {
        public BrowserInitializationFailedArgs(string reason) { Reason = reason; }
        public string Reason { get; }
        public IDictionary<string, string> ToAdpDataset() => new Dictionary<string, string> { ["BrowserInitializationFailed"] = Reason };
    }
}

namespace Autodesk.UI.Windows.WebOnDesktop.Controls
{
    public class RegisterHostObjectsEventArgs : EventArgs
    {
        internal Dictionary<string, object> HostObjects { get; } = new Dictionary<string, object>();
        public void RegisterHostObject(string name, object host) => HostObjects[name] = host;
    }

    public class FrameLoadedEventArgs : EventArgs
    {
        public FrameLoadedEventArgs(bool isMainFrame, bool success) { IsMainFrame = isMainFrame; Success = success; }
        public bool IsMainFrame { get; }
        public bool Success { get; }
    }

    public class WebBrowserControl
    {
        private string m_address;
        private bool m_initialized;
        private Border m_host;

        /// <summary>The WPF element standing in for the browser's window.</summary>
        private Border Host => m_host ??= new Border();

        public static implicit operator UIElement(WebBrowserControl control) => control?.Host;

        public string Name { get => Host.Name; set => Host.Name = value; }
        public string Uid { get => Host.Uid; set => Host.Uid = value; }
        public bool AllowDrop { get => Host.AllowDrop; set => Host.AllowDrop = value; }
        public HorizontalAlignment HorizontalAlignment { get => Host.HorizontalAlignment; set => Host.HorizontalAlignment = value; }
        public VerticalAlignment VerticalAlignment { get => Host.VerticalAlignment; set => Host.VerticalAlignment = value; }
        public Brush Background { get => Host.Background; set => Host.Background = value; }
        public Dispatcher Dispatcher => Host.Dispatcher;
        public event SizeChangedEventHandler SizeChanged { add => Host.SizeChanged += value; remove => Host.SizeChanged -= value; }

        public static BrowserImplementation Implementation { get; set; } = BrowserImplementation.ChromiumBrowser;

        public bool EnableDomElementEvents { get; set; } = true;

        /// <summary>The objects the page can call by name.</summary>
        public IReadOnlyDictionary<string, object> HostObjects { get; private set; } = new Dictionary<string, object>();

        /// <summary>The web messages posted to the page, oldest first.</summary>
        public List<string> PostedWebMessages { get; } = new List<string>();

        public event EventHandler<RegisterHostObjectsEventArgs> RegisterHostObjects;
        public event EventHandler<IsBrowerInitializedChangedEventArgs> IsBrowserInitializedChanged;
        public event EventHandler<BrowserInitializationFailedArgs> BrowserInitializationFailed;
        public event EventHandler<FrameLoadedEventArgs> FrameLoaded;

        /// <summary>Setting it navigates: the first time, the browser starts and asks for its host objects.</summary>
        public string Address
        {
            get => m_address;
            set
            {
                m_address = value;
                if (!m_initialized)
                {
                    m_initialized = true;
                    var args = new RegisterHostObjectsEventArgs();
                    RegisterHostObjects?.Invoke(this, args);
                    HostObjects = args.HostObjects;
                    IsBrowserInitializedChanged?.Invoke(this, new IsBrowerInitializedChangedEventArgs(true));
                }
                FrameLoaded?.Invoke(this, new FrameLoadedEventArgs(true, System.IO.File.Exists(value)));
            }
        }

        public void PostWebMessage(string message) => PostedWebMessages.Add(message);

        public void UpdateWindowPos() { }
    }
}
