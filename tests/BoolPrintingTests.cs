using Xunit;

namespace VelraVex.Tests
{
    public class BoolPrintingTests
    {
        /// <summary>
        /// A bool printed, joined to a string or formatted reads True/False as in C#, not as the target's own
        /// true/false or 1/empty.
        /// </summary>
        [Theory]
        [InlineData("Java")]
        [InlineData("Python")]
        [InlineData("PHP")]
        [InlineData("JS")]
        [InlineData("Rust")]
        public void BoolsPrintAsInCSharp(string lang)
        {
            Assert.Equal("True\nFalse\nx False True\nTrue False False", Run.ConvertAndRun("using System;\nnamespace P\n{\n    public class Program\n    {\n"
                + "        public static void Main(string[] args)\n        {\n            bool t = true; bool f = 1 > 2;\n"
                + "            Console.WriteLine(t); Console.Write(f); Console.WriteLine();\n"
                + "            Console.WriteLine(\"x \" + f + \" \" + t.ToString());\n"
                + "            Console.WriteLine(string.Format(\"{0} {1}\", t, f) + $\" {f}\");\n        }\n    }\n}\n", lang));
        }
    }
}
