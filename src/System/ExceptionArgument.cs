/*
 * Names three arguments, task, source and state, as enum members.
 */
namespace System
{
    internal enum ExceptionArgument
    {
        task,
        source,
        state
    }
}
