// Stand-in for the Revit API (host program, not rebuilt): transactions, transaction groups and failure handling.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

    public enum FailureSeverity { Warning, Error, DocumentCorruption }

    public enum FailureProcessingResult { Continue, ProceedWithRollBack }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureMessageAccessor
    {
        private readonly FailureSeverity _severity;
        private readonly string _descriptionText;

        internal FailureMessageAccessor(FailureSeverity severity, string descriptionText)
        {
            _severity = severity;
            _descriptionText = descriptionText;
        }

        public FailureSeverity GetSeverity() => _severity;
        public string GetDescriptionText() => _descriptionText;
    }

    /// <summary> The failures of a committing transaction; the stand-in's documents post none, so none reach a preprocessor. </summary>
    public class FailuresAccessor
    {
        private readonly List<FailureMessageAccessor> _failures;

        internal FailuresAccessor(List<FailureMessageAccessor> failures) { _failures = failures; }

        public IList<FailureMessageAccessor> GetFailureMessages() => _failures.ToList();

        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure.GetSeverity() != FailureSeverity.Warning)
                throw new Exceptions.ArgumentException("The failure is not a warning.");
            _failures.Remove(failure);
        }
    }

    /// <summary> Nothing posts failures in the stand-in, so the options are taken and not used. </summary>
    public class FailureHandlingOptions
    {
        internal FailureHandlingOptions() { }

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) => this;
        public FailureHandlingOptions SetDelayedMiniWarnings(bool value) => this;
        public FailureHandlingOptions SetClearAfterRollback(bool value) => this;
    }

    /// <summary> Changes of a document are made inside a started transaction and undone on roll-back. </summary>
    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private readonly FailureHandlingOptions _options = new FailureHandlingOptions();
        private Document.Snapshot _snapshot;
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        /// <summary>
        /// The name is dropped here, whereas Revit shows a transaction's name in its Undo list.
        /// </summary>
        public Transaction(Document document, string name)
        {
            _document = document;
        }

        public TransactionStatus Start()
        {
            if (_document.OpenTransaction != null)
                throw new Exceptions.InvalidOperationException("Starting a new transaction is not permitted: another transaction is already started.");
            _snapshot = _document.TakeSnapshot();
            _document.OpenTransaction = this;
            return _status = TransactionStatus.Started;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => _options;

        /// <summary>
        /// This never returns RolledBack here. In Revit, failure processing during Commit can roll
        /// the transaction back, and Commit then returns RolledBack.
        /// </summary>
        public TransactionStatus Commit(FailureHandlingOptions options)
        {
            if (_status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            _document.OpenTransaction = null;
            return _status = TransactionStatus.Committed;
        }

        public void Dispose()
        {
            if (_status != TransactionStatus.Started)
                return;
            _document.OpenTransaction = null;
            _document.Restore(_snapshot);
            _status = TransactionStatus.RolledBack;
        }
    }

    /// <summary> Groups transactions; Assimilate keeps their changes, disposing an open group undoes them. </summary>
    public class TransactionGroup : IDisposable
    {
        private readonly Document _document;
        private Document.Snapshot _snapshot;
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        public TransactionGroup(Document document, string name)
        {
            _document = document;
        }

        public TransactionStatus Start()
        {
            if (_document.OpenTransaction != null)
                throw new Exceptions.InvalidOperationException("A transaction group cannot start inside a transaction.");
            _snapshot = _document.TakeSnapshot();
            _document.OpenGroups++;
            return _status = TransactionStatus.Started;
        }

        /// <summary>
        /// The changes simply stay in the document here. Revit also merges the group's transactions
        /// into a single Undo item.
        /// </summary>
        public TransactionStatus Assimilate()
        {
            if (_status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction group has not been started.");
            _document.OpenGroups--;
            return _status = TransactionStatus.Committed;
        }

        public void Dispose()
        {
            if (_status != TransactionStatus.Started)
                return;
            _document.OpenGroups--;
            _document.Restore(_snapshot);
            _status = TransactionStatus.RolledBack;
        }
    }
}
