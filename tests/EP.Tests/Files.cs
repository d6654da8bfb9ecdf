using System.IO;

namespace EBNF_Parser.Tests
{
    // Writes a test's definition and source into a temp folder of its own.
    static class Files
    {
        public static (string def, string source) Write(string definition, string source)
        {
            // CreateTempSubdirectory makes a new, uniquely named folder on each call, so tests
            // never share or overwrite files.
            string dir = Directory.CreateTempSubdirectory("ep").FullName;
            string def = Path.Combine(dir, "x.def"), src = Path.Combine(dir, "x.txt");
            File.WriteAllText(def, definition);
            File.WriteAllText(src, source);
            return (def, src);
        }
    }
}
