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
            Assert.Contains("Xml file '" + missing + "' not found", Run.Converter(missing));

            var bad = Path.Combine(dir, "bad.xml");
            File.WriteAllText(bad, "not xml");
            Assert.Contains("Bad xml file '" + bad + "': ", Run.Converter(bad));

            var noTarget = Path.Combine(dir, "notarget.xml");
            File.WriteAllText(noTarget, "<project><lang>JS</lang></project>");
            Assert.Contains("Bad xml file '" + noTarget + "': target path not found in file", Run.Converter(noTarget));
        }
    }
}
