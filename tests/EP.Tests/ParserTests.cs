/*
 * Checks the definition notation and the parser's error messages. Each case writes its definition
 * and source to fresh temp files and runs EBNFParser.Parse on them. The Parse helper reduces each
 * run to one string, either "correct" or the exception message, so every row compares a single
 * expected string.
 */
using Xunit;

namespace EBNF_Parser.Tests
{
    // The notation and error messages, through EBNFParser.Parse.
    public class ParserTests
    {
        /// <summary>
        /// Record.Exception catches whatever Parse throws, and Assert.IsType then fails the test
        /// unless it is a ParserException, so only parser errors become messages to compare.
        /// </summary>
        static string Parse(string definition, string source)
        {
            var (def, src) = Files.Write(definition, source);
            var e = Record.Exception(() => new EBNFParser().Parse(def, src));
            return e == null ? "correct" : Assert.IsType<ParserException>(e).Message;
        }

        /// <summary>
        /// Source syntax errors end with the offset of the failing byte, counted from zero: for
        /// "xwz" against x [y] z, 'w' sits at byte 1.
        /// </summary>
        const string SyntaxError = "Error in SourceFile:\nSyntax-Error! Byte: ";

        /// <summary>
        /// Each row pairs a definition and source with the expected outcome; with {"a"} "a" and
        /// source "aaa", the repetition takes all three bytes and the last "a" fails at byte 3, the
        /// end of input.
        /// </summary>
        [Theory]
        [InlineData("S = \"ab\" .", "ab", "correct")]
        [InlineData("S = \"ab\" .", "ax", SyntaxError + "0")]
        [InlineData("S = 'x' .", "x", "correct")]
        [InlineData("S = 'x' .", "y", SyntaxError + "0")]
        [InlineData("S = \\65 \\10 .", "A\n", "correct")]
        [InlineData("S = \\65 .", "B", SyntaxError + "0")]
        [InlineData("S = 'a'-'c' .", "b", "correct")]
        [InlineData("S = 'a'-'c' .", "d", SyntaxError + "0")]
        [InlineData("S = \\48-\\57 .", "5", "correct")]
        [InlineData("S = \\48-\\57 .", "a", SyntaxError + "0")]
        // '|' joins only the terms beside it: a (b|c) d
        [InlineData("S = \"a\" \"b\" | \"c\" \"d\" .", "acd", "correct")]
        [InlineData("S = \"a\" \"b\" | \"c\" \"d\" .", "cd", SyntaxError + "0")]
        [InlineData("S = (\"a\" \"b\") | (\"c\" \"d\") .", "cd", "correct")]
        [InlineData("S = (\"a\" \"b\") | (\"c\" \"d\") .", "ad", SyntaxError + "0")]
        [InlineData("S = \"x\" [\"y\"] \"z\" .", "xyz", "correct")]
        [InlineData("S = \"x\" [\"y\"] \"z\" .", "xz", "correct")]
        [InlineData("S = \"x\" [\"y\"] \"z\" .", "xwz", SyntaxError + "1")]
        [InlineData("S = {\"a\"} \"b\" .", "aaab", "correct")]
        // { } never gives one back
        [InlineData("S = {\"a\"} \"a\" .", "aaa", SyntaxError + "3")]
        [InlineData("S = <\"ab\"> .", "abab", "correct")]
        [InlineData("S = <\"ab\"> \"c\" .", "c", SyntaxError + "0")]
        // a rule that calls another, and one that calls itself
        [InlineData("S = \"<\" L \">\" .\nL = { \"(\" L \")\" } .", "<(()())>", "correct")]
        [InlineData("S = \"<\" L \">\" .\nL = { \"(\" L \")\" } .", "<(()>", SyntaxError + "1")]
        public void Notation(string definition, string source, string expected)
        {
            Assert.Equal(expected, Parse(definition, source));
        }

        /// <summary>
        /// With &lt;"ab"&gt; and source "aba", matching stops after "ab" at byte 2, and the
        /// leftover "a" gives the longer-than-definition message; a quoted 'ab' is rejected because
        /// the single-quote form holds one character.
        /// </summary>
        [Theory]
        [InlineData("S = <\"ab\"> .", "aba", "Error in SourceFile:\nSourceFile longer than Definition! Byte: 2")]
        [InlineData("S = 5 .", "a", "Error in DefinitionFile:\nSyntax-Error in 'S'-Definition!")]
        [InlineData("S = \"a\" .\nno rule", "a", "Error in DefinitionFile:\nSyntax-Error in ''-Definition!")]
        [InlineData("S = (\"a\" .", "a", "Error in DefinitionFile:\n')' expected!")]
        [InlineData("S = {\"a\" .", "b", "Error in DefinitionFile:\n'}' expected!")]
        [InlineData("S = 'ab' .", "a", "Error in DefinitionFile:\n''' expected!")]
        [InlineData("S = \"abc .", "a", "Error in DefinitionFile:\nUnterminated String in 'S'!")]
        public void Errors(string definition, string source, string expected)
        {
            Assert.Equal(expected, Parse(definition, source));
        }

        [Fact]
        public void FilesThatCannotBeOpened()
        {
            // The temp folder holds only x.def and x.txt, so adding ".none" gives paths that do
            // not exist, and each message quotes the path exactly as passed.
            var (def, src) = Files.Write("S = \"a\" .", "a");
            var e = Assert.Throws<ParserException>(() => new EBNFParser().Parse(def, src + ".none"));
            Assert.Equal($"Error in SourceFile:\nCouldn't open SourceFile '{src}.none'!", e.Message);
            e = Assert.Throws<ParserException>(() => new EBNFParser().Parse(def + ".none", src));
            Assert.Equal($"Error in DefinitionFile:\nCouldn't open DefFile '{def}.none'!", e.Message);
        }
    }
}
