/*
 * Checks how the converter starts from the command line. With no argument it prints a usage line.
 * It reports a missing, unreadable or target-less project file. It stops with a fatal error when
 * the C# folder beside the program is absent or holds a bad settings file.
 */
using System.IO;
using Xunit;

namespace VelraVex.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void WithoutArgumentPrintsUsage()
        {
            Assert.Equal("Usage:  GalnoDor.exe projectfile", Run.Converter("").Trim());
        }

        [Fact]
        public void ReportsMissingAndBadProjectFiles()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var missing = Path.Combine(dir, "none.xml");
            // The message quotes the path exactly as it was passed.
            Assert.Contains("Xml file '" + missing + "' not found", Run.Converter(missing));

            var bad = Path.Combine(dir, "bad.xml");
            File.WriteAllText(bad, "not xml");
            // Text that is not XML gives a parse message after the colon. Only the fixed start of
            // that message is checked.
            Assert.Contains("Bad xml file '" + bad + "': ", Run.Converter(bad));

            var noTarget = Path.Combine(dir, "notarget.xml");
            File.WriteAllText(noTarget, "<project><lang>JS</lang></project>");
            // A valid project with no target element is refused with its own message.
            Assert.Contains("Bad xml file '" + noTarget + "': target path not found in file", Run.Converter(noTarget));

            // An empty <target>, started with a full or a relative path: the run stops and the folder keeps its files.
            var emptyTarget = Path.Combine(dir, "empty.xml");
            File.WriteAllText(Path.Combine(dir, "A.cs"), "namespace Q { class A { static void Main() { } } }");
            File.WriteAllText(emptyTarget, "<project><source>A.cs</source><lang>JS</lang><target></target></project>");
            // An empty target counts as no target at all.
            Assert.Contains("Bad xml file '" + emptyTarget + "': target path not found in file", Run.Converter(emptyTarget));
            // Run from the folder with a relative name, the message quotes the name as given, not
            // a full path.
            Assert.Contains("Bad xml file 'empty.xml': target path not found in file",
                            Run.Tool("dotnet", "\"" + Path.Combine(Run.Dir, "GalnoDor.dll") + "\" empty.xml", dir));
            // The refused runs must leave the source, the project files and the folder in place.
            Assert.True(File.Exists(Path.Combine(dir, "A.cs")) && File.Exists(emptyTarget) && File.Exists(bad));
        }

        [Fact]
        public void StartUpStopsWithoutDataOrOnABadDescription()
        {
            // The program alone, without its C# folder beside it.
            var dir = Directory.CreateTempSubdirectory().FullName;
            // Only the program and its runtime config are copied, so no C# folder sits beside this
            // copy.
            foreach (var f in new[] { "GalnoDor.dll", "GalnoDor.runtimeconfig.json" })
                File.Copy(Path.Combine(Run.Dir, f), Path.Combine(dir, f));
            var xml = Path.Combine(dir, "p.xml");
            File.WriteAllText(xml, "<project><target>out</target></project>");
            var dll = Path.Combine(dir, "GalnoDor.dll");
            // The second argument runs the copied program instead of the built one.
            Assert.Equal("FATAL ERROR: initializing data, Directory '" + Path.Combine(dir, "C#") + "' not found",
                         Run.Converter(xml, dll).Trim());

            Directory.CreateDirectory(Path.Combine(dir, "C#"));
            foreach (var f in Directory.GetFiles(Path.Combine(Run.Dir, "C#")))
                File.Copy(f, Path.Combine(dir, "C#", Path.GetFileName(f)));
            // Broken.txt declares a property whose next line is a java line rather than get or
            // set.
            File.WriteAllText(Path.Combine(dir, "C#", "Broken.txt"), "class Broken\n  java Broken\nproperty size int\n  java {!}.size()\n");
            // The fatal message names the class and the rule that its property broke.
            Assert.Equal("FATAL ERROR in settings file(s) class Broken: Must be get or set in property", Run.Converter(xml, dll).Trim());
        }
    }
}
