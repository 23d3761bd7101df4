/*
 * Each test converts a small C# program in namespace P to one or more target languages, runs the
 * result with that language's own tools and compares the printed lines with what .NET prints for
 * the same source. ConvertRun is the one path to the converter for all of them. The programs are
 * built so that a wrong translation of the statement under test prints a different or extra line.
 * Examples: a typed catch that takes the wrong exception, or a side effect run at the wrong time
 * or the wrong number of times.
 */
using Xunit;

namespace VelraVex.Tests
{
    /// <summary>Statements the script targets once got wrong, checked by running the converted program.</summary>
    public class ScriptFaultsTests
    {
        /// <summary>Converts a namespace P holding the given classes (Main in P.Program), runs it and returns its lines.</summary>
        static string ConvertRun(string lang, string classes)
        {
            // The classes are wrapped in namespace P because Run.ConvertAndRun starts P.Program,
            // so each class list must hold a Program with Main. The output comes back trimmed at
            // the end and with LF line ends, which is why the expected strings use bare "\n".
            return Run.ConvertAndRun("using System;\nnamespace P\n{\n" + classes + "}\n", lang);
        }

        [Theory]
        [InlineData("JS")]
        [InlineData("Python")]
        public void TypedCatchesTakeOnlyTheirExceptionAndPassTheRestOn(string lang)
        {
            // In the first try, MyError is taken by its own catch. In the second, the inner catch
            // (OtherError) must not take a MyError, so the outer catch prints "outer deep". In the
            // third, a plain Exception matches neither typed catch. Any "wrong" line means a typed
            // catch took an exception it should pass on.
            Assert.Equal("my mine\nouter deep\nouter plain", ConvertRun(lang,
                "    public class MyError : Exception { public MyError(string m) : base(m) { } }\n"
                + "    public class OtherError : Exception { public OtherError(string m) : base(m) { } }\n"
                + "    public class Program\n    {\n        public static void Main(string[] args)\n        {\n"
                + "            try { throw new MyError(\"mine\"); }\n"
                + "            catch (MyError e) { Console.WriteLine(\"my \" + e.Message); }\n"
                + "            try { try { throw new MyError(\"deep\"); } catch (OtherError e) { Console.WriteLine(\"wrong \" + e.Message); } }\n"
                + "            catch (Exception e) { Console.WriteLine(\"outer \" + e.Message); }\n"
                + "            try { try { throw new Exception(\"plain\"); }\n"
                + "                catch (OtherError e) { Console.WriteLine(\"wrong \" + e.Message); }\n"
                + "                catch (MyError e) { Console.WriteLine(\"wrong \" + e.Message); } }\n"
                + "            catch (Exception e) { Console.WriteLine(\"outer \" + e.Message); }\n"
                + "        }\n    }\n"));
        }

        [Theory]
        [InlineData("JS")]
        [InlineData("Python")]
        public void RefOutCallInWhileConditionRunsOnEachPass(string lang)
        {
            // Trace: Next sets n and sq to 1 1, 2 4, 3 9, and returns true each time. The fourth
            // call makes n = 4 and sq = 16 and returns false. The final line therefore shows that
            // the call in the condition ran once more and wrote back both ref and out on the pass
            // that ended the loop.
            Assert.Equal("1 1\n2 4\n3 9\nend 4 16", ConvertRun(lang,
                "    public class Program\n    {\n"
                + "        static bool Next(ref int n, out int sq) { n++; sq = n * n; return n < 4; }\n"
                + "        public static void Main(string[] args)\n        {\n"
                + "            int n = 0; int sq;\n"
                + "            while (Next(ref n, out sq)) Console.WriteLine(n + \" \" + sq);\n"
                + "            Console.WriteLine(\"end \" + n + \" \" + sq);\n"
                + "        }\n    }\n"));
        }

