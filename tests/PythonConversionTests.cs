/*
 * Converts C# to Python and runs the results with python3 as modules from the output folder. The
 * shipped example is compared with expected.txt. Small programs built by Convert check increments,
 * unset statics, loop counters, multi-resource using, base imports, nested statics, missed lookups
 * and string joining. A library project checks the generated setup.py and an import of a converted
 * class. Convert only converts and returns the temp folder, so each test chooses how to run or
 * inspect the output.
 */
using System.IO;
using Xunit;

namespace VelraVex.Tests
{
    public class PythonConversionTests
    {
        [Fact]
        public void ExampleConvertsAndRunsUnderPython()
        {
            var dir = Run.ExampleCopy();
            Assert.Contains("0 error(s)", Run.Converter(Path.Combine(dir, "python.xml")));
            // -m Example.Program runs from out/python, so the namespace must become an importable
            // package there.
            var output = Run.Tool("python3", "-m Example.Program", Path.Combine(dir, "out", "python"));
            Assert.Equal(File.ReadAllLines(Path.Combine(dir, "expected.txt")), output.TrimEnd().Split('\n'));
        }

        [Fact]
        public void IncrementsAndUnsetStaticsKeepTheirValues()
        {
            // n is never assigned, so the Python code must still give it its default 0 before Next
            // reads it.
            var dir = Convert("static int n;\n        static int Next() { return ++n; }\n",
                "int a = 1; int b = a++; int c = ++a; Console.WriteLine(a + \" \" + b + \" \" + c + \" \" + Next());");
            // b takes a's old value 1 and c the value 3 after ++a, so a ends at 3. Next raises n
            // from 0 to 1.
            Assert.Equal("3 1 3 1", Run.Tool("python3", "-m P.Program", Path.Combine(dir, "out")).Trim());
        }

        /// <summary>A counter declared before a for loop with a step above one holds, after the loop, the first value
        /// past the bound, and a using statement with two resources nests two with statements.</summary>
        [Fact]
        public void LoopCounterAfterItsLoopAndTwoResourceUsing()
        {
            // Res logs its name on Dispose, so Log records the order in which the two resources
            // are released.
            var dir = Convert("class Res : IDisposable { public static string Log = \"\"; string n; public Res(string n) { this.n = n; } public void Dispose() { Log += n; } }\n",
                "int i; for (i = 0; i < 10; i += 3) { } int k; for (k = 10; k > 0; k -= 3) { }\n"
                + "            using (Res a = new Res(\"a\"), b = new Res(\"b\")) { Res.Log += \"-\"; }\n"
                + "            Console.WriteLine(i + \" \" + k + \" \" + Res.Log);");
            // i passes 0, 3, 6, 9 and stops at 12; k passes 10, 7, 4, 1 and stops at -2. The body
            // writes "-", then b and a are disposed in reverse order, giving "-ba".
            Assert.Equal("12 -2 -ba", Run.Tool("python3", "-m P.Program", Path.Combine(dir, "out")).Trim());
        }

        /// <summary>A class imports its second base, an interface, and a nested class whose static field needs no
        /// static constructor is not called for one.</summary>
        [Fact]
        public void SecondBaseIsImportedAndNestedStaticsNeedNoStaticConstructor()
        {
            // c.F() comes from base class B as 3 and G() from interface IB as 4, so the sum is 7.
            // Inner.V is Math.Max(3, 2) = 3.
            Assert.Equal("7 3", Run.ConvertAndRun("using System;\nnamespace P\n{\n    public interface IB { int G(); }\n"
                + "    public class B { public int F() { return 3; } }\n    public class C : B, IB { public int G() { return 4; } }\n"
                + "    public class Outer\n    {\n        public class Inner { public static int V = Math.Max(3, 2); }\n    }\n"
                + "    public class Program\n    {\n        public static void Main(string[] args)\n        {\n"
                + "            C c = new C();\n            Console.WriteLine((c.F() + c.G()) + \" \" + Outer.Inner.V);\n        }\n    }\n}\n", "Python"));
        }

        [Fact]
        public void MissedIntLookupGivesZeroAndBoolsAndDoublesJoinStrings()
        {
            // The empty members string means Program holds only Main.
            var dir = Convert("",
                "Dictionary<string, int> d = new Dictionary<string, int>(); int v; bool ok = d.TryGetValue(\"x\", out v); double half = 7 / 2.0;"
                + " Console.WriteLine(\"miss \" + v + \" \" + ok + \" \" + half);");
            // The missed lookup leaves v at 0, ok prints as False and 7 / 2.0 prints as 3.5.
            Assert.Equal("miss 0 False 3.5", Run.Tool("python3", "-m P.Program", Path.Combine(dir, "out")).Trim());
        }

        [Fact]
        public void LibraryGetsSetupPyFromItsKeys()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "L.cs"), "namespace Lib\n{\n    public class Calc\n    {\n"
                + "        public static int Twice(int x) { return x * 2; }\n    }\n}\n");
            var xml = Path.Combine(dir, "l.xml");
            // Each pysetupkey element becomes an argument of setup(). A val containing '|' becomes
            // a list of its parts, as install_requires shows.
            File.WriteAllText(xml, "<project><source>L.cs</source><lang>Python</lang><target>out</target>"
                + "<pysetupkey nam=\"name\" val=\"lib\"/><pysetupkey nam=\"install_requires\" val=\"a|b\"/></project>");
            Assert.Contains("0 error(s)", Run.Converter(xml));
            var setup = File.ReadAllText(Path.Combine(dir, "out", "setup.py")).Replace("\r\n", "\n");
            // The file is compared after turning "\r\n" into "\n", so the check does not depend on
            // the line endings written.
            Assert.Equal("from setuptools import (setup, find_packages)\n\nsetup(\n    name = 'lib',\n"
                + "    install_requires = [\n        'a',\n        'b'\n    ],\n    packages=find_packages()\n)\n", setup);
            // Importing the Calc module of package Lib with out as working directory runs Twice(3)
            // = 6.
            Assert.Equal("6", Run.Tool("python3", "-c \"from Lib.Calc import Calc; print(Calc.Twice(3))\"", Path.Combine(dir, "out")).Trim());
        }

        /// <summary>Converts a program class P.Program with the given members and Main body to Python in a temp folder.</summary>
        static string Convert(string members, string main)
        {
            // members is inserted before Main and must end with its own newline. main becomes the
            // one-line body of Main.
            var xml = Run.SmallProgram("using System;\nusing System.Collections.Generic;\nnamespace P\n{\n    public class Program\n    {\n        "
                + members + "        public static void Main(string[] args) { " + main + " }\n    }\n}\n", "Python");
            var dir = Path.GetDirectoryName(xml);
            Assert.Contains("0 error(s)", Run.Converter(xml));
            return dir;
        }
    }
}
