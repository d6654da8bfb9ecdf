/*
 * Runs the EP program's Main with given arguments and checks what it prints for no arguments, one
 * argument, a fitting source, and a broken source or definition.
 */
using System.IO;
using Xunit;

namespace EBNF_Parser.Tests
{
    // The jobs, through the EP program's own Main.
    public class ProgramTests
    {
        /// <summary>
        /// Console.Out is swapped for a StringWriter while Main runs and restored in finally, so a
        /// throwing Main does not leave the console redirected; args is wrapped in an object array
        /// so it arrives as Main's single parameter.
        /// </summary>
        static string Run(params string[] args)
        {
            var output = new StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                typeof(EBNFParser).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                System.Console.SetOut(console);
            }
            return output.ToString();
        }

        const string Greeting = "Greeting = \"Hello\" \\32 Name \\33 .\nName = <'a'-'z'> .\n";

        [Fact]
        public void NoArgumentsPrintsUsage()
        {
            Assert.Contains("Usage: EP deffile sourcefile", Run());
        }

        [Fact]
        public void OneArgumentPrintsHint()
        {
            Assert.StartsWith("Need DefFile and SourceFile!", Run("x.def"));
        }

        [Fact]
        public void FittingSourceIsCorrect()
        {
            var (def, src) = Files.Write(Greeting, "Hello world!");
            Assert.Equal($"File '{src}' is correct!\n", Run(def, src));
        }

        [Fact]
        public void BrokenSourceTellsByte()
        {
            // 'W' is at offset 6 and falls outside Name's 'a'-'z' range, so the reported byte is
            // 6.
            var (def, src) = Files.Write(Greeting, "Hello World!");
            Assert.Equal("Error in SourceFile:\nSyntax-Error! Byte: 6\n", Run(def, src));
        }

        [Fact]
        public void BrokenDefinitionTellsReason()
        {
            var (def, src) = Files.Write("Greeting = \"Hello\" Name .\n", "Hello");
            Assert.Equal("Error in DefinitionFile:\nUndefined NonTerminal 'Name'!\n", Run(def, src));
        }
    }
}
