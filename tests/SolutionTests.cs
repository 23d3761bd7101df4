/*
 * Covers two parts of project handling. One test reads a project file, saves it and reads the
 * saved file back, checking that each setting survives. The other converts a project whose Main
 * lives in one part of a partial class and whose project file removes a file, then runs the
 * output.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace VelraVex.Tests
{
    public class SolutionTests
    {
        [Fact]
        public void SavedProjectFileReadsBackToTheSameSettings()
        {
            // Solution reads settings through the engine's static tables, so they are filled
            // before any Solution is made.
            Engine.Initialize(Run.Dir);
            var dir = Directory.CreateTempSubdirectory().FullName;
            // An empty A.cs gives the <source> entry a real file on disk.
            File.WriteAllText(Path.Combine(dir, "A.cs"), "");
            var xml = Path.Combine(dir, "p.xml");
            // Each setting gets a value unlike its default. Examples: PHP rather than the
            // constructor's CSharp, and targetbom false. This way, a setting that Save drops shows
            // up as a mismatch after reading back.
            File.WriteAllText(xml, "<project><source>A.cs</source><lang>PHP</lang><target>out/php</target><targetdoc>doc</targetdoc>"
                + "<doctitle>T</doctitle><targetbom>false</targetbom><condition>PHP</condition><ignorednamespace>Skip</ignorednamespace>"
                + "<packagepref net=\"velravex\" target=\"rt\"/><pysetupkey nam=\"name\" val=\"x\"/></project>");
            // Made with TargetLang.CSharp, so the PHP checked below can only have come from the
            // file.
            var first = new Solution(TargetLang.CSharp);
            first.Open(xml);

            var saved = Path.Combine(dir, "saved.xml");
            first.Save(saved);
            Assert.Contains("<project version=\"" + Engine.Version + "\">", File.ReadAllText(saved));

            var second = new Solution(TargetLang.CSharp);
            second.Open(saved);
            Assert.Equal(first.Sources, second.Sources);
            Assert.Equal(TargetLang.PHP, second.Lang);
            Assert.Equal(first.TargetPath, second.TargetPath);
            Assert.Equal(first.TargetDocPath, second.TargetDocPath);
            Assert.Equal("T", second.DocTitle);
            Assert.False(second.OutBom);
            // The conditions are sorted before comparing, so only their set must match, not their
            // order.
            Assert.Equal(first.Conditions.OrderBy(c => c), second.Conditions.OrderBy(c => c));
            Assert.Equal(first.IgnoredNamesps, second.IgnoredNamesps);
            Assert.Equal(first.PackagePrefs, second.PackagePrefs);
            Assert.Equal(first.PySetupKeys, second.PySetupKeys);
        }

        /// <summary>
        /// A project that takes its folder's files but removes sub\Old.cs, with Main in the second part of a partial
        /// MyProgram: the start calls MyProgram's Main with empty args.
        /// </summary>
        [Theory]
        [InlineData("JS")]
        [InlineData("Python")]
        [InlineData("PHP")]
        public void StartOfAPartialMainClassWithRemovedFile(string lang)
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            // sub\Old.cs defines a second Helper whose Value returns "old". The expected "new"
            // line therefore shows that the Remove entry kept it out of the conversion.
            File.WriteAllText(Path.Combine(dir, "P.csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><OutputType>Exe</OutputType>"
                + "<TargetFramework>netcoreapp3.1</TargetFramework></PropertyGroup><ItemGroup><Compile Include=\"A.cs\" /><Compile Include=\"B.cs\" />"
                + "<Compile Remove=\"sub\\Old.cs\" /></ItemGroup></Project>");
            File.WriteAllText(Path.Combine(dir, "A.cs"), "namespace P { partial class MyProgram { static string Other() { Helper h = new Helper(); return h.Value(); } }\n"
                + "public class Helper { public string Value() { return \"new\"; } } }");
            File.WriteAllText(Path.Combine(dir, "B.cs"), "using System;\nnamespace P { public partial class MyProgram { public static void Main(string[] args) {\n"
                + "Console.WriteLine(Other()); Console.WriteLine(\"args \" + args.Length); } } }");
            File.WriteAllText(Path.Combine(dir, "sub", "Old.cs"), "namespace P { public class Helper { public string Value() { return \"old\"; } } }");
            var xml = Path.Combine(dir, "p.xml");
            File.WriteAllText(xml, "<project><source>P.csproj</source><lang>" + lang + "</lang><target>out</target><targetbom>false</targetbom></project>");
            Assert.Contains(" 0 error(s)", Run.Converter(xml));
            var output = Path.Combine(dir, "out");
            // Each language is started at MyProgram, not Program, because that class holds Main:
            // Python as module P.MyProgram, PHP through P/MyProgram.php, and JS through index.js.
            output = lang == "JS" ? Run.Tool("node", "index.js", output)
                : lang == "Python" ? Run.Tool("python3", "-m P.MyProgram", output) : Run.Tool("php", Path.Combine("P", "MyProgram.php"), output);
            // "args 0" shows that the generated start called Main with an empty argument array.
            Assert.Equal("new\nargs 0", output.TrimEnd().Replace("\r", ""));
        }
    }
}
