/*
 * Checks that resources of a C# project reach converted programs. These are a .resx string read
 * through its Designer class, files embedded with EmbeddedResource and read as manifest streams,
 * and a data file copied on build. One hand-written project is converted to Java, JS and Python. A
 * theory runs another program through PHP, Rust and CSharp using the shared SmallProgram and
 * RunConverted helpers. WriteResx writes the three files behind a .resx string: the Designer
 * class, the .resx that points to a text file, and that text file.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace VelraVex.Tests
{
    public class ResourcesTests
    {
        /// <summary>
        /// A project with a .resx string, an embedded file and a data file in a sub-folder, its Include paths written
        /// with '\': Java and JS outputs print both resources, the data file keeps its sub-folder under targetdata,
        /// and Python reports the .resx and the resource calls in messages.csv.
        /// </summary>
        [Fact]
        public void ResourcesAndDataFilesReachTheOutput()
        {
            var dir = Directory.CreateTempSubdirectory("res").FullName;
            Directory.CreateDirectory(Path.Combine(dir, "Files"));
            // Include paths use '\', so the converter must handle them on any platform.
            // Files\data.txt checks that a sub-folder is kept.
            File.WriteAllText(Path.Combine(dir, "ResApp.csproj"), @"<Project>
  <PropertyGroup><OutputType>Exe</OutputType></PropertyGroup>
  <ItemGroup>
    <Compile Include=""Program.cs"" />
    <Compile Include=""Properties\Resources.Designer.cs"" />
    <EmbeddedResource Include=""Properties\Resources.resx"" />
    <EmbeddedResource Include=""Note.txt"" />
    <None Include=""Files\data.txt""><CopyToOutputDirectory>PreserveNewest</CopyToOutputDirectory></None>
  </ItemGroup>
</Project>");
            // Reads at most 100 bytes of the stream, which is enough for "Embedded note".
            File.WriteAllText(Path.Combine(dir, "Program.cs"), @"using System;
using System.IO;
using System.Reflection;
using System.Text;
namespace ResApp
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine(ResApp.Properties.Resources.Greeting);
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(""ResApp.Note.txt"");
            byte[] buf = new byte[100];
            int n = s.Read(buf, 0, 100);
            s.Close();
            Console.WriteLine(Encoding.UTF8.GetString(buf, 0, n));
        }
    }
}
");
            // Makes Properties.Resources.Greeting return "Hello from resx" through the .resx file
            // reference.
            WriteResx(dir, "ResApp", "Greeting", "Hello from resx");
            File.WriteAllText(Path.Combine(dir, "Note.txt"), "Embedded note");
            File.WriteAllText(Path.Combine(dir, "Files", "data.txt"), "data line");
            // Each language gets its own project file. Each one sets targets under out/<lang> and
            // data/<lang>, sets targetbom to false, and uses the upper-cased language name as its
            // condition.
            foreach (var lang in new[] { "Java", "JS", "Python" })
                File.WriteAllText(Path.Combine(dir, lang + ".xml"), "<project><source>ResApp.csproj</source><lang>" + lang + "</lang><target>out/" + lang
                    + "</target><targetdata>data/" + lang + "</targetdata><targetbom>false</targetbom><condition>" + lang.ToUpper() + "</condition></project>");

            // The Java output is compiled with javac and run with java before anything is checked.
            Assert.Contains(" 0 error(s)", Run.Converter(Path.Combine(dir, "Java.xml")));
            var java = Path.Combine(dir, "out", "Java");
            var classes = Path.Combine(dir, "classes");
            // Compiles every .java file under out/Java, in sub-folders too, into the classes
            // folder.
            Run.Tool("javac", "-encoding UTF-8 -d \"" + classes + "\" "
                + string.Join(" ", Directory.GetFiles(java, "*.java", SearchOption.AllDirectories).Select(f => "\"" + f + "\"")), dir);
            // The class path lists the compiled classes and the out/Java folder itself.
            var javaOut = Run.Tool("java", "-cp \"" + classes + Path.PathSeparator + java + "\" ResApp.Program", dir);
            Assert.Equal(new[] { "Hello from resx", "Embedded note" }, javaOut.TrimEnd().Replace("\r", "").Split('\n'));
            // The data file keeps its Files sub-folder under data/Java, although its Include path
            // was written with '\'.
            Assert.Equal("data line", File.ReadAllText(Path.Combine(dir, "data", "Java", "Files", "data.txt")));

            Assert.Contains(" 0 error(s)", Run.Converter(Path.Combine(dir, "JS.xml")));
            // The JS output starts from index.js in out/JS.
            var jsOut = Run.Tool("node", "index.js", Path.Combine(dir, "out", "JS"));
            Assert.Equal(new[] { "Hello from resx", "Embedded note" }, jsOut.TrimEnd().Replace("\r", "").Split('\n'));

            // Errors are expected here, so the error count is not checked. They are read from
            // messages.csv in the project folder.
            Run.Converter(Path.Combine(dir, "Python.xml"));
            var messages = File.ReadAllLines(Path.Combine(dir, "messages.csv"));
            // One message names the .resx file and says .resx resources are not supported in
            // Python.
            Assert.Contains(messages, l => l.Contains("Resources '.resx' not supported in Python") && l.EndsWith("Resources.resx;"));
            // A second message, an ERROR, points at Program.cs, where the resource calls are made.
            Assert.Contains(messages, l => l.StartsWith("ERROR;resources are not supported in Python;") && l.EndsWith("Program.cs;"));
        }

        /// <summary>
        /// The targets whose resources came last: a .resx string (its getter), the resource names and an embedded file's
        /// stream, converted and run.
        /// </summary>
        [Theory]
        [InlineData("PHP")]
        [InlineData("Rust")]
        [InlineData("CSharp")]
        public void ResxStringNamesAndStreamRun(string lang)
        {
            // The program prints the .resx string, the number of embedded resources and the start
            // of the embedded poem.
            var xml = Run.SmallProgram(@"using System;
using System.IO;
using System.Reflection;
using System.Text;
namespace P
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine(P.Properties.Resources.Welcome);
            string[] names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            Console.WriteLine(names.Length);
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(""P.Texts.poem.txt"");
            byte[] buf = new byte[100];
            int n = s.Read(buf, 0, 100);
            s.Close();
            Console.WriteLine(Encoding.UTF8.GetString(buf, 0, n));
        }
    }
}
", lang);
            var dir = Path.GetDirectoryName(xml);
            Directory.CreateDirectory(Path.Combine(dir, "Texts"));
            File.WriteAllText(Path.Combine(dir, "P.csproj"), @"<Project Sdk=""Microsoft.NET.Sdk""><PropertyGroup><OutputType>Exe</OutputType>
<EnableDefaultItems>false</EnableDefaultItems></PropertyGroup><ItemGroup><Compile Include=""A.cs"" />
<Compile Include=""Properties\Resources.Designer.cs"" /><EmbeddedResource Include=""Properties\Resources.resx"" />
<EmbeddedResource Include=""Texts\poem.txt"" /></ItemGroup></Project>");
            WriteResx(dir, "P", "Welcome", "Welcome, traveller");
            File.WriteAllText(Path.Combine(dir, "Texts", "poem.txt"), "Roses are red");
            // The expected lines are the .resx text, the resource count 2, and the poem read
            // through its stream name P.Texts.poem.txt.
            Assert.Equal("Welcome, traveller\n2\nRoses are red", Run.RunConverted(xml, lang));
        }

        /// <summary>Properties/Resources.resx with one string, key, read from Resources/key.txt, and its Designer class in ns.Properties.</summary>
        static void WriteResx(string dir, string ns, string key, string text)
        {
            Directory.CreateDirectory(Path.Combine(dir, "Properties"));
            Directory.CreateDirectory(Path.Combine(dir, "Resources"));
            // The Designer class holds only the key's property, whose getter asks
            // ResourceManager.GetString for that key.
            File.WriteAllText(Path.Combine(dir, "Properties", "Resources.Designer.cs"), "namespace " + ns + @".Properties
{
    internal class Resources
    {
        internal static string " + key + @"
        {
            get { return ResourceManager.GetString(""" + key + @""", resourceCulture); }
        }
    }
}
");
            // The data element is a ResXFileRef whose value gives the file path relative to
            // Properties, the type System.String and the utf-8 encoding.
            File.WriteAllText(Path.Combine(dir, "Properties", "Resources.resx"), @"<?xml version=""1.0"" encoding=""utf-8""?>
<root>
  <data name=""" + key + @""" type=""System.Resources.ResXFileRef, System.Windows.Forms"">
    <value>..\Resources\" + key + @".txt;System.String, mscorlib;utf-8</value>
  </data>
</root>");
            // The text lives in Resources/<key>.txt, the file the .resx entry refers to.
            File.WriteAllText(Path.Combine(dir, "Resources", key + ".txt"), text);
        }
    }
}
