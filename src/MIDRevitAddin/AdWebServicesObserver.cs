/*
 * Forwards Revit's web-services login and logout callbacks to two .NET events on one shared
 * instance; server-change and token-refresh callbacks are ignored.
 */
using System;
using Autodesk.Revit.SSONET;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using MID.AddIn.Common.Logger;

namespace MIDRevitAddin
{
    /// <summary>
    /// Singleton observer that raises events when the user logs in or out.
    /// </summary>
    internal class AdWebServicesObserver : IAdWebServicesObserver
    {
        private static AdWebServicesObserver m_Instance;

        public event EventHandler OnUserLoggedIn;
        public event EventHandler OnUserLoggedOut;

        private AdWebServicesObserver() { }

        public static AdWebServicesObserver GetInstance()
        {
            // Built on the first call only; later calls return the same object, so all subscribers
            // share its events.
            if (m_Instance == null)
                m_Instance = new AdWebServicesObserver();
            return m_Instance;
        }

        // IAdWebServicesObserver implementation
        public Guid GetId() => Guid.Empty;
        /// <summary>
        /// With no subscribers, nothing happens.
        /// </summary>
        public void LoggedIn() => OnUserLoggedIn?.Invoke(this, EventArgs.Empty);
        public void LoggedOut() => OnUserLoggedOut?.Invoke(this, EventArgs.Empty);
        public void ServerChanged() { }
        public void TokenRefreshed() { }
    }
}
