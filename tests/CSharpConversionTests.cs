using System.IO;
using Xunit;

namespace VelraVex.Tests
{
    public class CSharpConversionTests
    {
        /// <summary>
        /// Builds the converted &lt;name&gt;.Core.csproj with the SDK (its netcoreapp2.0 can't be restored here, so
        /// net10.0) and runs the built program; returns its output lines.
        /// </summary>
        internal static string[] BuildAndRun(string projectDir, string name)
        {
            Run.Tool("dotnet", "build \"" + Path.Combine(projectDir, name + ".Core.csproj") + "\" -p:TargetFrameworks=net10.0 -p:TargetFramework=net10.0", projectDir);
            var output = Run.Tool("dotnet", "\"" + Path.Combine(projectDir, "bin", "Debug", "net10.0", name + ".Core.dll") + "\"", projectDir);
            return output.TrimEnd().Replace("\r", "").Split('\n');
        }

        [Fact]
        public void ExampleConvertsToCSharpAndPrintsExpected()
        {
            var dir = Run.ExampleCopy();
            Assert.Contains(" 0 error(s)", Run.Converter(Path.Combine(dir, "csharp.xml")));
            Assert.True(File.Exists(Path.Combine(dir, "out", "csharp", "Example", "Example.Net.csproj")));
            Assert.Equal(File.ReadAllLines(Path.Combine(dir, "expected.txt")), BuildAndRun(Path.Combine(dir, "out", "csharp", "Example"), "Example"));
        }

        /// <summary>
        /// Auto-properties (with initializer, abstract, overridden), a static field with a computed initializer beside
        /// a written static constructor, lambdas (as values and among other arguments), a delegate call and a method
        /// group added to an event, generic methods (one calling a method of its constraint; calls with explicit type
        /// arguments, one of which can't be inferred), a collection initializer, ToString() on a char joined with chars,
        /// goto case to a section that declares a variable, a lambda given for a List&lt;int&gt; result, an extension
        /// method's out argument, a generic interface's method and indexer implemented for int, an override that
        /// redefines only get, and T[] with T = int[] stay C# that builds and runs as the source does.
        /// </summary>
        [Fact]
        public void MembersLambdasAndHandlersStayCSharp()
        {
            var xml = Run.SmallProgram(@"using System;
using System.Collections.Generic;
namespace P
{
    public delegate int Combine(int a, int b);
    public interface IHandler<T> { int Handle(T x); int this[int i] { get; } }
    public static class Ext { public static int Halve(this int x, out int rem) { rem = x % 2; return x / 2; } }
    public class Box<T> { public T[] Items; public Box(T[] items) { Items = items; } }
    public abstract class Base
    {
        private int v;
        public virtual int Val { get { return v; } set { v = value; } }
        public abstract string Title { get; }
        public virtual int Size { get; set; }
        public string Tag { get; set; } = ""t"";
        protected Base(int c) { Size = c; }
    }
    public class Thing : Base, IHandler<int>
    {
        public static List<int> Items = new List<int>();
        public static int Made;
        static Thing() { Made = 5; }
        public event Combine Changed;
        public Thing(int c) : base(c) { }
        public override string Title { get { return ""thing""; } }
        public override int Size { get; set; }
        public int Fire() { return Changed(Size, Made); }
        public override int Val { get { return base.Val * 10; } }
        public int Handle(int x) { return x * 2; }
        public int this[int i] { get { return i + Size; } }
    }
    public class Res : IDisposable
    {
        public static string Log = """";
        string n;
        public Res(string n) { this.n = n; }
        public void Dispose() { Log += n; }
    }
    public class Program
    {
        static int Apply(Combine f, int x, int y) { return f(x, y); }
        static int Sub(int a, int b) { return a - b; }
        static List<int> Make(Combine f) { return new List<int> { f(2, 3), f(3, 4) }; }
        static T First<T>(List<T> xs) { return xs[0]; }
        static T Max<T>(T a, T b) where T : IComparable<T> { return a.CompareTo(b) >= 0 ? a : b; }
        static List<U> Pair<T, U>(T a, U b) { return new List<U> { b, b }; }
        static string Name(int k)
        {
            switch (k)
            {
                case 1:
                    string s = ""one"";
                    return s;
                case 2:
                    goto case 1;
                default:
                    return ""other"";
            }
        }
        public static void Main(string[] args)
        {
            Thing t = new Thing(3);
            Thing.Items.Add(t.Size);
            t.Size += 2;
            Combine add = (a, b) => a + b;
            Combine mul = (a, b) => { int r = a * b; return r; };
            t.Changed += Sub;
            Console.WriteLine(t.Title + "" "" + t.Size + "" "" + t.Tag + "" "" + Thing.Items.Count + "" "" + Thing.Made);
            Console.WriteLine(Apply(add, 2, 3) + "" "" + Apply(mul, 2, 3) + "" "" + Apply((p, q) => p - q, 9, 4) + "" "" + t.Fire());
            List<int> xs = new List<int> { 4, 5 };
            char d = 'a', e = 'b';
            Console.WriteLine(First(xs) + "" "" + xs.Count + "" "" + (d.ToString() + e + d) + "" "" + Name(2) + "" "" + Name(3));
            using (Res r1 = new Res(""a""), r2 = new Res(""b""))
                Res.Log += ""-"";
            Console.WriteLine(Max<int>(3, 4) + "" "" + Max(""a"", ""b"") + "" "" + Pair<int, string>(1, null).Count + "" "" + Res.Log);
            var l = Make((p, q) => p * q);
            var it = new Box<int[]>(new int[][] { new int[] { 1, 2 } }).Items;
            IHandler<int> ih = t;
            int rem, h = 7.Halve(out rem);
            t.Val = 4;
            Console.WriteLine(l[1] + "" "" + it[0][1] + "" "" + ih.Handle(21) + "" "" + ih[1] + "" "" + h + "" "" + rem + "" "" + t.Val);
        }
    }
}
", "CSharp");
            Assert.Contains(" 0 error(s)", Run.Converter(xml));
            Assert.Equal(new[] { "thing 5 t 1 5", "5 6 5 0", "4 2 aba one other", "4 b 2 -ba", "12 2 42 6 3 1 40" }, BuildAndRun(Path.Combine(Path.GetDirectoryName(xml), "out", "P"), "P"));
        }
    }
}
