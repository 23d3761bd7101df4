using System;
using System.Diagnostics;
using System.IO;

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
