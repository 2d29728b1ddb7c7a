// Stand-in for SSONET's sign-in dialog service (Autodesk.Revit.SSONET.AdWebServicesBaseUI): no dialog;
// Login() signs in the local user (see AdWebServicesBase for the local settings).
namespace Autodesk.Revit.SSONET
{
    public class AdWebServicesBaseUI
    {
        private static readonly AdWebServicesBaseUI s_instance = new AdWebServicesBaseUI();

        private AdWebServicesBaseUI() { }

        public static AdWebServicesBaseUI GetInstance() => s_instance;

        public bool IsLoggedIn() => AdWebServicesBase.GetInstance().IsLoggedIn();

        /// <summary>Signs in (if not yet signed in); true when a user is signed in afterwards.</summary>
        public bool Login()
        {
            if (!IsLoggedIn())
                AdWebServicesBase.GetInstance().SignIn();
            return IsLoggedIn();
        }
    }
}
