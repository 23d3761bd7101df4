using System.IO;
using System.Linq;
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
            var xml = Run.SmallProgram("using System;\nnamespace P\n{\n    public class Program\n    {\n"
                + "        public static void Main(string[] args)\n        {\n            bool t = true; bool f = 1 > 2;\n"
                + "            Console.WriteLine(t); Console.Write(f); Console.WriteLine();\n"
                + "            Console.WriteLine(\"x \" + f + \" \" + t.ToString());\n"
                + "            Console.WriteLine(string.Format(\"{0} {1}\", t, f) + $\" {f}\");\n        }\n    }\n}\n", lang);
            var dir = Path.GetDirectoryName(xml);
            if (lang == "Rust")
                File.WriteAllText(xml, File.ReadAllText(xml).Replace("<target>out</target>", "<target>rust/src</target>"));
            Assert.Contains(" 0 error(s)", Run.Converter(xml));
            var output = Path.Combine(dir, "out");
            switch (lang)
            {
                case "Java":
                    Run.Tool("javac", "-encoding UTF-8 -d classes " + string.Join(" ", Directory.GetFiles(output, "*.java", SearchOption.AllDirectories).Select(f => "\"" + f + "\"")), dir);
                    output = Run.Tool("java", "-cp classes P.Program", dir);
                    break;
                case "Python": output = Run.Tool("python3", "-m P.Program", output); break;
                case "PHP": output = Run.Tool("php", Path.Combine("P", "Program.php"), output); break;
                case "JS": output = Run.Tool("node", "index.js", output); break;
                default:
                    output = RustConversionTests.CargoRun(Path.Combine(dir, "rust"));
                    break;
            }
            Assert.Equal("True\nFalse\nx False True\nTrue False False", output.TrimEnd().Replace("\r", ""));
        }
    }
}
