/*
 * Converts one small program with documented members to each target language. Each case checks
 * that the method's param and returns tags come out in that target's doc-comment form. It also
 * checks that the summaries on the class and on the attribute-marked method survive.
 */
using System.IO;
using Xunit;

namespace VelraVex.Tests
{
    public class DocCommentTests
    {
        const string Source = @"using System;
namespace D
{
    /// <summary>
    /// A counter.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Adds two numbers.
        /// </summary>
        /// <param name=""a"">first</param>
        /// <returns>the sum</returns>
        public static int Add(int a, int b)
        {
            return a + b;
        }

        /// <summary>Kept beside an attribute.</summary>
        [Obsolete]
        public static int Old() { return 1; }

        public static void Main(string[] args)
        {
            Console.WriteLine(Add(2, 3));
        }
    }
}
";

        /// <summary>
        /// Each row gives the target, the output path under out and an exact snippet, including the
        /// converter's indentation. PHP adds the int type to the param and return lines, and Python
        /// puts the types in parentheses and under Returns.
        /// </summary>
        [Theory]
        [InlineData("Java", "D/Program.java", " * @param a first\n     * @return the sum\n     */")]
        [InlineData("PHP", "D/Program.php", " * @param int $a first\n     * @return int the sum\n     */")]
        [InlineData("JS", "D/Program.js", " * @param a first\n     * @return the sum\n     */")]
        [InlineData("Python", "D/Program.py", "a(int): first\n        \n        Returns:\n            int: the sum")]
        [InlineData("CSharp", "D/Program.cs", "/// <param name=\"a\">first</param>\n        /// <returns>the sum</returns>")]
        public void DocumentedMethodKeepsItsCommentInTheTargetsForm(string lang, string file, string expected)
        {
            var xml = Run.SmallProgram(Source, lang);
            Assert.Contains("0 error(s)", Run.Converter(xml));
            // Carriage returns are removed so that the expected snippets, written with \n, match
            // on any platform.
            var text = File.ReadAllText(Path.Combine(Path.GetDirectoryName(xml), "out", file)).Replace("\r", "");
            Assert.Contains(expected, text);
            Assert.Contains("A counter.", text);
            Assert.Contains("Kept beside an attribute.", text);
        }
    }
}
