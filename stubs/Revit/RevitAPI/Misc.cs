// Stand-in for the Revit API (host program, not rebuilt): exceptions, attributes and the Mechanical namespace.
namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class ArgumentNullException : ArgumentException
    {
        public ArgumentNullException(string paramName) : base($"The input argument \"{paramName}\" of function is null.") { }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException() : base("Attempt to modify the model outside of transaction.") { }
    }

    public class InternalException : ApplicationException
    {
        public InternalException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.Attributes
{
    /// <summary>
    /// Only Manual exists here; Revit's enum also has ReadOnly.
    /// </summary>
    public enum TransactionMode { Manual }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TransactionAttribute : System.Attribute
    {
        /// <summary>
        /// The mode is dropped here, whereas Revit's attribute exposes it as Mode.
        /// </summary>
        public TransactionAttribute(TransactionMode mode) { }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    /// <summary> Holds the namespace that Block.cs imports; nothing of it is used. </summary>
    internal static class NamespaceHolder { }
}
