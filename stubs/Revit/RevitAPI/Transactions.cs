// Stand-in for the Revit API (host program, not rebuilt): transactions, transaction groups and failure handling.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }

    public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack, WaitForUserInput }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    /// <summary> A failure posted to a document. The severity and text come straight from the host (stand-in form). </summary>
    public class FailureMessage
    {
        public FailureMessage(FailureSeverity severity, string descriptionText)
        {
            Severity = severity;
            DescriptionText = descriptionText;
        }

        internal FailureSeverity Severity { get; }
        internal string DescriptionText { get; }
    }

    public class FailureMessageAccessor
    {
        internal FailureMessageAccessor(FailureMessage message) { Message = message; }

        internal FailureMessage Message { get; }

        public FailureSeverity GetSeverity() => Message.Severity;
        public string GetDescriptionText() => Message.DescriptionText;
    }

    public class FailuresAccessor
    {
        private readonly List<FailureMessage> _failures;

        internal FailuresAccessor(List<FailureMessage> failures) { _failures = failures; }

        public IList<FailureMessageAccessor> GetFailureMessages() =>
            _failures.Select(f => new FailureMessageAccessor(f)).ToList();

        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure.GetSeverity() != FailureSeverity.Warning)
                throw new Exceptions.ArgumentException("The failure is not a warning.");
            _failures.Remove(failure.Message);
        }
    }

    public class FailureHandlingOptions
    {
        internal FailureHandlingOptions() { }

        internal IFailuresPreprocessor Preprocessor { get; private set; }

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }

        /// <summary> Mini warnings and clearing after roll-back concern Revit's UI only. </summary>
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
            _document.PostedFailures.Clear();
            return _status = TransactionStatus.Started;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => _options;

        /// <summary>
        /// Posted failures go to the preprocessor; the transaction rolls back when it asks so or when
        /// errors remain (nobody would resolve them); remaining warnings are printed as Revit shows them.
        /// </summary>
        public TransactionStatus Commit(FailureHandlingOptions options)
        {
            if (_status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            var failures = _document.PostedFailures;
            bool rollBack = failures.Count > 0 && options.Preprocessor != null
                && options.Preprocessor.PreprocessFailures(new FailuresAccessor(failures)) == FailureProcessingResult.ProceedWithRollBack;
            rollBack |= failures.Any(f => f.Severity > FailureSeverity.Warning);
            foreach (var warning in failures.Where(f => f.Severity == FailureSeverity.Warning))
                Console.WriteLine($"[Revit] Предупреждение: {warning.DescriptionText}");
            failures.Clear();
            _document.OpenTransaction = null;
            if (!rollBack)
                return _status = TransactionStatus.Committed;
            _document.Restore(_snapshot);
            return _status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (_status != TransactionStatus.Started)
                return;
            _document.PostedFailures.Clear();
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
