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

        /// <summary>
        /// A params parameter takes several arguments, an array and a single one; overloads (renamed where the target
        /// can't tell them apart) pick a plain parameter over params and an int one with a default over double; a
        /// generic ref parameter swaps.
        /// </summary>
        [Theory]
        [InlineData("JS")]
        [InlineData("Python")]
        [InlineData("Java")]
        public void ParamsParameterCollectsTheArguments(string lang)
        {
            var xml = Run.SmallProgram("using System;\nnamespace P\n{\n    public class Program\n    {\n"
                + "        static int Sum(params int[] xs) { int s = 0; foreach (int x in xs) s += x; return s; }\n"
                + "        static string F(params int[] xs) { return \"ints \" + xs.Length; }\n"
                + "        static string F(string s) { return \"str \" + s; }\n"
                + "        static string H(double d) { return \"double \" + d; }\n"
                + "        static string H(int i, int k = 0) { return \"int \" + i + k; }\n"
                + "        static void Swap<T>(ref T a, ref T b) { T t = a; a = b; b = t; }\n"
                + "        public static void Main(string[] args)\n        {\n            int[] a = { 4, 5 };\n"
                + "            string x = \"x\", y = \"y\";\n            Swap(ref x, ref y);\n"
                + "            Console.WriteLine(\"Sum \" + Sum(1, 2, 3) + \" \" + Sum(a) + \" \" + Sum(5) + \" \" + F(\"x\") + \" \" + H(5) + \" \" + x + y);\n"
                + "        }\n    }\n}\n", lang);
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("</lang>", "</lang><autorename>true</autorename>"));
            Assert.Equal("Sum 6 9 5 str x int 50 yx", Run.RunConverted(xml, lang));
        }
    }
}
