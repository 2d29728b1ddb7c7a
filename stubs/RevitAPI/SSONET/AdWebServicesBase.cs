// Stand-in for Revit's sign-in service (SSONET's Autodesk.Revit.AdWebServicesBase): no Autodesk account here.
// The session starts signed out; AdWebServicesBaseUI.Login() signs in the local user. Local settings (environment):
//   SSONET_USER_ID       the signed-in user's id (default: the OS user name)
//   SSONET_ACCESS_TOKEN  the OAuth2 access token handed out (default: a new random token at each sign-in)
//   SSONET_STAGING       "1" or "true": the user is on the staging server (default: production)
using Autodesk.Revit.SSONET;

namespace Autodesk.Revit
{
    public class AdWebServicesBase
    {
        private static readonly AdWebServicesBase s_instance = new AdWebServicesBase();
        private readonly List<IAdWebServicesObserver> m_observers = new List<IAdWebServicesObserver>();
        private string m_userId;
        private string m_accessToken;

        private AdWebServicesBase() { }

        public static AdWebServicesBase GetInstance() => s_instance;

        public bool IsLoggedIn() => m_userId != null;

        /// <summary>The signed-in user's id; empty when signed out.</summary>
        public string GetUserId() => m_userId ?? string.Empty;

        /// <summary>The signed-in user's OAuth2 access token; empty when signed out.</summary>
        public string GetOAuth2AccessToken() => m_accessToken ?? string.Empty;

        public bool IsUsingStagingServer() =>
            Environment.GetEnvironmentVariable("SSONET_STAGING") is string staging && (staging == "1" || staging.Equals("true", StringComparison.OrdinalIgnoreCase));

        public void AddObserver(IAdWebServicesObserver observer)
        {
            lock (m_observers) m_observers.Add(observer);
        }

        /// <summary>Signs in the local user and tells the observers.</summary>
        internal void SignIn()
        {
            m_userId = Environment.GetEnvironmentVariable("SSONET_USER_ID") is { Length: > 0 } id ? id : Environment.UserName;
            m_accessToken = Environment.GetEnvironmentVariable("SSONET_ACCESS_TOKEN") is { Length: > 0 } token ? token : Guid.NewGuid().ToString("N");
            List<IAdWebServicesObserver> observers;
            lock (m_observers) observers = m_observers.ToList();
            foreach (var observer in observers)
                observer.LoggedIn();
        }
    }
}
