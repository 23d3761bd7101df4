using System.IO;
using Xunit;

namespace VelraVex.Tests
{
    /// <summary>
    /// Reading C# sources (tokenizer, preprocessor, deferred bodies and initializers) from the program's start: a small
    /// source is converted and the converted program run, so each construct is seen to reach the generators.
    /// </summary>
    public class ParserTests
    {
        /// <summary>Builds and runs a converted C# project out/&lt;name&gt;/&lt;name&gt;.Core.csproj; returns its lines.</summary>
        static string[] RunCSharp(string xml, string name)
        {
            var dir = Path.Combine(Path.GetDirectoryName(xml), "out", name);
            Run.Tool("dotnet", "build \"" + Path.Combine(dir, name + ".Core.csproj") + "\" -p:TargetFrameworks=net10.0 -p:TargetFramework=net10.0", dir);
            var output = Run.Tool("dotnet", "\"" + Path.Combine(dir, "bin", "Debug", "net10.0", name + ".Core.dll") + "\"", dir);
            return output.TrimEnd().Replace("\r", "").Split('\n');
        }

        static string RunJs(string xml)
        {
            return Run.Tool("node", "index.js", Path.Combine(Path.GetDirectoryName(xml), "out")).Trim();
        }

        /// <summary>
        /// Dotted namespace, generic class, nested generics (also ">>>"), every literal kind, the three comment kinds,
        /// #define/#if/#elif/#else/#endif (nested, with a symbol defined in mixed case, && binding tighter than ||) and
        /// lambdas.
        /// </summary>
        [Fact]
        public void SourceWithEveryTokenKindConvertsAndRuns()
        {
            var xml = Run.SmallProgram(@"#define LOCAL
#define Mixed
using System;
using System.Collections.Generic;

namespace Outer.Inner
{
    /// <summary>A generic box.</summary>
    public class Box<T>
    {
        public T Value;
        public Box(T v) { Value = v; }
    }

    public delegate int IntOp(int x);

    public class Program
    {
        /* block
           comment */
        public static void Main(string[] args)
        {
            List<List<int>> rows = new List<List<int>>(); // nested generics
            rows.Add(new List<int>());
            rows[0].Add(7);
            Box<List<List<int>>> box = new Box<List<List<int>>>(rows);
            long big = 0xFFL + 0b101 + 1_000;
            uint u = 3u;
            double d = 1.5e1 + .5;
            float f = 2.5f;
            char c = '\t';
            char q = '\'';
            string s = ""a\""b\\"";
            string v = @""c:\x""""y"";
            string i = $""n={u + 1}"" + $""{{{u}}}"";
            bool yes = true;
            string none = null;
#if LOCAL && !NOPE
            string tgt = ""local"";
#elif NOPE
            string tgt = ""nope"";
#else
            string tgt = ""else"";
#endif
#if NOPE
            tgt = tgt + 1;
#else
            tgt = tgt + 2;
#endif
#if LOCAL
#if NOPE
            tgt = tgt + 3;
#endif
#else
            tgt = tgt + 4;
#endif
#if Mixed
            tgt = tgt + 5;
#endif
#if LOCAL || NOPE && NOPE
            tgt = tgt + 6;
#endif
            IntOp twice = x => x * 2;
            IntOp add = (int x) => { return x + (int)u; };
            Console.WriteLine(box.Value[0][0] + "" "" + big + "" "" + u + "" "" + d + "" "" + f + "" "" + (int)c + q);
            Console.WriteLine(s + "" "" + v + "" "" + i + "" "" + yes + (none == null) + "" "" + tgt + "" "" + twice(add(1)));
        }
    }
}
", "CSharp");
            Assert.Contains(" 0 error(s)", Run.Converter(xml));
            Assert.Equal(new[] { "7 1260 3 15.5 2.5 9'", "a\"b\\ c:\\x\"y n=4{3} TrueTrue local256 8" }, RunCSharp(xml, "Outer"));
        }

        [Fact]
        public void UnreadableTextIsOneErrorNamingTheFile()
        {
            var xml = Run.SmallProgram("namespace P\n{\n    public class Program\n    {\n        public static void Main(string[] args)\n"
                + "        {\n            System.Console.WriteLine(\"open);\n        }\n    }\n}\n", "CSharp");
            var output = Run.Converter(xml);
            Assert.Contains(" 1 error(s)", output);
            Assert.DoesNotContain("FATAL", output);
            var dir = Path.GetDirectoryName(xml);
            Assert.Equal(new[] { "ERROR;Unterminated string literal;" + Path.Combine(dir, "A.cs") + ";" }, File.ReadAllLines(Path.Combine(dir, "messages.csv")));
        }

        /// <summary>
        /// Statement and expression bodies, interface and abstract members, accessors, indexers (one with two
        /// parameters), field and parameter defaults, array initializers, switch sections (stacked labels, braces, break,
        /// return, goto case), out/ref arguments in a single-statement if, a switch section, an expression body, a
        /// condition and a loop, postfix ++ beside binary and unary operators, a cast of a negation, "\\a" in strings and
        /// yield break.
        /// </summary>
        [Fact]
        public void BodiesAndInitializersRunUnderNode()
        {
            var xml = Run.SmallProgram(@"using System;
using System.Collections.Generic;
namespace N
{
    public interface IShape
    {
        int Area();
        string Name { get; }
    }
    public abstract class Shape : IShape
    {
        public abstract int Area();
        public virtual string Name => ""shape"";
        public string Tag { get; protected set; }
    }
    public class Rect : Shape
    {
        int w = 2;
        int h;
        static int[] Sizes = { 1, 2, 3 };
        public int H { get { return h; } set { h = value; } }
        public int W { get => w; set => w = value; }
        public int this[int i] { get { return Sizes[i]; } }
        public Rect(int h = 3, string tag = ""r"") { this.h = h; Tag = tag; }
        public override int Area() => w * h;
        public override string Name { get { return ""rect""; } }
        public void Grow(int by = 1) => w += by;
    }
    public class Grid
    {
        public int this[int r, int c] { get { return r * 10 + c; } }
    }
    public class Program
    {
        static int hi;
        static void Split(int v, out int high, ref int count) { high = v / 10; count++; }
        static bool Try(int v, out int r) { r = v * 2; return v > 0; }
        static void Step(ref int c) => Split(99, out hi, ref c);
        static string Kind(int k)
        {
            string r = """";
            switch (k)
            {
                case 0:
                case 1:
                    r = ""low"";
                    break;
                case 2:
                {
                    return ""two"";
                }
                case 3:
                    r = ""three+"";
                    goto case 0;
                default:
                    r = ""many"";
                    break;
            }
            return r;
        }
        static IEnumerable<int> Gen(int n)
        {
            for (int i = 0; i < 10; i++)
            {
                if (i >= n) yield break;
                yield return i * 2;
            }
            Console.WriteLine(""end"");
        }
        public static void Main(string[] args)
        {
            Rect rect = new Rect();
            rect.W = 4;
            rect.Grow();
            IShape s = rect;
            int[] local = new int[] { 5, 6 };
            int[] more = { 7, 8 };
            string[] names = new[] { ""a"", ""b"" };
            Console.WriteLine(s.Name + "" "" + s.Area() + "" "" + rect.H + "" "" + rect[2] + "" "" + new Grid()[1, 2] + "" "" + rect.Tag + "" "" + local[1] + more[0] + names[1]);
            Console.WriteLine(Kind(1) + "" "" + Kind(2) + "" "" + Kind(3) + "" "" + Kind(9));
            int h = 0;
            int count = 0;
            if (count == 0)
                Split(42, out h, ref count);
            switch (count)
            {
                case 1:
                    Split(57, out h, ref count);
                    break;
            }
            Step(ref count);
            int t;
            int total = 0;
            if (Try(4, out t))
                total = t;
            for (int i = 0; i < 3; i++) { int x; Try(i, out x); total += x; }
            Console.WriteLine(h + "" "" + count + "" "" + hi + "" "" + total);
            int p = 3, q = 4;
            int z = p++ + q;
            int m = -p++;
            double d = -2.7;
            string g = """";
            foreach (int v in Gen(3))
                g += v;
            Console.WriteLine(z + "" "" + m + "" "" + p + "" "" + (int)-d + "" "" + @""c:\dir\a.txt"" + "" "" + ""x\\a"" + "" "" + g);
        }
    }
}
", "JS");
            Assert.Contains(" 0 error(s)", Run.Converter(xml));
            Assert.Equal("rect 15 3 3 12 r 67b\nlow two low many\n5 3 9 14\n7 -4 5 2 c:\\dir\\a.txt x\\a 024", RunJs(xml).Replace("\r", ""));
        }

        /// <summary>
        /// Lambdas inside lambdas (in a block body, as a call argument, as the body of another lambda), lambdas as
        /// field and property defaults, whose bodies end with their token list rather than at a ';', and a lambda
        /// body with nested square brackets.
        /// </summary>
        [Fact]
        public void NestedLambdasAndLambdaDefaultsStayCSharp()
        {
            var xml = Run.SmallProgram(@"using System;
namespace L
{
    public delegate int IntOp(int x);
    public delegate IntOp MakeOp(int y);
    public class Program
    {
        static IntOp Inc = x => x + 1;
        public IntOp Dec { get; set; } = x => x - 1;
        static int Apply(IntOp f, int v) { return f(v); }
        public static void Main(string[] args)
        {
            IntOp f = x => { IntOp g = z => z + x; return g(x) * 10; };
            int k = Apply(a => Apply(b => a * b, a + 1), 3);
            MakeOp mk = y => x => x + y;
            IntOp add3 = mk(3);
            int[] a = { 5, 6, 7 };
            int[] idx = { 1 };
            Console.WriteLine(f(2) + "" "" + k + "" "" + add3(4) + "" "" + Inc(1) + "" "" + new Program().Dec(1));
            Console.WriteLine(Apply(x => a[Math.Max(idx[0], x)], 0) + "" "" + Apply(x => a[Math.Max(idx[0], x)], 2));
        }
    }
}
", "CSharp");
            Assert.Contains(" 0 error(s)", Run.Converter(xml));
            Assert.Equal(new[] { "40 12 7 2 0", "6 7" }, RunCSharp(xml, "L"));
        }

        /// <summary>
        /// A file with no namespace: explicit interface members, in/out type parameters, yield break in a loop, foreach
        /// with var over List&lt;int?&gt;, and a delegate as the file's last declaration.
        /// </summary>
        [Fact]
        public void MembersAndTypesOfAFileWithoutNamespaceStayCSharp()
        {
            var xml = Run.SmallProgram(@"using System;
using System.Collections.Generic;
public interface IHas { int Size { get; } int Area(); }
public interface IProducer<out T> { T Make(); }
public interface IConsumer<in T> { int Take(T x); }
public class Box : IHas, IProducer<string>, IConsumer<string>
{
    int IHas.Size { get { return 7; } }
    int IHas.Area() { return 12; }
    public string Make() { return ""made""; }
    public int Take(string x) { return x.Length; }
}
public class Program
{
    static IEnumerable<int> Gen(int n)
    {
        for (int i = 0; i < 10; i++)
        {
            if (i >= n) yield break;
            yield return i * 2;
        }
        Console.WriteLine(""end"");
    }
    static int Add(int a, int b) { return a + b; }
    public static void Main(string[] args)
    {
        IHas h = new Box();
        IProducer<string> p = new Box();
        IConsumer<string> c = new Box();
        Console.WriteLine(h.Size + "" "" + h.Area() + "" "" + p.Make() + "" "" + c.Take(""hello""));
        foreach (int v in Gen(3))
            Console.WriteLine(v);
        List<int?> l = new List<int?> { 1, null };
        foreach (var x in l)
            Console.WriteLine(x == null);
        Op f = Add;
        Console.WriteLine(f(2, 3));
    }
}
public delegate int Op(int a, int b);
", "CSharp");
            Assert.Contains(" 0 error(s)", Run.Converter(xml));
            Assert.Equal(new[] { "7 12 made 5", "0", "2", "4", "False", "True", "5" }, RunCSharp(xml, "NoName"));
        }

        [Fact]
        public void ParseErrorInABodyIsReportedAndTheRestConverts()
        {
            var xml = Run.SmallProgram(@"using System;
namespace P
{
    public class Program
    {
        static int Broken()
        {
            int x = 1 + ;
            return x;
        }
        static int Fine() => 5;
        public static void Main(string[] args)
        {
            Console.WriteLine(""fine "" + Fine());
        }
    }
}
", "JS");
            Assert.Contains(" 1 error(s)", Run.Converter(xml));
            var dir = Path.GetDirectoryName(xml);
            Assert.Equal(new[] { "ERROR;Bad expression;" + Path.Combine(dir, "A.cs") + ";" }, File.ReadAllLines(Path.Combine(dir, "messages.csv")));
            Assert.Equal("fine 5", RunJs(xml));
        }
    }
}
