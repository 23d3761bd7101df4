using System.IO;
using System.Linq;
using Xunit;

namespace VelraVex.Tests
{
    public class RustConversionTests
    {
        [Fact]
        public void ExampleConvertsToRustAndPrintsExpected()
        {
            var dir = Run.ExampleCopy();
            Assert.Contains(" 0 error(s)", Run.Converter(Path.Combine(dir, "rust.xml")));
            var output = CargoRun(Path.Combine(dir, "out", "rust"));
            Assert.Equal(File.ReadAllLines(Path.Combine(dir, "expected.txt")), output.TrimEnd().Split('\n').Select(l => l.TrimEnd('\r')));
        }

        [Fact]
        public void DocumentedStaticMethodAndWriteLineOfIntConvertToRust()
        {
            var xml = Run.SmallProgram("using System;\nnamespace D\n{\n    /// <summary>\n    /// A counter.\n    /// </summary>\n"
                + "    public class Program\n    {\n        /// <summary>\n        /// Adds two numbers.\n        /// </summary>\n"
                + "        /// <param name=\"a\">first</param>\n        /// <returns>the sum</returns>\n"
                + "        public static int Add(int a, int b) { return a + b; }\n\n        /// <summary>Prints.</summary>\n"
                + "        public static void Show(int x) { if (x < 0) return; Console.WriteLine(x); }\n\n"
                + "        public static void Main(string[] args) { Show(Add(2, 3)); }\n    }\n}\n", "Rust");
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("<target>out</target>", "<target>rust/src</target>"));
            Assert.Contains(" 0 error(s)", Run.Converter(xml));
            var crate = Path.Combine(Path.GetDirectoryName(xml), "rust");
            // Static methods move to the class's generated holder struct, which has no comments of its own.
            Assert.Contains("/// Adds two numbers.", File.ReadAllText(Path.Combine(crate, "src", "D", "program.rs")));
            // WriteLine(object) gets the int as it is: object has no Rust type to cast it to.
            Assert.Equal("5", CargoRun(crate).Trim());
        }

        /// <summary>Property setters of base fields assign, a class without members builds, and a method of a base
        /// two levels up calls the override of the object's class, or else of the nearest class that overrides; an extension
        /// call gets no default past its receiver, and a class with a conversion operator builds; the cases of a switch see
        /// a postfix or prefix increment in its value done once.</summary>
        [Fact]
        public void PropertySettersOfFieldsAssign()
        {
            Assert.Equal("square 4\n10 200\n260\n2\n3", Run.ConvertAndRun("using System;\nnamespace P\n{\n    public class Shape { public string Kind = \"shape\"; public int Sides = 0;"
                + " public virtual int Val() { return Sides; } public int Twice() { return Val() * 2; } }\n"
                + "    public class Square : Shape { public Square() { Kind = \"square\"; Sides = 4; } public override int Val() { return Sides + 1; } }\n"
                + "    public class Cube : Square { public int Edges = 12; }\n    public class Tess : Cube { public override int Val() { return 100; } }\n"
                + "    public class Mark { }\n    public class Money { public int Cents; public Money(int c) { Cents = c; } public static implicit operator int(Money m) { return m.Cents; } }\n"
                + "    public static class Program\n    {\n        static int Show(Shape /*&*/ s) { return s.Twice(); }\n        static int Dbl(this int x) { return x * 2; }\n"
                + "        public static void Main(string[] args) { Mark m = new Mark(); Square q = new Square(); Console.WriteLine(q.Kind + \" \" + q.Sides);"
                + " Console.WriteLine(Show(new Cube()) + \" \" + Show(new Tess())); Console.WriteLine(5.Dbl() + new Money(250).Cents);"
                + " int n = 1; switch (n++) { case 1: Console.WriteLine(n); break; } switch (++n) { case 3: Console.WriteLine(n); break; } }\n    }\n}\n", "Rust").Trim());
        }

        /// <summary>
        /// Builds offline the crate whose src/ is a converter target, with the example's manifest (package "rust",
        /// binary "example"; once_cell from Debian's librust-once-cell-dev through a directory source), and runs it.
        /// </summary>
        internal static string CargoRun(string crate)
        {
            File.Copy(Path.Combine(Run.Repo, "example", "rust-Cargo.toml"), Path.Combine(crate, "Cargo.toml"));
            Directory.CreateDirectory(Path.Combine(crate, ".cargo"));
            File.WriteAllText(Path.Combine(crate, ".cargo", "config.toml"), "[source.crates-io]\nreplace-with = \"debian\"\n\n"
                + "[source.debian]\ndirectory = \"/usr/share/cargo/registry\"\n");
            Run.Tool("cargo", "build --offline", crate);
            return Run.Tool(Path.Combine(crate, "target", "debug", "example"), "", crate);
        }
    }
}
