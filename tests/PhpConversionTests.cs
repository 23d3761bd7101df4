/*
 * Converts C# to PHP and runs the produced scripts with the php command. The shipped example is
 * compared line by line with its expected.txt. Three small programs check how string joining shows
 * bools, enums and doubles; how params arrays, abstract overrides and a missed dictionary lookup
 * behave; and how field initializers and base classes run when no constructor is declared. The
 * small programs share Convert, which wraps declarations and a Main body in namespace P, requires
 * a report of 0 errors, and runs out/P/Program.php.
 */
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
            // The script path is relative, so php runs with the copied example folder as working
            // directory.
            var output = Run.Tool("php", Path.Combine("out", "php", "Example", "Program.php"), dir);
            // Output is trimmed and split on '\n' only, so each line compares equal to a line of
            // expected.txt.
            Assert.Equal(File.ReadAllLines(Path.Combine(dir, "expected.txt")), output.TrimEnd().Split('\n'));
        }

        [Fact]
        public void StringsShowBoolsEnumsNumbersAndDoublesAsCSharpDoes()
        {
            // {0} takes the joined text and {1} takes 2. true shows as True and 1 > 2 as False.
            // Sqrt(2.0) prints all its digits, and one != d1 is False because 1 equals 1.0.
            Assert.Equal("True False 3 Mid Low;Mid; 1.4142135623730951 False 2",
                Convert("enum Lv { Low, Mid }\n    public class Program\n    {\n",
                    "bool t = true; Lv v = Lv.Mid; string s = \"\"; int one = 1; double d1 = 1.0;\n"
                    + "            foreach (Lv x in Enum.GetValues(typeof(Lv))) s += x + \";\";\n"
                    + "            Console.WriteLine(\"{0} {1}\", t + \" \" + (1 > 2) + \" \" + 3 + \" \" + v + \" \" + s + \" \" + Math.Sqrt(2.0) + \" \" + (one != d1), 2);"));
        }

        [Fact]
        public void AbstractMethodsParamsAndMissedLookups()
        {
            // Sum adds 1+2+3 = 6, the passed array 4+5 = 9, no arguments to 0 and a single 5 to 5.
            // TryGetValue on an empty dictionary resets v from 5 to 0.
            Assert.Equal("6 9 0 5 miss 0 over",
                Convert("abstract class Sh { public abstract string Name(); }\n    class Ov : Sh { public override string Name() { return \"over\"; } }\n"
                    + "    public class Program\n    {\n        static int Sum(params int[] xs) { int s = 0; foreach (int x in xs) s += x; return s; }\n",
                    "Dictionary<string, int> d = new Dictionary<string, int>(); int v = 5; d.TryGetValue(\"x\", out v);\n"
                    + "            Sh o = new Ov();\n"
                    + "            Console.WriteLine(Sum(1, 2, 3) + \" \" + Sum(new int[] { 4, 5 }) + \" \" + Sum() + \" \" + Sum(5) + \" miss \" + v + \" \" + o.Name());"));
        }

        [Fact]
        public void FieldsStartAndBaseConstructorsRunWithoutDeclaredConstructors()
        {
            // Shape and Counter declare no constructor, yet their field initializers must run.
            // Square's constructor then overwrites Kind and Sides. Get returns 2 for the stored
            // key and -1 for a missing one, and Dog's override answers through an Animal variable.
            Assert.Equal("square 4 2 -1 Woof",
                Convert("class Shape { public string Kind = \"shape\"; public int Sides = 0; }\n"
                    + "    class Square : Shape { public Square() { Kind = \"square\"; Sides = 4; } }\n"
                    + "    class Counter { Dictionary<string, int> m = new Dictionary<string, int>(); public void Put(string k, int v) { m[k] = v; }\n"
                    + "        public int Get(string k) { int v; return m.TryGetValue(k, out v) ? v : -1; } }\n"
                    + "    class Animal { public virtual string Sound() { return \"...\"; } }\n"
                    + "    class Dog : Animal { public int Legs; public Dog() { Legs = 4; } public override string Sound() { return \"Woof\"; } }\n"
                    + "    public class Program\n    {\n",
                    "Square q = new Square(); Counter c = new Counter(); c.Put(\"a\", 2); Animal d = new Dog();\n"
                    + "            Console.WriteLine(q.Kind + \" \" + q.Sides + \" \" + c.Get(\"a\") + \" \" + c.Get(\"b\") + \" \" + d.Sound());"));
        }

        /// <summary>Converts namespace P with the given types and Program's Main body to PHP and runs it.</summary>
        static string Convert(string types, string main)
        {
            // types must end by opening class Program, because Main and the closing braces of
            // Program and the namespace are appended after it.
            var xml = Run.SmallProgram("using System;\nusing System.Collections.Generic;\nnamespace P\n{\n    " + types
                + "        public static void Main(string[] args)\n        {\n            " + main + "\n        }\n    }\n}\n", "PHP");
            var dir = Path.GetDirectoryName(xml);
            Assert.Contains("0 error(s)", Run.Converter(xml));
            return Run.Tool("php", Path.Combine("out", "P", "Program.php"), dir).Trim();
        }
    }
}
