/*
 * Declares the message template parser contract, plus Serilog.Parsing enums for destructuring
 * hints and alignment direction.
 */
using Serilog.Events;

namespace Serilog.Core
{
    internal interface IMessageTemplateParser
    {
        MessageTemplate Parse(string messageTemplate);
    }
}

namespace Serilog.Parsing
{
    enum Destructuring
    {
        Default,
        Stringify,
        Destructure
    }

    enum AlignmentDirection
    {
        Left,
        Right
    }
}
