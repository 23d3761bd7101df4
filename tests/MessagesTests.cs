/*
 * Converts a one-file program that holds one unknown method call and one checked expression. It
 * checks that the converter reports one error and one warning, still writes the converted file,
 * and lists both messages in messages.csv beside the project file. A later clean run must empty
 * that file.
 */
using System.IO;
using Xunit;

namespace VelraVex.Tests
{
    public class MessagesTests
    {
        const string Source = @"using System;
namespace Msg
{
    public class Program
    {
        public static void Main(string[] args)
        {
            long total = 5;
            int x = checked((int)total);
            Console.WriteLine(x);
            Console.WriteLineTwice(x);
        }
    }
}
";

        /// <summary>
        /// Overwrites Program.cs and project.xml in dir, so a second call reuses the same folder
        /// and therefore the same messages.csv.
        /// </summary>
        static string Project(string dir, string source)
        {
            File.WriteAllText(Path.Combine(dir, "Program.cs"), source);
            var xml = Path.Combine(dir, "project.xml");
            File.WriteAllText(xml, "<project><source>Program.cs</source><lang>CSharp</lang><target>out</target></project>");
            return xml;
        }

        [Fact]
        public void ErrorsAndWarningsGoToMessagesCsvBesideTheProjectFile()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var output = Run.Converter(Project(dir, Source));
            Assert.Contains(" (created)", output);
            Assert.Contains("1 error(s), 1 warning(s)", output);
            Assert.Contains("Over!", output);
            // The rest of the file still converts.
            Assert.Contains("WriteLine(x)", File.ReadAllText(Path.Combine(dir, "out", "Msg", "Program.cs")));

            var rows = File.ReadAllLines(Path.Combine(dir, "messages.csv"));
            var file = Path.Combine(dir, "Program.cs");
            // Each row holds the severity, the text and the file path, each followed by a
            // semicolon, with the error listed before the warning.
            Assert.Equal(new[] { "ERROR;Method WriteLineTwice not found;" + file + ";", "WARNING;Don't use checked (ignored);" + file + ";" }, rows);

            // A later run without messages empties the file.
            Run.Converter(Project(dir, Source.Replace("checked((int)total)", "(int)total").Replace("Console.WriteLineTwice(x);", "")));
            Assert.Equal("", File.ReadAllText(Path.Combine(dir, "messages.csv")));
        }
    }
}
