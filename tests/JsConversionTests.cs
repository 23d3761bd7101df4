using System.IO;
using Xunit;

namespace VelraVex.Tests
{
    public class JsConversionTests
    {
        [Fact]
        public void ExampleConvertsAndRunsUnderNode()
        {
            var dir = Run.ExampleCopy();
            Assert.Contains("0 error(s)", Run.Converter(Path.Combine(dir, "js.xml")));
            var output = Run.Tool("node", "index.js", Path.Combine(dir, "out", "js"));
            Assert.Equal(File.ReadAllLines(Path.Combine(dir, "expected.txt")), output.TrimEnd().Split('\n'));
        }

        [Fact]
        public void ParamsParameterCollectsTheArguments()
        {
            Assert.Equal("Sum 6", Run.ConvertAndRun("using System;\nnamespace P\n{\n    public class Program\n    {\n"
                + "        static int Sum(params int[] xs) { int s = 0; foreach (int x in xs) s += x; return s; }\n"
                + "        public static void Main(string[] args) { Console.WriteLine(\"Sum \" + Sum(1, 2, 3)); }\n    }\n}\n", "JS"));
        }
    }
}
