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
            Engine.Initialize(Run.Dir);
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "A.cs"), "");
            var xml = Path.Combine(dir, "p.xml");
            File.WriteAllText(xml, "<project><source>A.cs</source><lang>PHP</lang><target>out/php</target><targetdoc>doc</targetdoc>"
                + "<doctitle>T</doctitle><targetbom>false</targetbom><condition>PHP</condition><ignorednamespace>Skip</ignorednamespace>"
                + "<packagepref net=\"velravex\" target=\"rt\"/><pysetupkey nam=\"name\" val=\"x\"/></project>");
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
            Assert.Equal(first.Conditions.OrderBy(c => c), second.Conditions.OrderBy(c => c));
            Assert.Equal(first.IgnoredNamesps, second.IgnoredNamesps);
            Assert.Equal(first.PackagePrefs, second.PackagePrefs);
            Assert.Equal(first.PySetupKeys, second.PySetupKeys);
        }
    }
}
