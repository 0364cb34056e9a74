using System.Diagnostics;

namespace System.Diagnostics
{
    /// <summary>
    /// Unset is 0, so a default status means neither Ok nor Error.
    /// </summary>
    internal enum ActivityStatusCode
    {
        // The default value.
        Unset = 0,

        // The operation has been validated by an Application developer or Operator to have
        // completed successfully.
        Ok = 1,

        // The operation contains an error.
        Error = 2
    }
}
