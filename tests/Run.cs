using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace VelraVex.Tests
{
    /// <summary>
    /// Starts programs as a user does: the converter is the built GalnoDor.dll beside the tests, with its data
    /// folders; converted outputs are run with their language's own tools.
    /// </summary>
    static class Run
    {
        public static string Dir => AppDomain.CurrentDomain.BaseDirectory;

        public static string Repo
        {
            get
            {
                var d = new DirectoryInfo(Dir);
                while (!File.Exists(Path.Combine(d.FullName, "GalnoDor.csproj")))
                    d = d.Parent;
                return d.FullName;
            }
        }

        /// <summary>A fresh copy of example/ (sources, project files, expected.txt) in a temp folder.</summary>
        public static string ExampleCopy()
        {
            var src = Path.Combine(Repo, "example");
            var dst = Directory.CreateTempSubdirectory("example").FullName;
            foreach (var f in Directory.GetFiles(src))
                File.Copy(f, Path.Combine(dst, Path.GetFileName(f)));
            return dst;
        }

        /// <summary>
        /// A console project of one file in a temp folder, with a project file for lang writing to out/;
        /// returns the project file's path.
        /// </summary>
        public static string SmallProgram(string source, string lang)
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "A.cs"), source);
            File.WriteAllText(Path.Combine(dir, "P.csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><OutputType>Exe</OutputType>"
                + "<EnableDefaultItems>false</EnableDefaultItems></PropertyGroup><ItemGroup><Compile Include=\"A.cs\" /></ItemGroup></Project>");
            var xml = Path.Combine(dir, "p.xml");
            File.WriteAllText(xml, "<project><source>P.csproj</source><lang>" + lang + "</lang><target>out</target><targetbom>false</targetbom></project>");
            return xml;
        }

        /// <summary>
        /// Converts a one-file console program whose Main is in P.Program (SmallProgram) to lang with 0 errors, runs
        /// the output with that language's own tools and returns what it printed, with LF line ends.
        /// </summary>
        public static string ConvertAndRun(string source, string lang)
        {
            return RunConverted(SmallProgram(source, lang), lang);
        }

        /// <summary>ConvertAndRun for a SmallProgram project file that the caller has added to.</summary>
        public static string RunConverted(string xml, string lang)
        {
            var dir = Path.GetDirectoryName(xml);
            // bin/main.rs names the crate after the folder above the target: the example manifest's package "rust".
            if (lang == "Rust")
                File.WriteAllText(xml, File.ReadAllText(xml).Replace("<target>out</target>", "<target>rust/src</target>"));
            Assert.Contains(" 0 error(s)", Converter(xml));
            var output = Path.Combine(dir, "out");
            switch (lang)
            {
                case "Java":
                    Tool("javac", "-encoding UTF-8 -d classes " + string.Join(" ", Directory.GetFiles(output, "*.java", SearchOption.AllDirectories).Select(f => "\"" + f + "\"")), dir);
                    output = Tool("java", "-cp classes P.Program", dir);
                    break;
                case "Python": output = Tool("python3", "-m P.Program", output); break;
                case "PHP": output = Tool("php", Path.Combine("P", "Program.php"), output); break;
                case "JS": output = Tool("node", "index.js", output); break;
                case "CSharp": output = string.Join("\n", CSharpConversionTests.BuildAndRun(Path.Combine(output, "P"), "P")); break;
                default: output = RustConversionTests.CargoRun(Path.Combine(dir, "rust")); break;
            }
            return output.TrimEnd().Replace("\r", "");
        }

        public static string Converter(string projectFile, string dll = null)
        {
            return Tool("dotnet", "\"" + (dll ?? Path.Combine(Dir, "GalnoDor.dll")) + "\" " + projectFile, null);
        }

        /// <summary>Runs a command and returns what it printed; fails on a non-zero exit code.</summary>
        public static string Tool(string file, string args, string workDir, bool mustSucceed = true)
        {
            var psi = new ProcessStartInfo(file, args)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = workDir ?? Dir,
            };
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (mustSucceed && p.ExitCode != 0)
                    throw new Exception(file + " " + args + " exited with " + p.ExitCode + ":\n" + output + err.Result);
                return output + err.Result;
            }
        }
    }
}
