/*
 * Checks a source file byte by byte against a grammar read from a definition file, with one rule
 * per line in the form name = body, and throws ParserException at the first definition or source
 * error. Parse loads the rules into NonTerminals and matches the source against one rule, then
 * requires the source to be exhausted. Matching works by recursive descent over the rule text.
 * Check walks a sequence of terms and '|' alternatives, CheckTerminal dispatches on the next
 * definition character through CheckList, and the bracket handlers call Check again for their
 * contents. Two cursors are shared as fields, DefStream over the current rule text and
 * SourceStream over the file, and every handler backtracks by saving and restoring their
 * positions. Results are Fail, OK when input was consumed, or Empty when an option or repetition
 * matched nothing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace EBNF_Parser
{
	class EBNFParser
	{
        #region Definitions

        /// <summary>
        /// Must equal the number of entries built in InitCheckFunc and the number of Token values,
        /// since CheckTerminal scans exactly this many entries.
        /// </summary>
        private const int MaxCheckFuncs = 11;

        /// <summary>
        /// Indexed by the number passed to DefError; {0} takes the argument given there.
        /// </summary>
        private static readonly string[] DefErrors = {
            "Couldn't open DefFile '{0}'!",             // 0
            "Syntax-Error in '{0}'-Definition!",        // 1
            "'{0}' expected!",                          // 2
            "Not enough Memory for NonTerminals!",      // 3
            "Undefined NonTerminal '{0}'!",             // 4
            "Unterminated String in '{0}'!"            // 5
        };

        /// <summary>
        /// Byte values are zero-based stream offsets of SourceStream.
        /// </summary>
        private static readonly string[] SourceErrors = {
            "Couldn't open SourceFile '{0}'!",          // 0
            "Syntax-Error! Byte: {0}",                  // 1
            "SourceFile longer than Definition! Byte: {0}"     // 2
        };

        #endregion


        /// <summary>
        /// Cursor over the rule being matched; ExecuteNonTerminal replaces it for each nested rule,
        /// and CheckNonTerminal puts the caller's cursor back.
        /// </summary>
        StringStream DefStream;
		FileStream SourceStream;
        /// <summary>
        /// Rule name shown in definition syntax errors; it is saved and restored around nested
        /// rules.
        /// </summary>
        string CurrentNonTerminal;

        /// <summary>
        /// c1 is the character that opens a token and selects its handler in CheckTerminal, with
        /// '\0' meaning none; c2 closes or joins, and Check and SearchBracket compare against it.
        /// </summary>
        private struct CheckFunc
        {
            public char c1, c2;
            public CheckDelegate check;
            public CheckFunc(char c1, char c2, CheckDelegate check)
            {
                this.c1 = c1;
                this.c2 = c2;
                this.check = check;
            }
        }

        private delegate CheckResult CheckDelegate();

        private void InitCheckFunc()
        {
            // Entries must stay in Token order, because code indexes CheckList with (int)Token and
            // loops over the ranges Group..End and String..Char. The array is copied in because a
            // readonly field can only be assigned in the constructor.
            Array.Copy(new CheckFunc[] {
                new CheckFunc( '\0', '\0', CheckNonTerminal ),  // NonTerminal = [*].
                new CheckFunc( '"', '"', CheckString ),         // String = ["*"].
                new CheckFunc( '\'', '\'', CheckChar ),         // Char = ['*'].
                new CheckFunc( '\\', '\0', CheckCode ),         // Code = [\*].
                new CheckFunc( '\0', '-', CheckAltC ),          // Alt_Char = [Char Alt_Char-Char].
                new CheckFunc( '\0', '|', CheckAlternative ),   // Alternative = [Alternative|Terminal].
                new CheckFunc( '(', ')', CheckGroup ),          // Group = [(*)].
                new CheckFunc( '[', ']', CheckOption ),         // Option = [[*]].
                new CheckFunc( '{', '}', CheckRepeat ),         // Repeat = [{*}].
                new CheckFunc( '<', '>', CheckLeast ),          // Least = [<*>].
                new CheckFunc( '\0', '.', CheckEnd ),           // End = [.].
            }, CheckList, CheckList.Length);
        }

        /// <summary>
        /// The numeric order matters: Check keeps the smaller non-failing value, so OK (1) wins
        /// over Empty (2).
        /// </summary>
        enum CheckResult
        {
            Fail = 0,
            OK = 1,
            Empty = 2
        }

        /// <summary>
        /// Values are indexes into CheckList.
        /// </summary>
        enum Token
        {
            NonTerminal = 0,
            String = 1,
            Char = 2,
            Code = 3,
            Alt_Char = 4,
            Alternative = 5,
            Group = 6,
            Option = 7,
            Repeat = 8,
            Least = 9,
            End = 10
        }

        public static string Usage
        {
            get
            {
                return @"EBNF-Parser(EP) (c)1994/2012 by Ixmelia
Usage: EP deffile sourcefile

Extended Backus-Naur-Form:
NonTerminal '=' { NonTerminal | Terminal } '.'
- NonTerminal: String aus ('a'-'z'|'A'-'Z'|'_')
  a|b : Alternative
  (a) : Gruppenklammer
  [a] : Optionsklammer
  {a} : Wiederholungsklammer
- Terminal:
  ""string"": ASCII-String (nur druckbare Zeichen)
  'a'     : einzelnes ASCII-Zeichen
- Extensions by Ixmelia:
  \code   : 0-255 für nicht-druckbare Zeichen
  <a>     : a{a} mindestens einmal
  'a'-'z' : 'a'|...|'z' alternative ASCII-Zeichen
  \c1-\c2 : \c1|...|\c2 (wie oben)
";
            }
        }

        public static string Error
        {
            get
            {
                return @"Need DefFile and SourceFile!
Help: call without arguments
";
            }
        }

        /// <summary>
        /// A format string; Program fills {0} with the source file name.
        /// </summary>
        public static string Correct
        {
            get
            {
                return @"File '{0}' is correct!
";
            }
        }

        readonly CheckFunc[] CheckList = new CheckFunc[MaxCheckFuncs];
        /// <summary>
        /// Maps each rule name to the trimmed text after '=', including its closing '.'.
        /// </summary>
        readonly Dictionary<string, string> NonTerminals = new Dictionary<string, string>();

        public EBNFParser()
        {
            InitCheckFunc();
        }

        /// <summary>
        /// The loop body runs once, for the first key the dictionary enumerates, and then breaks.
        /// </summary>
        public void Parse(string def, string source)
        {
            string[] lines = null;
            try
            {
                // DefError always throws, so lines is never null after this try.
                lines = File.ReadAllLines(def);
            }
            catch (IOException)
            {
                DefError(0, def);
            }
            ReadNonTerminals(lines);
            // An empty definition file opens no source and returns without error.
            if (NonTerminals.Count > 0)
            {
                try
                {
                    // This assigns the shared field that every handler reads. Only I/O errors such
                    // as a missing file are caught below, and ParserExceptions raised inside pass
                    // through unchanged.
                    using (SourceStream = new FileStream(source, FileMode.Open))
                    {
                        // Mit erstem NonTerminal vergleichen...
                        foreach (var nonTerminal in NonTerminals.Keys)
                        {
                            // Error 2 reports the offset of the extra byte, because GetChr has
                            // already read past it. A zero byte also counts as the end, since
                            // GetChr returns '\0' for both.
                            if (ExecuteNonTerminal(nonTerminal) != CheckResult.Fail)
                            {
                                // ok...
                                if (GetChr(SourceStream) != 0)
                                    SourceError(2, GetPos(SourceStream) - 1);
                            }
                            else
                                SourceError(1, GetPos(SourceStream));
                            break;
                        }
                    }
                }
                catch (IOException)
                {
                    SourceError(0, source);
                }
            }
        }

        /// <summary>
        /// Always throws; callers rely on it never returning.
        /// </summary>
        static void DefError(int nr, object arg)
        {
            string s = "Error in DefinitionFile:\n";
            s += string.Format(DefErrors[nr], arg);
            throw new ParserException(s);
        }

        static void SourceError(int nr, object arg)
        {
            string s = "Error in SourceFile:\n";
            s += string.Format(SourceErrors[nr], arg);
            throw new ParserException(s);
        }

        /// <summary>
        /// Maps end of stream to '\0', which the parser treats as both end of line and end of
        /// input.
        /// </summary>
        static char GetChr(Stream stream)
        {
            int c = stream.ReadByte();
            return (c != -1 ? (char)c : '\0');
        }

        /// <summary>
        /// Skips only spaces and tabs and returns the first other character, already consumed.
        /// </summary>
        static char GetChr_Space(Stream stream)
        {
            char s;

            while ((s = GetChr(stream)) == ' ' || s == '\t') ;

            return s;
        }

        static bool IsNewline(char c)
        {
            return (c == '\0' || c == '\n');
        }

        /// <summary>
        /// Steps back exactly one position, whatever was read before; after GetChr_Space it lands
        /// on the non-blank character, not before the skipped blanks. At position 0 it does
        /// nothing.
        /// </summary>
        static void UnGetChr(Stream stream)
        {

            long pos = GetPos(stream);
            if (pos > 0)
                SetPos(stream, pos - 1);
        }

        static long GetPos(Stream stream)
        {

            return stream.Position;
        }

        static void SetPos(Stream stream, long pos)
        {
            stream.Position = pos;
        }

        /// <summary>
        /// Every non-empty line must contain '=', and the name is the trimmed text before the first
        /// '='. A line of only blanks is not empty, so it fails with error 1, and Dictionary.Add
        /// throws ArgumentException for a repeated name.
        /// </summary>
        void ReadNonTerminals(string[] lines)
        {
            NonTerminals.Clear();

			foreach(var line in lines)
			{
				if (string.IsNullOrEmpty(line))
                    continue;

				int pos = line.IndexOf('=');
				if (pos >= 0)
				{
					var key = line.Substring(0, pos).Trim();
					var value = line.Substring(pos + 1).Trim();
					NonTerminals.Add(key, value);
				}
				else DefError(1, "");
			}
        }

        /// <summary>
        /// Opens a fresh cursor on the rule text and matches it from the current source position.
        /// The using disposes that cursor, so a nested caller must restore its own DefStream
        /// afterwards.
        /// </summary>
        CheckResult ExecuteNonTerminal(string nonTerminal)
        {
            string s;
            if (!NonTerminals.TryGetValue(nonTerminal, out s))
                DefError(4, nonTerminal);

			using (DefStream = new StringStream(s))
            {
                CurrentNonTerminal = nonTerminal;
                return Check();
            }

        }

        static bool IsNonTerminalChar(char c)
        {
            return ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '_');
        }

        /// <summary>
        /// Matches a sequence of terms and stops at ')', ']', '}', '&gt;' or '.', which it leaves
        /// unread for the caller. A '|' makes the next term an alternative to the term just before
        /// it, both starting at termPos, so 'a' 'b' | 'c' means 'a' then 'b' or 'c'. Every
        /// alternative is tried, and the end of the last one that returned OK is kept. A failed
        /// term ends the sequence unless '|' follows it.
        /// </summary>
        CheckResult Check()
        {
            CheckResult result;
            long termPos = GetPos(SourceStream), sourcePos = termPos;

            if ((result = CheckTerminal()) == CheckResult.OK)
                sourcePos = GetPos(SourceStream);
            while (true)
            {
                char s = GetChr_Space(DefStream);
                if (s == CheckList[(int)Token.Alternative].c2)
                { // Alternative...
                    // Rewind to where the term before '|' began.
                    SetPos(SourceStream, termPos);
                    CheckResult n;
                    if ((n = CheckTerminal()) != CheckResult.Fail)
                    { // Alternativsymbolfolge?
                        // Any success replaces Fail, and OK replaces Empty.
                        if (result == CheckResult.Fail || result > n)
                            result = n;
                        if (n == CheckResult.OK)
                            sourcePos = GetPos(SourceStream);
                    }
                    // nach weiteren Alternativen fahnden...
                }
                else
                {
                    // Put the character back so the caller or CheckTerminal reads it.
                    UnGetChr(DefStream);
                    if (result == CheckResult.Fail)
                        break; // nicht die erste Alternative...

                    // check brackets! =>
                    bool closing = false;
                    for (int i = (int)Token.Group; i <= (int)Token.End; i++)
                        if (s == CheckList[i].c2)
                            closing = true;
                    if (closing)
                        break;

                    // other Terminals...
                    termPos = sourcePos;
                    SetPos(SourceStream, termPos);
                    CheckResult n;
                    if ((n = CheckTerminal()) != CheckResult.Fail)
                    { // ok...
                        // Trace: Empty then OK gives OK because 2 > 1, while OK then Empty stays
                        // OK.
                        if (result > n)
                            result = n;
                        if (n == CheckResult.OK)
                            sourcePos = GetPos(SourceStream);
                    }
                    else
                        result = n;
                    // ...weiter
                }
            } // while (true)...
            // Leaves the source after the matched input. On Fail this is the end of the last part
            // that matched, and callers such as CheckOption rewind further.
            SetPos(SourceStream, sourcePos);
            return result;
        }

        /// <summary>
        /// Peeks the next non-blank definition character and calls the first CheckList entry whose
        /// c1 equals it. UnGetChr leaves the cursor on that character so the handler reads its own
        /// opening. Letters and '_' match no c1 and fall through to CheckNonTerminal, and any other
        /// unmatched character is a syntax error in the current rule.
        /// </summary>
        CheckResult CheckTerminal()
        {
            char s = GetChr_Space(DefStream);
            UnGetChr(DefStream);

            // Token testen...
            for (int i = 0; i < MaxCheckFuncs; i++)
                if (s == CheckList[i].c1)
                    return CheckList[i].check();

            // kein Token gefunden -> NonTerminal!
            if (!IsNonTerminalChar(s))
                DefError(1, CurrentNonTerminal);

            return CheckNonTerminal();
        }

        /// <summary>
        /// Consumes one character and requires the token's opening character, otherwise reporting
        /// it as expected; Check_c2 does the same for the closing character.
        /// </summary>
        void Check_c1(Token nr)
        {
            char c1 = CheckList[(int)nr].c1;
            if (GetChr(DefStream) != c1)
                DefError(2, c1);
        }

        void Check_c2(Token nr)
        {
            char c2 = CheckList[(int)nr].c2;
            if (GetChr(DefStream) != c2)
                DefError(2, c2);
        }

        /// <summary>
        /// Reads a name made of letters and '_' and matches that rule recursively.
        /// ExecuteNonTerminal overwrites DefStream and CurrentNonTerminal, so both, and the cursor
        /// position, are saved first and restored after, letting this rule continue past the name.
        /// </summary>
        CheckResult CheckNonTerminal()
        {
            CheckResult result;

            var builder = new StringBuilder();
            char c;
            while (IsNonTerminalChar(c = GetChr(DefStream)))
                builder.Append(c);
            UnGetChr(DefStream);

            var save_nonTerminal = CurrentNonTerminal;
            var save_defStream = DefStream;
            var pos = GetPos(DefStream);

            result = ExecuteNonTerminal(builder.ToString());

            CurrentNonTerminal = save_nonTerminal;
            DefStream = save_defStream;
            SetPos(DefStream, pos);

            return result;
        }

        /// <summary>
        /// Compares each character between the quotes with one source byte, and keeps reading to
        /// the closing quote after a mismatch so the definition cursor always ends past the string.
        /// Hitting the end of the rule text ('\0') first is error 5. "" reads no source and returns
        /// OK.
        /// </summary>
        CheckResult CheckString()
        {
            CheckResult result = CheckResult.OK;
            Check_c1(Token.String);
            char s = GetChr(DefStream), p = CheckList[(int)Token.String].c2;
            while (s != p)
            {
                if (IsNewline(s))
                    DefError(5, CurrentNonTerminal);
                if (s != GetChr(SourceStream))
                    result = CheckResult.Fail;
                s = GetChr(DefStream);
            }

            return result;
        }

        /// <summary>
        /// Both quotes are required, but the character between them may be anything, including a
        /// quote.
        /// </summary>
        char GetChar() // char = ['*']
        {
            Check_c1(Token.Char);
            char c = GetChr(DefStream);
            Check_c2(Token.Char);

            return c;
        }

        /// <summary>
        /// Reads exactly one source byte, then looks past blanks for '-'. For 'a'-'z' against
        /// source 'm', CheckAltC tests 'a' &lt;= 'm' &lt;= 'z' and returns OK; without a range, the
        /// byte must equal the character.
        /// </summary>
        CheckResult CheckChar()
        {
            char dc = GetChar(), sc = GetChr(SourceStream);

            if (GetChr_Space(DefStream) == CheckList[(int)Token.Alt_Char].c2)
            {  // Alternative...
                char dc2 = GetChar();
                return CheckAltC(sc, dc, dc2);
            }

            // Not a range, so step back onto the peeked character.
            UnGetChr(DefStream);

            return (sc == dc ? CheckResult.OK : CheckResult.Fail);
        }

        /// <summary>
        /// Reads '\' and a run of decimal digits: \13 gives 1, then 10*1+3 = 13. With no digits the
        /// value is 0, which equals the '\0' that GetChr returns at the end of the source.
        /// </summary>
        int GetCode()
        {
            int n = 0;

            Check_c1(Token.Code);
            char c;
            while ((c = GetChr(DefStream)) >= '0' && c <= '9')
                n = 10 * n + (c - '0');
            UnGetChr(DefStream);

            return n;
        }

        /// <summary>
        /// Works like CheckChar with numeric codes, so \48-\57 accepts one digit byte.
        /// </summary>
        CheckResult CheckCode()
        {
            int dn = GetCode();
            char sn = GetChr(SourceStream);

            if (GetChr_Space(DefStream) == CheckList[(int)Token.Alt_Char].c2)
            {  // Alternative...
                int dn2 = GetCode();
                return CheckAltC(sn, (char)dn, (char)dn2);
            }

            UnGetChr(DefStream);

            return (sn == dn ? CheckResult.OK : CheckResult.Fail);
        }

        /// <summary>
        /// The range is inclusive at both ends, and it matches nothing when c1 &gt; c2.
        /// </summary>
        CheckResult CheckAltC(char c, char c1, char c2)
        {
            return (c >= c1 && c <= c2 ? CheckResult.OK : CheckResult.Fail);
        }

        CheckResult CheckAltC()
        {
            return CheckResult.Fail;
        }

        CheckResult CheckAlternative()
        {
            return CheckResult.Fail;
        }

        void SearchBracket(Stream stream, Token token)
        {
            CheckFunc func = CheckList[(int)token];
            SearchBracket(stream, func.c1, func.c2);
        }

        /// <summary>
        /// Moves the cursor past a bracketed part whose opening c1 is already read. It counts
        /// nested c1/c2 pairs from depth 1 and stops after the matching c2. Text inside "..." or
        /// '...' is skipped, so quoted brackets do not count, and only the given pair is counted.
        /// Reaching the end of the text reports c2 as expected.
        /// </summary>
        void SearchBracket(Stream stream, char c1, char c2)
        {
            for (int i = 1; i > 0; )
            {
                var s = GetChr(stream);

                if (IsNewline(s))
                    DefError(2, c2);

                if (s == c1)
                    i++;
                else if (s == c2)
                    i--;
                else
                    for (int j = (int)Token.String; j <= (int)Token.Char; j++)
                        if (s == CheckList[j].c1)
                            while ((s = GetChr(stream)) != CheckList[j].c2)
                                if (IsNewline(s))
                                    DefError(2, c2);
            }
        }

        /// <summary>
        /// On failure Check stops inside the group, so SearchBracket skips to the matching ')'. On
        /// success Check stopped at a closing character that must be ')'. The source is not rewound
        /// here, because the enclosing Check does that.
        /// </summary>
        CheckResult CheckGroup()
        {
            Check_c1(Token.Group);

            CheckResult result;
            if ((result = Check()) == CheckResult.Fail)
                SearchBracket(DefStream, Token.Group);
            else
                Check_c2(Token.Group);

            return result;
        }

        /// <summary>
        /// A failing body is rewound to where the option began and reported as Empty, so an option
        /// never fails; a body result of OK or Empty is passed through.
        /// </summary>
        CheckResult CheckOption()
        {
            Check_c1(Token.Option);

            CheckResult result;
            long pos = GetPos(SourceStream);
            if ((result = Check()) == CheckResult.Fail)
            {
                SetPos(SourceStream, pos);
                SearchBracket(DefStream, Token.Option);
                result = CheckResult.Empty;
            }
            else
                Check_c2(Token.Option);

            return result;
        }

        /// <summary>
        /// Reruns the body from defPos while it returns OK and keeps the source position after the
        /// last success. The loop also stops on Empty, so a body that consumes nothing cannot loop
        /// forever. Trace: {'a'} on "aab" succeeds twice, fails at 'b', and rewinds to just after
        /// "aa" with result OK; zero matches give Empty.
        /// </summary>
        CheckResult CheckRepeat()
        {
            CheckResult result = CheckResult.Empty;
            Check_c1(Token.Repeat);
            long defPos = GetPos(DefStream);
            long sourcePos = GetPos(SourceStream);

            while (Check() == CheckResult.OK)
            {
                SetPos(DefStream, defPos);
                result = CheckResult.OK;
                sourcePos = GetPos(SourceStream);
            }

            // The last Check stopped inside the body or on '}', and this consumes through the
            // closing '}'.
            SearchBracket(DefStream, Token.Repeat);
            SetPos(SourceStream, sourcePos);

            return result;
        }

        /// <summary>
        /// Like CheckRepeat, but the first pass must return OK, and its result, including Fail or
        /// Empty, is what is returned. After that pass the cursor must sit on '&gt;'. Later passes
        /// record the source position before each try and rewind to it after the first pass that is
        /// not OK.
        /// </summary>
        CheckResult CheckLeast() // Least = [<*>].
        {
            Check_c1(Token.Least);
            CheckResult result;
            long defPos = GetPos(DefStream);
            if ((result = Check()) == CheckResult.OK)
            {
                Check_c2(Token.Least);
                long pos;
                do
                {
                    pos = GetPos(SourceStream);
                    SetPos(DefStream, defPos);
                }
                while (Check() == CheckResult.OK);
                SetPos(SourceStream, pos);
            }

            SearchBracket(DefStream, Token.Least);

            return result;
        }

        CheckResult CheckEnd()
        {
            return CheckResult.OK;
        }
	}
}
