using System.IO;
using Xunit;

namespace VelraVex.Tests
{
    public class PhpConversionTests
    {
        [Fact]
        public void ExampleConvertsAndRunsUnderPhp()
        {
            var dir = Run.ExampleCopy();
            Assert.Contains("0 error(s)", Run.Converter(Path.Combine(dir, "php.xml")));
            var output = Run.Tool("php", Path.Combine("out", "php", "Example", "Program.php"), dir);
            Assert.Equal(File.ReadAllLines(Path.Combine(dir, "expected.txt")), output.TrimEnd().Split('\n'));
        }

        [Fact]
        public void StringsShowBoolsEnumsNumbersAndDoublesAsCSharpDoes()
        {
            Assert.Equal("True False 3 Mid Low;Mid; 1.4142135623730951 2",
                Convert("enum Lv { Low, Mid }\n    public class Program\n    {\n",
                    "bool t = true; Lv v = Lv.Mid; string s = \"\";\n"
                    + "            foreach (Lv x in Enum.GetValues(typeof(Lv))) s += x + \";\";\n"
                    + "            Console.WriteLine(\"{0} {1}\", t + \" \" + (1 > 2) + \" \" + 3 + \" \" + v + \" \" + s + \" \" + Math.Sqrt(2.0), 2);"));
        }

        [Fact]
        public void AbstractMethodsParamsAndMissedLookups()
        {
            Assert.Equal("6 9 0 miss 0 over",
                Convert("abstract class Sh { public abstract string Name(); }\n    class Ov : Sh { public override string Name() { return \"over\"; } }\n"
                    + "    public class Program\n    {\n        static int Sum(params int[] xs) { int s = 0; foreach (int x in xs) s += x; return s; }\n",
                    "Dictionary<string, int> d = new Dictionary<string, int>(); int v = 5; d.TryGetValue(\"x\", out v);\n"
                    + "            Sh o = new Ov();\n"
                    + "            Console.WriteLine(Sum(1, 2, 3) + \" \" + Sum(new int[] { 4, 5 }) + \" \" + Sum() + \" miss \" + v + \" \" + o.Name());"));
        }

        /// <summary>Converts namespace P with the given types and Program's Main body to PHP and runs it.</summary>
        static string Convert(string types, string main)
        {
            var xml = Run.SmallProgram("using System;\nusing System.Collections.Generic;\nnamespace P\n{\n    " + types
                + "        public static void Main(string[] args)\n        {\n            " + main + "\n        }\n    }\n}\n", "PHP");
            var dir = Path.GetDirectoryName(xml);
            Assert.Contains("0 error(s)", Run.Converter(xml));
            return Run.Tool("php", Path.Combine("out", "P", "Program.php"), dir).Trim();
        }
    }
}
