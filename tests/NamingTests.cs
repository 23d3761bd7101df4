/*
 * Converts a small program whose identifiers (function, def, fn, list, var, max) are reserved or
 * built-in names in JS and Python, runs it in both languages, and expects what C# prints.
 */
using Xunit;

namespace VelraVex.Tests
{
    public class NamingTests
    {
        const string Source = @"using System;
namespace P
{
    public class Program
    {
        static int function(int def, int fn)
        {
            int list = def + fn;
            return list;
        }

        public static void Main(string[] args)
        {
            int var = 2;
            int max = 3;
            max = Math.Max(max, 5);
            Console.WriteLine(""Sum "" + function(var, 3) + "" "" + max);
        }
    }
}
";

        [Fact]
        public void TargetKeywordsAsIdentifiersStillRun()
        {
            // function(2, 3) returns 5 and max becomes Math.Max(3, 5) = 5, which gives "Sum 5 5".
            Assert.Equal("Sum 5 5", Run.ConvertAndRun(Source, "JS"));
            Assert.Equal("Sum 5 5", Run.ConvertAndRun(Source, "Python"));
        }
    }
}
