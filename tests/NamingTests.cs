using System.IO;
using Xunit;

namespace VelraVex.Tests
{
    public class NamingTests
    {
        const string Source = @"using System;
namespace N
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
            Console.WriteLine(""Sum "" + function(var, 3));
        }
    }
}
";

        [Fact]
        public void TargetKeywordsAsIdentifiersStillRun()
        {
            var js = Run.SmallProgram(Source, "JS");
            Assert.Contains("0 error(s)", Run.Converter(js));
            Assert.Equal("Sum 5", Run.Tool("node", "index.js", Path.Combine(Path.GetDirectoryName(js), "out")).Trim());

            var py = Run.SmallProgram(Source, "Python");
            Assert.Contains("0 error(s)", Run.Converter(py));
            Assert.Equal("Sum 5", Run.Tool("python3", "-m N.Program", Path.Combine(Path.GetDirectoryName(py), "out")).Trim());
        }
    }
}
