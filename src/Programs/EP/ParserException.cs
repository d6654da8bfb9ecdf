/*
 * Carries a finished error message from the parser, which Program prints.
 */
using System;

namespace EBNF_Parser
{
    class ParserException : Exception
    {
        public ParserException(string message)
            :base(message)
        { }
    }
}
