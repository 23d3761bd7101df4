using Xunit;

namespace VelraVex.Tests
{
    /// <summary>Expressions and loops once converted to wrong code, checked by running the converted program.</summary>
    public class MoreFaultsTests
    {
        /// <summary>Converts a class P.Program with the given members and Main body, runs it and returns its output.</summary>
        static string ConvertRun(string lang, string members, string main)
        {
            var source = "using System;\nnamespace P\n{\n    public class Program\n    {\n        " + members
                + "        public static void Main(string[] args)\n        {\n            " + main + "\n        }\n    }\n}\n";
            return Run.ConvertAndRun(source, lang);
        }

        /// <summary>
        /// A dropped ToString() leaves a char or int, so it may only be dropped where a string stands before it in the
        /// join (or right after it, when it is first): char + char would add numbers.
        /// </summary>
        [Fact]
        public void ToStringIsKeptWhereNoStringJoinsIt()
        {
            Assert.Equal("abc\nab\na1b\n11", ConvertRun("Java", "",
                "char d = 'a', e = 'b', ch = 'c'; int k = 1;\n"
                + "Console.WriteLine(d.ToString() + e + ch); Console.WriteLine(d.ToString() + e.ToString());\n"
                + "Console.WriteLine(d.ToString() + k.ToString() + e); Console.WriteLine(k.ToString() + k.ToString());"));
        }

        /// <summary>x.HasValue becomes "x != null", which must stay one operand of a "+", "!" or "==" around it.</summary>
        [Theory]
        [InlineData("Java")]
        [InlineData("JS")]
        [InlineData("PHP")]
        [InlineData("Python")]
        [InlineData("CSharp")]
        public void HasValueTestStaysWhole(string lang)
        {
            Assert.Equal("has True False\nTrue False\nTrue", ConvertRun(lang, "",
                "int? x = 5; int? y = null; bool t = true;\n"
                + "Console.WriteLine(\"has \" + x.HasValue + \" \" + y.HasValue);\n"
                + "Console.WriteLine(!y.HasValue + \" \" + (!x.HasValue || y.HasValue)); Console.WriteLine(t == x.HasValue);"));
        }

        /// <summary>
        /// A call with ref/out arguments in a for condition is rewritten like one in a while condition, and still runs
        /// before each pass, after the increment (also on continue).
        /// </summary>
        [Theory]
        [InlineData("Java")]
        [InlineData("JS")]
        [InlineData("Python")]
        public void RefOutCallInForConditionRunsOnEachPass(string lang)
        {
            Assert.Equal("0 1 1\n1 2 4\n2 3 9\n0:1\n4:9\nend 4 6\n2 5", ConvertRun(lang,
                "static bool Next(ref int n, out int sq) { n++; sq = n * n; return n < 4; }\n"
                + "static string Get(out int v) { v = 5; return \"ab\"; }\n",
                "int n = 0; int sq; int k = 0;\n"
                + "for (int i = 0; Next(ref n, out sq); i++) Console.WriteLine(i + \" \" + n + \" \" + sq);\n"
                + "for (n = 0; Next(ref n, out sq) && k < 5; k += 2) { if (n == 2) continue; Console.WriteLine(k + \":\" + sq); }\n"
                + "Console.WriteLine(\"end \" + n + \" \" + k); int len = Get(out sq).Length; Console.WriteLine(len + \" \" + sq);"));
        }

        /// <summary>
        /// Numeric literals keep their value with a zero before a suffix and with f, d or l in either case, and char
        /// literals keep their escapes, line break and dollar sign.
        /// </summary>
        [Theory]
        [InlineData("CSharp")]
        [InlineData("PHP")]
        [InlineData("Rust")]
        public void LiteralsKeepTheirValues(string lang)
        {
            Assert.Equal("0 0 0 7 1.5 2.5 3 1.5\na\nb$'\"\\", ConvertRun(lang, "",
                "float z = 0f; long zl = 0L; double zd = 0d; int y = 007; float f = 1.5f; double d = 2.5d; long l = 3l; double e = 1.5D;\n"
                + "Console.WriteLine(z + \" \" + zl + \" \" + zd + \" \" + y + \" \" + f + \" \" + d + \" \" + l + \" \" + e);\n"
                + "char c = '\\n', s = '$', q = '\\'', dq = '\"', b = '\\\\'; Console.WriteLine(\"a\" + c + \"b\" + s + q + dq + b);"));
        }

        /// <summary>
        /// An int branch beside a double one gives a double, a double cast to int truncates toward zero, a field
        /// named like a type and like a method is kept, and a cast to an enum of a Parse call other than Enum.Parse
        /// still turns the int into the enum.
        /// </summary>
        [Theory]
        [InlineData("Java")]
        [InlineData("JS")]
        [InlineData("PHP")]
        [InlineData("Python")]
        public void ConditionalCastAndMemberKeepNetsValues(string lang)
        {
            Assert.Equal("2.5 -2 2 3 Blue", Run.ConvertAndRun("using System;\nnamespace P\n{\n"
                + "public enum Shade { Red, Green, Blue }\npublic class Kind { public int V = 3; }\npublic class Color { }\n"
                + "public class Holder { public Kind Color = new Kind(); public int Kind() { return 42; } }\n"
                + "public class Conv { public static int Parse(string s) { return s.Length; } }\n"
                + "public class Program { public static void Main(string[] args) {\n"
                + "bool c = false; double d = c ? 1 : 2.5; double m = -2.7, p = 2.7; int a = (int)m, b = (int)p;\n"
                + "Holder h = new Holder(); Shade s = (Shade)Conv.Parse(\"ab\");\n"
                + "Console.WriteLine(d + \" \" + a + \" \" + b + \" \" + h.Color.V + \" \" + s);\n} }\n}\n", lang));
        }

        /// <summary>A lambda assigned to a delegate variable or added to an event keeps its parameters and body.</summary>
        [Fact]
        public void LambdaOnRightOfAssignmentKeepsItsBody()
        {
            Assert.Equal("6\n14", ConvertRun("CSharp", "public delegate int IntOp(int x);\n"
                + "public class Holder { public event IntOp Ev; public int Fire(int v) { return Ev(v); } }\n",
                "IntOp f; f = x => x * 2; Console.WriteLine(f(3)); Holder h = new Holder(); h.Ev += x => x * 7; Console.WriteLine(h.Fire(2));"));
        }
    }
}
