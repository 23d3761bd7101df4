using Xunit;

namespace VelraVex.Tests
{
    /// <summary>Statements the script targets once got wrong, checked by running the converted program.</summary>
    public class ScriptFaultsTests
    {
        /// <summary>Converts a namespace P holding the given classes (Main in P.Program), runs it and returns its lines.</summary>
        static string ConvertRun(string lang, string classes)
        {
            return Run.ConvertAndRun("using System;\nnamespace P\n{\n" + classes + "}\n", lang);
        }

        [Theory]
        [InlineData("JS")]
        [InlineData("Python")]
        public void TypedCatchesTakeOnlyTheirExceptionAndPassTheRestOn(string lang)
        {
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
            Assert.Equal("1 1\n2 4\n3 9\nend 4 16", ConvertRun(lang,
                "    public class Program\n    {\n"
                + "        static bool Next(ref int n, out int sq) { n++; sq = n * n; return n < 4; }\n"
                + "        public static void Main(string[] args)\n        {\n"
                + "            int n = 0; int sq;\n"
                + "            while (Next(ref n, out sq)) Console.WriteLine(n + \" \" + sq);\n"
                + "            Console.WriteLine(\"end \" + n + \" \" + sq);\n"
                + "        }\n    }\n"));
        }

        [Theory]
        [InlineData("Python")]
        [InlineData("Rust")]
        public void PostIncrementInReturnHappensAfterTheValue(string lang)
        {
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
            Assert.Equal("x=1\nafter 1", ConvertRun("Python",
                "    public class Program\n    {\n        public static void Main(string[] args)\n        {\n"
                + "            int x = 0;\n"
                + "            switch (x++) { case 0: Console.WriteLine(\"x=\" + x); break; default: Console.WriteLine(\"other\"); break; }\n"
                + "            Console.WriteLine(\"after \" + x);\n"
                + "        }\n    }\n"));
        }
    }
}
