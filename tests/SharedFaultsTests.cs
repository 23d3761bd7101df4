using Xunit;

namespace VelraVex.Tests
{
    /// <summary>Generator rules shared by every target language, checked by running JS and Python output.</summary>
    public class SharedFaultsTests
    {
        /// <summary>Converts a class P.Program with the given members and Main body, runs it and returns its output.</summary>
        static string ConvertRun(string lang, string members, string main)
        {
            return Run.ConvertAndRun("using System;\nnamespace P\n{\n    public enum Kind { Small, Big }\n    public class Program\n    {\n        "
                + members + "        public static void Main(string[] args) { " + main + " }\n    }\n}\n", lang);
        }

        [Theory]
        [InlineData("JS")]
        [InlineData("Python")]
        public void EnumJoinedToStringGivesItsName(string lang)
        {
            Assert.Equal("kind Big!", ConvertRun(lang, "", "Kind k = Kind.Big; Console.WriteLine(\"kind \" + k + \"!\");"));
        }

        [Theory]
        [InlineData("JS")]
        [InlineData("Python")]
        public void CharIncrementsStepTheLetter(string lang)
        {
            Assert.Equal("bdd", ConvertRun(lang, "",
                "char ch = 'a'; ch++; ++ch; ch--; char d = ch++; char e = ++ch; Console.WriteLine(d.ToString() + e + ch);"));
        }

        [Theory]
        [InlineData("JS")]
        [InlineData("Python")]
        public void StaticAutoPropertyKeepsOneValue(string lang)
        {
            Assert.Equal("5", ConvertRun(lang, "static int Count { get; set; }\n", "Count++; Count += 4; Console.WriteLine(Count);"));
        }
    }
}
