// Stand-in for SSONET's sign-in observer interface (Autodesk.Revit.SSONET.IAdWebServicesObserver).
namespace Autodesk.Revit.SSONET
{
    public interface IAdWebServicesObserver
    {
        void LoggedIn();
    }
}