        /// <summary>
        /// A default label before a case, disposing using resources in reverse, an else holding only a declaration, an
        /// enum out argument, and a method whose typed catch lets other exceptions pass on.
        /// </summary>
        [Theory]
        [InlineData("JS")]
        [InlineData("PHP")]
        [InlineData("Java")]
        public void SwitchUsingElseAndOutStatementsRunAsInDotNet(string lang)
        {
            // D(3) falls to default, which shares its body with case 1, giving "d1". The using
            // resources close b before a, and v closes after its body has set cnt to 0. The else
            // with only a declaration must still call F, so cnt becomes 1. G(1) throws a plain
            // Exception that G's MyEx catch passes on to Main.
            Assert.Equal("d1 two\nbody\nclose b\nclose a\nclose v\nTwo 2 1\nok 2\nG my\nMain plain", ConvertRun(lang,
                "    public enum Kind { Zero, One, Two }\n"
                + "    public class MyEx : Exception { }\n"
                + "    public class Res : IDisposable { public string N; public Res(string n) { N = n; } public void Dispose() { Console.WriteLine(\"close \" + N); } }\n"
                + "    public class Program\n    {\n"
                + "        static int cnt = 0;\n"
                + "        static int F() { cnt++; return cnt; }\n"
                + "        static string D(int x) { switch (x) { default: case 1: return \"d1\"; case 2: return \"two\"; } }\n"
                + "        static void K(out Kind k) { k = Kind.Two; }\n"
                + "        static void T(int k) { if (k == 0) throw new MyEx(); if (k == 1) throw new Exception(\"plain\"); }\n"
                + "        static void G(int k) { try { T(k); Console.WriteLine(\"ok \" + k); } catch (MyEx e) { Console.WriteLine(\"G my\"); } }\n"
                + "        public static void Main(string[] args)\n        {\n"
                + "            Console.WriteLine(D(3) + \" \" + D(2));\n"
                + "            using (Res a = new Res(\"a\"), b = new Res(\"b\")) { Console.WriteLine(\"body\"); }\n"
                + "            using (var v = new Res(\"v\")) { cnt = 0; }\n"
                + "            if (cnt > 0) { Console.WriteLine(cnt); } else { int unused = F(); }\n"
                + "            Kind k; K(out k);\n"
                + "            Console.WriteLine(k.ToString() + \" \" + (int)k + \" \" + cnt);\n"
                + "            try { G(2); G(0); G(1); } catch (Exception e) { Console.WriteLine(\"Main \" + e.Message); }\n"
                + "        }\n    }\n"));
        }

        /// <summary>A switch whose cases end in break inside a loop, and a counting-down for loop whose bound the body changes.</summary>
        [Theory]
        [InlineData("Python")]
        [InlineData("Rust")]
        public void SwitchBreaksAndChangingBoundInsideLoops(string lang)
        {
            // The bound k is re-read on each pass while the body raises it, giving i%3 results
            // 1,0,2,1,0. When i = 5 and k = 5, the loop stops. A break inside the switch must
            // leave only the switch; if it left the for loop, only the "10 10" line would appear.
            Assert.Equal("10 10\n9 99\n8 20\n7 10\n6 99\nk 5", ConvertRun(lang,
                "    public class Program\n    {\n        public static void Main(string[] args)\n        {\n"
                + "            int k = 0;\n"
                + "            for (int i = 10; i > k; i -= 1)\n            {\n"
                + "                k = k + 1;\n"
                + "                int r;\n"
                + "                switch (i % 3) { case 1: r = 10; break; case 2: r = 20; break; default: r = 99; break; }\n"
                + "                Console.WriteLine(i + \" \" + r);\n"
                + "            }\n"
                + "            Console.WriteLine(\"k \" + k);\n"
                + "        }\n    }\n"));
        }

        [Theory]
        [InlineData("Python")]
        [InlineData("Rust")]
        public void PostIncrementInReturnHappensAfterTheValue(string lang)
        {
            // Take returns 5 and only then raises count to 6. Both(1, 7) gives ++a = 2, so 20,
            // plus b-- = 7, making 27. This checks that a postfix returns the old value, not the
            // new one.
            Assert.Equal("5 6 27", ConvertRun(lang,
                "    public class Program\n    {\n"
                + "        static int count = 5;\n"
                + "        static int Take() { return count++; }\n"
                + "        static int Both(int a, int b) { return ++a * 10 + b--; }\n"
                + "        public static void Main(string[] args)\n        {\n"
                + "            int t = Take();\n"
                + "            Console.WriteLine(t + \" \" + count + \" \" + Both(1, 7));\n"
                + "        }\n    }\n"));
        }

        /// <summary>A postfix increment in a switch value has taken effect when the case body runs.</summary>
        [Fact]
        public void PostIncrementInSwitchValueHappensBeforeTheCases()
        {
            // The switch tests the old value 0, yet the case body already sees x = 1. "after 1"
            // shows that the increment ran once, not again after the switch.
            Assert.Equal("x=1\nafter 1", ConvertRun("Python",
                "    public class Program\n    {\n        public static void Main(string[] args)\n        {\n"
                + "            int x = 0;\n"
                + "            switch (x++) { case 0: Console.WriteLine(\"x=\" + x); break; default: Console.WriteLine(\"other\"); break; }\n"
                + "            Console.WriteLine(\"after \" + x);\n"
                + "        }\n    }\n"));
        }
    }
}
