/*
 * Converts C# sources to Java, compiles every generated .java file with javac, runs the main class
 * with java, and compares the printed lines with expected text. Project writes a one-file source
 * and a Java project description into a fresh temporary folder. ConvertCompileRun then converts,
 * compiles and runs that folder. One test instead checks the shipped example against expected.txt
 * and its type list. The throws test also reads the generated Program.java to check which method
 * signatures declare throws Exception.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace VelraVex.Tests
{
    public class JavaConversionTests
    {
        /// <summary>Converts the project to Java, compiles every .java file with javac and runs the class with java.</summary>
        static string ConvertCompileRun(string dir, string xml, string mainClass)
        {
            // Conversion must report zero errors first, so a converter failure stops the test here
            // instead of surfacing as a javac error.
            Assert.Contains(" 0 error(s)", Run.Converter(Path.Combine(dir, xml)));
            // AllDirectories is needed because the generated files sit in per-namespace folders
            // such as out/java/Probe.
            var files = Directory.GetFiles(Path.Combine(dir, "out", "java"), "*.java", SearchOption.AllDirectories);
            var classes = Path.Combine(dir, "classes");
            // Every path is quoted so that spaces survive. The classes folder given to -d is the
            // classpath for the java run, and mainClass must be namespace-qualified, as in
            // Probe.Program.
            Run.Tool("javac", "-encoding UTF-8 -d \"" + classes + "\" " + string.Join(" ", files.Select(f => "\"" + f + "\"")), dir);
            return Run.Tool("java", "-cp \"" + classes + "\" " + mainClass, dir);
        }

        static string Lines(params string[] lines)
        {
            // No trailing newline is added, so callers TrimEnd the program output and drop \r
            // before comparing.
            return string.Join("\n", lines);
        }

        [Fact]
        public void ExampleConvertsToJavaAndPrintsExpected()
        {
            var dir = Run.ExampleCopy();
            var output = ConvertCompileRun(dir, "java.xml", "Example.Program");
            // Splitting on \n and trimming \r from each line lets Windows line ends match
            // ReadAllLines. The TrimEnd before the split avoids a trailing empty entry.
            Assert.Equal(File.ReadAllLines(Path.Combine(dir, "expected.txt")), output.TrimEnd().Split('\n').Select(l => l.TrimEnd('\r')));
            // The expected list is in alphabetical order and does not include Example.Program.
            Assert.Equal(new[] { "Example.Circle", "Example.IDescribable", "Example.Inventory", "Example.Kind", "Example.Rectangle", "Example.Shape" },
                File.ReadAllLines(Path.Combine(dir, "out", "java", "Example", "alltypes.txt")));
        }

        static string Project(string source)
        {
            // Each call gets its own temporary folder, so tests never share generated or compiled
            // files.
            var dir = Directory.CreateTempSubdirectory("java").FullName;
            File.WriteAllText(Path.Combine(dir, "Program.cs"), source);
            File.WriteAllText(Path.Combine(dir, "java.xml"), "<project><source>Program.cs</source><lang>Java</lang><target>out/java</target><targetbom>false</targetbom></project>");
            return dir;
        }

        [Fact]
        public void ThrowsClausesFollowCallsCyclesTryBlocksAndOverrides()
        {
            var dir = Project(@"using System;
namespace Probe
{
    public class Base
    {
        public virtual int Work(int n) { return n; }
    }
    public class Derived : Base
    {
        public override int Work(int n)
        {
            if (n > 100) throw new Exception(""too big"");
            return n * 2;
        }
    }
    public class Program
    {
        static int Ping(int n)
        {
            if (n < 0) throw new Exception(""neg"");
            if (n == 0) return 0;
            return Pong(n - 1);
        }
        static int Pong(int n) { return Ping(n); }
        static int A(int n) { if (n <= 0) return 0; return C(n - 1) + B(n - 1); }
        static int C(int n) { return A(n - 1); }
        static int B(int n) { if (n == 7) throw new Exception(""seven""); return A(n - 1); }
        static int Safe(int n)
        {
            try { return Ping(n); }
            catch (Exception) { return -1; }
        }
        public static void Main(string[] args)
        {
            Console.WriteLine(Safe(3) + "" "" + Safe(-1));
            Base b = new Derived();
            Console.WriteLine(b.Work(4) + "" "" + b.Work(200));
            Console.WriteLine(Pong(2) + A(4));
        }
    }
}
");
            // Safe(3) runs Ping and Pong down to Ping(0) = 0, and Safe(-1) catches "neg" and
            // returns -1. In the last line, A(4) = C(3) + B(3) reduces to A(0) terms, so Pong(2) +
            // A(4) = 0.
            Assert.Equal(Lines("0 -1", "8 0", "0"), ConvertCompileRun(dir, "java.xml", "Probe.Program").TrimEnd().Replace("\r", ""));
            var program = File.ReadAllText(Path.Combine(dir, "out", "java", "Probe", "Program.java"));
            // Pong can throw only through its cycle with Ping, Safe's catch absorbs the throw, and
            // C reaches B's throw through A. So only Safe may lack a throws clause.
            Assert.Contains("int Pong(int n) throws Exception {", program);
            Assert.Contains("int Safe(int n) {", program);
            Assert.Contains("int C(int n) throws Exception {", program);
        }

        /// <summary>A nested abstract class, operators declared in the order >=, <=, >, <, a no-argument call of a
        /// constructor with defaults beside a property initializer, an object initializer from another class, two
        /// constraints of a type parameter and a partial class naming its bases in both files.</summary>
        [Theory]
        [InlineData("Java")]
        [InlineData("CSharp")]
        public void ClassesOperatorsConstructorsAndPartsKeepTheirShape(string lang)
        {
            var xml = Run.SmallProgram(@"using System;
namespace P
{
    public interface IDesc { string Desc(); }
    public class Base { public int V = 7; public int Get() { return V; } }
    public partial class Item : Base, IDesc { public string Desc() { return ""item""; } }
    public class Holder<T> where T : Base, IDesc
    {
        public T Val;
        public string Show() { return Val.Desc() + "" "" + Val.Get(); }
    }
    public class Num
    {
        public int X;
        public Num(int x) { X = x; }
        public static bool operator >=(Num a, Num b) { return a.X >= b.X; }
        public static bool operator <=(Num a, Num b) { return a.X <= b.X; }
        public static bool operator >(Num a, Num b) { return a.X > b.X; }
        public static bool operator <(Num a, Num b) { return a.X < b.X; }
    }
    public class Opt
    {
        public int Q { get; set; } = 3;
        public class Box { public int N = 1; }
        public Box B = new Box();
        public int X;
        public Opt(int x = 5) { X = x; }
    }
    public class Pt { public int X, Y; public string Name = ""p""; }
    public class Program
    {
        public abstract class Shape { public abstract int Area(); }
        public class Sq : Shape { public override int Area() { return 4; } }
        public static void Main(string[] args)
        {
            Holder<Item> h = new Holder<Item>();
            h.Val = new Item();
            Console.WriteLine(h.Show() + "" "" + h.Val.Z + "" "" + new Sq().Area());
            Num a = new Num(3), b = new Num(3);
            Console.WriteLine((a > b) + "" "" + (a < b) + "" "" + (a >= b));
            Opt o = new Opt();
            Pt p = new Pt { X = 4, Y = 5 };
            Console.WriteLine((o.Q + o.B.N + o.X) + "" "" + p.X + p.Y + p.Name);
        }
    }
}
", lang);
            var dir = Path.GetDirectoryName(xml);
            // The second part of Item declares Z, which Main reads through h.Val.Z.
            File.WriteAllText(Path.Combine(dir, "A2.cs"), "namespace P\n{\n    public partial class Item : Base, IDesc { public int Z = 2; }\n}\n");
            // The Replace only works if P.csproj contains this exact Compile line for A.cs;
            // otherwise A2.cs is left out and Z cannot be found.
            File.WriteAllText(Path.Combine(dir, "P.csproj"), File.ReadAllText(Path.Combine(dir, "P.csproj")).Replace("<Compile Include=\"A.cs\" />",
                "<Compile Include=\"A.cs\" /><Compile Include=\"A2.cs\" />"));
            // h.Show() gives "item 7", and the line continues with Z = 2 and Area 4. With equal X
            // values, only >= is True. 3 + 1 + 5 = 9, but p.X and p.Y come after a string, so they
            // join as "45" before "p".
            Assert.Equal(Lines("item 7 2 4", "False False True", "9 45p"), Run.RunConverted(xml, lang));
        }

        [Fact]
        public void RuntimeLibraryServesTheGeneratedCalls()
        {
            var dir = Project(@"using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
namespace Probe
{
    public enum Color { Red, Green }
    public class Program
    {
        static string Name(string s) { return s ?? ""none""; }
        static void Fill(out int a, ref string b) { a = 3; b = b + ""!""; }
        public static void Main(string[] args)
        {
            string x = ""ab"";
            string y = ""a"" + ""b"".ToString();
            if (x == y && !(x != y)) Console.WriteLine(""equal"");
            object o = ""text"";
            Console.WriteLine(Name(null) + Name(o as string));
            object arr = new int[] { 4, 5 };
            Console.WriteLine((arr is int[]) + "" "" + (o is int[]) + "" "" + (arr as int[]).Length);
            int a;
            string s = ""hi"";
            Fill(out a, ref s);
            Console.WriteLine(a + s + Convert.ToInt32(""42""));
            Dictionary<string, int> d = new Dictionary<string, int>();
            d[""k""] = 5;
            int v;
            bool got = d.TryGetValue(""k"", out v);
            bool none = !d.TryGetValue(""m"", out a);
            if (got && none) Console.WriteLine(v + a);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(""<a x='1'><b/><c/></a>"");
            foreach (XmlNode n in doc.DocumentElement.ChildNodes) Console.WriteLine(n.Name);
            foreach (XmlAttribute at in doc.DocumentElement.Attributes) Console.WriteLine(at.Name + ""="" + at.Value);
            FileStream fs = File.Create(""probe.tmp"");
            fs.Close();
            Color c = (Color)Enum.Parse(typeof(Color), ""Green"");
            Console.WriteLine(c);
            IEnumerable<int> en = new int[] { 1, 2 };
            foreach (int i in en) Console.WriteLine(i);
        }
    }
}
");
            // String == must compare values, so "equal" prints. The failed TryGetValue resets a to
            // 0, so v + a prints 5. The XML lines list the child elements, then the attribute.
            Assert.Equal(Lines("equal", "nonetext", "True False 2", "3hi!42", "5", "b", "c", "x=1", "Green", "1", "2"),
                ConvertCompileRun(dir, "java.xml", "Probe.Program").TrimEnd().Replace("\r", ""));
            // probe.tmp is a relative path, so this check holds only if the java program ran with
            // dir as its working directory.
            Assert.True(File.Exists(Path.Combine(dir, "probe.tmp")));
        }
    }
}
