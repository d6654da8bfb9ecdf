/*
 * Command-line entry point. With no arguments it prints usage and with one it prints a hint.
 * Otherwise it parses the first argument as definition and the second as source, ignoring the
 * rest, and prints success or the ParserException message; other exceptions propagate.
 */
using System;

namespace EBNF_Parser
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
                Console.Write(EBNFParser.Usage);
            else if (args.Length == 1)
                Console.Write(EBNFParser.Error);
            else
            {
                EBNFParser parser = new EBNFParser();
                try
                {
                    parser.Parse(args[0], args[1]);
                    Console.Write(EBNFParser.Correct, args[1]);
                }
                catch (ParserException e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }
    }
}
