// Stand-in for Revit's transactions: start/commit/rollback state on a stand-in document, no undo.
namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

    public partial class Transaction : IDisposable
    {
        private readonly Document m_document;
        private TransactionStatus m_status = TransactionStatus.Uninitialized;

        public Transaction(Document document) : this(document, string.Empty) { }
        public Transaction(Document document, string name) { m_document = document; Name = name; }

        public string Name { get; }

        public TransactionStatus Start()
        {
            if (m_status == TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already started.");
            // Several transactions may be open at once here, but Revit refuses to start a second.
            m_document.ActiveTransactions++;
            return m_status = TransactionStatus.Started;
        }

        /// <summary>
        /// The name is ignored here, whereas Revit's Start(name) renames the transaction.
        /// </summary>
        public TransactionStatus Start(string name) => Start();

        /// <summary>Rolled back, as Revit does, when the document's regeneration raises an error nobody resolves.</summary>
        public TransactionStatus Commit() => End(m_document.RegenerationFails ? TransactionStatus.RolledBack : TransactionStatus.Committed);
        public TransactionStatus RollBack() => End(TransactionStatus.RolledBack);
        public bool HasStarted() => m_status != TransactionStatus.Uninitialized;
        public bool HasEnded() => m_status == TransactionStatus.Committed || m_status == TransactionStatus.RolledBack;

        private TransactionStatus End(TransactionStatus status)
        {
            if (m_status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            m_document.ActiveTransactions--;
            return m_status = status;
        }

        public void Dispose()
        {
            if (m_status == TransactionStatus.Started)
                RollBack();
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}
