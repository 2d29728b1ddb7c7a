// Stand-in for SSONET's sign-in observer interface (Autodesk.Revit.SSONET.IAdWebServicesObserver).
namespace Autodesk.Revit.SSONET
{
    public interface IAdWebServicesObserver
    {
        Guid GetId();
        void LoggedIn();
        void LoggedOut();
        void ServerChanged();
        void TokenRefreshed();
    }
}
