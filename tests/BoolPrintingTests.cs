using Xunit;

namespace VelraVex.Tests
{
    public class BoolPrintingTests
    {
        /// <summary>
        /// A bool printed, joined to a string or formatted reads True/False as in C#, not as the target's own
        /// true/false or 1/empty; so does one from comparing enums or unsigned values.
        /// </summary>
        [Theory]
        [InlineData("Java")]
        [InlineData("Python")]
        [InlineData("PHP")]
        [InlineData("JS")]
        [InlineData("Rust")]
        public void BoolsPrintAsInCSharp(string lang)
        {
            Assert.Equal("True\nFalse\nx False True\nTrue False False\nFalse\nTrue True", Run.ConvertAndRun("using System;\nnamespace P\n{\n"
                + "    public enum Lv { Low = 1, Mid = 2, High = 3 }\n    public class Program\n    {\n"
                + "        public static void Main(string[] args)\n        {\n            bool t = true; bool f = 1 > 2;\n"
                + "            Console.WriteLine(t); Console.Write(f); Console.WriteLine();\n"
                + "            Console.WriteLine(\"x \" + f + \" \" + t.ToString());\n"
                + "            Console.WriteLine(string.Format(\"{0} {1}\", t, f) + $\" {f}\");\n"
                + "            Lv v = Lv.Mid; bool g = v > Lv.Low; uint u1 = 5, u2 = 7;\n"
                + "            Console.WriteLine(v >= Lv.High); Console.WriteLine(g + \" \" + (u1 < u2));\n        }\n    }\n}\n", lang));
        }
    }
}
