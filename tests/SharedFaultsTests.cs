/*
 * Checks conversion rules that should hold for every target language. Each test builds a small C#
 * program, converts it through Run, runs the output with that language's own tools and compares
 * what it prints with what C# prints. ConvertRun wraps a members string and a Main body in
 * namespace P, next to an enum Kind and class Program, so each test writes only the lines it
 * checks. Other tests pass a whole source to Run.ConvertAndRun. The Rust delegate test only
 * requires the converter to report 0 errors.
 */
using Xunit;

namespace VelraVex.Tests
{
    /// <summary>Generator rules shared by every target language, checked by running the output.</summary>
    public class SharedFaultsTests
    {
        /// <summary>Converts a class P.Program with the given members and Main body, runs it and returns its output.</summary>
        static string ConvertRun(string lang, string members, string main)
        {
            // members goes straight after the class's indent, so it must end with its own newline,
            // as the callers' strings do; Kind is declared in every program but only the enum test
            // uses it.
            return Run.ConvertAndRun("using System;\nnamespace P\n{\n    public enum Kind { Small, Big }\n    public class Program\n    {\n        "
                + members + "        public static void Main(string[] args) { " + main + " }\n    }\n}\n", lang);
        }

        [Theory]
        [InlineData("JS")]
        [InlineData("Python")]
        public void EnumJoinedToStringGivesItsName(string lang)
        {
            // The enum must print as its name "Big", not as its value 1.
            Assert.Equal("kind Big!", ConvertRun(lang, "", "Kind k = Kind.Big; Console.WriteLine(\"kind \" + k + \"!\");"));
        }

        [Theory]
        [InlineData("JS")]
        [InlineData("Python")]
        public void CharIncrementsStepTheLetter(string lang)
        {
            // Trace: 'a' steps to b, c, then back to b; d = ch++ gives d 'b' with ch 'c'; e = ++ch
            // gives 'd' with ch 'd', so "bdd". d.ToString() makes the whole join a string join.
            Assert.Equal("bdd", ConvertRun(lang, "",
                "char ch = 'a'; ch++; ++ch; ch--; char d = ch++; char e = ++ch; Console.WriteLine(d.ToString() + e + ch);"));
        }

        [Theory]
        [InlineData("JS")]
        [InlineData("Python")]
        public void StaticAutoPropertyKeepsOneValue(string lang)
        {
            // From 0, Count++ then += 4 gives 5; any other number means the two statements did not
            // see the same stored value.
            Assert.Equal("5", ConvertRun(lang, "static int Count { get; set; }\n", "Count++; Count += 4; Console.WriteLine(Count);"));
        }

        [Theory]
        [InlineData("Java")]
        [InlineData("Python")]
        [InlineData("PHP")]
        [InlineData("JS")]
        [InlineData("CSharp")]
        public void GenericClassWithBaseAndConstraintCallsTheConstraintsMethod(string lang)
        {
            // Max compares 3 with 8; CompareTo returns -5, so B with 8 points wins, and Label
            // comes from the base Named.
            Assert.Equal("pair 8", Run.ConvertAndRun("using System;\nnamespace P\n{\n    public class Named { public string Label = \"pair\"; }\n"
                + "    public class Score : IComparable<Score> { public int Points; public Score(int p) { Points = p; } public int CompareTo(Score o) { return Points - o.Points; } }\n"
                + "    public class Pair<T> : Named where T : IComparable<T>\n    {\n        public T A; public T B;\n"
                + "        public Pair(T a, T b) { A = a; B = b; }\n        public T Max() { return A.CompareTo(B) >= 0 ? A : B; }\n    }\n"
                + "    public class Program\n    {\n        public static void Main(string[] args)\n        {\n"
                + "            Pair<Score> p = new Pair<Score>(new Score(3), new Score(8)); Console.WriteLine(p.Label + \" \" + p.Max().Points);\n        }\n    }\n}\n", lang).Trim());
        }

        /// <summary>A delegate made from a method that changes its argument converts: its wrapper's call passes an argument holding no expression.</summary>
        [Fact]
        public void DelegateOfMethodChangingItsArgumentConvertsToRust()
        {
            // Only the converter's error count is checked; the Rust output is not built or run.
            Assert.Contains(" 0 error(s)", Run.Converter(Run.SmallProgram("using System.Collections.Generic;\nnamespace P\n{\n    delegate void Filler(List<int> l);\n"
                + "    public class Program\n    {\n        static void Fill(List<int> l) { l.Add(4); }\n"
                + "        public static void Main(string[] args) { Filler f = new Filler(Fill); f(new List<int>()); }\n    }\n}\n", "Rust")));
        }

        /// <summary>A chain of user operators or of ??, integer division and a property written where its value is used give C#'s values.</summary>
        [Theory]
        [InlineData("Python")]
        [InlineData("JS")]
        public void OperatorChainsDivisionAndUsedPropertyWritesGiveCSharpsValues(string lang)
        {
            // Trace: 10 - 3 - 2 groups left to right to 5; a ?? b ?? "c" gives c; -7 / 2 and n /=
            // 2 both truncate toward zero to -3. Then P goes 5 to 6 (y 6), z reads 6 and leaves 7,
            // AddTen returns 17, and w and the final P are both 1.
            Assert.Equal("5 c -3 -3\n6 6 17 1 1", Run.ConvertAndRun("using System;\nnamespace P\n{\n    public class V\n    {\n"
                + "        public int X; int m_p = 5; public V(int x) { X = x; }\n        public int P { get { return m_p; } set { m_p = value; } }\n"
                + "        public static V operator -(V a, V b) { return new V(a.X - b.X); }\n    }\n"
                + "    public class Program\n    {\n        static int AddTen(V o) { return o.P += 10; }\n"
                + "        public static void Main(string[] args)\n        {\n"
                + "            V d = new V(10) - new V(3) - new V(2); string a = null, b = null; int n = -7; int q = n / 2; n /= 2;\n"
                + "            Console.WriteLine(d.X + \" \" + (a ?? b ?? \"c\") + \" \" + q + \" \" + n);\n"
                + "            int y = ++d.P; int z = d.P++; int r = AddTen(d); int w = d.P = 1;\n"
                + "            Console.WriteLine(y + \" \" + z + \" \" + r + \" \" + w + \" \" + d.P);\n        }\n    }\n}\n", lang).Trim());
        }
    }
}
