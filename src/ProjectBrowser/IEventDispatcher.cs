/*
 * Contracts for dispatching events as untyped parameter arrays and for Guid-identified observers
 * that handle them.
 */
namespace ProjectBrowser
{
    public interface IEventDispatcher
    {
        void DispatchEvent(params object[] parameters);
    }

    public interface IEventObserver
    {
        System.Guid Id
        {
            get;
        }

        void HandleEvent(params object[] parameters);
    }
}
