/*
 * Converts a small MSTest class to Python and checks that the result runs under unittest, writing
 * the source and project file to a temporary directory and inspecting the Python test output.
 */
using System.IO;
using Xunit;

namespace VelraVex.Tests
{
    public class UnitTestConversionTests
    {
        [Fact]
        public void TestClassRunsUnderPythonUnittest()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            // SetUp sets v to 40, so Adds checks 40 + 2 == 42 and Compares checks 40 > 50.
            File.WriteAllText(Path.Combine(dir, "T.cs"), "using Microsoft.VisualStudio.TestTools.UnitTesting;\nnamespace Calc\n{\n"
                + "    [TestClass]\n    public class CalcTests\n    {\n        int v;\n"
                + "        [TestInitialize]\n        public void SetUp() { v = 40; }\n"
                + "        [TestMethod]\n        public void Adds() { Assert.AreEqual(42, v + 2); }\n"
                + "        [TestMethod]\n        public void Compares() { Assert.IsTrue(v > 50); }\n    }\n}\n");
            var xml = Path.Combine(dir, "t.xml");
            File.WriteAllText(xml, "<project><source>T.cs</source><lang>Python</lang><target>out</target></project>");
            // The Python run is only meaningful once the converter reports no errors.
            Assert.Contains("0 error(s)", Run.Converter(xml));
            // Both tests run after the set-up: Adds passes, Compares fails.
            var output = Run.Tool("python3", "-m unittest Calc.CalcTests", Path.Combine(dir, "out"), false);
            Assert.Contains("Ran 2 tests", output);
            Assert.Contains("FAILED (failures=1)", output);
            // The failure is expected under the name testCompares, not Compares.
            Assert.Contains("in testCompares", output);
        }
    }
}
