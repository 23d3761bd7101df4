using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace VelraVex.Tests
{
    /// <summary>
    /// Engine.Initialize fills static tables; its tests run apart from the tests that run in parallel.
    /// </summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    /// <summary>The descriptions of system types (data/C#) with their hardcode targets, and their overview table.</summary>
    [Collection("Engine")]
    public class SystemLibraryTests
    {
        /// <summary>Calls written by classes in VelraVex/Hardcode; the #if parts hold calls a language does not support.</summary>
        const string Program = @"using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace P
{
    public enum Color { Red, Green, Blue }

    public class Program
    {
        static string Draw(string[] p) { return p.Length + "" "" + p[1]; }

        public static void Main(string[] args)
        {
            List<int> list = new List<int>();
            list.Add(3);
            list.Add(1);
            list.Add(2);
            list.Sort();
            List<int> copy = new List<int>(list);
            int[] arr = copy.ToArray();
            Console.WriteLine(arr[0] + "" "" + arr[1] + "" "" + arr[2] + "" "" + copy.Count);
            Array.Clear(arr, 1, 2);
            Console.WriteLine(arr[0] + "" "" + arr[1] + "" "" + arr[2]);
            Dictionary<string, int> d = new Dictionary<string, int>();
            d.Add(""a"", 5);
            int v;
            if (d.TryGetValue(""a"", out v))
                Console.WriteLine(""found "" + v);
#if !JS
            if (!d.TryGetValue(""zz"", out v))
                Console.WriteLine(""missed "" + v);
#endif
            Console.WriteLine(""{0}{1} $a={2}"", 1, 2, 5);
#if !RUST
            Console.WriteLine(Draw(Regex.Split(""a1b2c"", ""[0-9]"")));
#endif
            byte[] bytes = Encoding.UTF8.GetBytes(""hello"");
            Console.WriteLine(bytes.Length + "" "" + Encoding.UTF8.GetString(bytes) + "" "" + Encoding.UTF8.GetString(bytes, 1, 3));
            Color g = (Color)Enum.ToObject(typeof(Color), 1);
            int n = 255;
            if (Enum.IsDefined(typeof(Color), 2) && Enum.IsDefined(typeof(Color), g) && !Enum.IsDefined(typeof(Color), 7))
                Console.WriteLine(g.ToString() + "" "" + n.ToString() + "" "" + Convert.ToInt32(""42"") + "" "" + Convert.ToInt32(2.5) + "" "" + Convert.ToInt32(3.5));
#if !RUST
            object o = n;
            Console.WriteLine(o.ToString() + "" "" + n.ToString(""X4"") + "" "" + n.ToString(""x"") + "" "" + (n - 248).ToString(""D2"") + "" "" + n.ToString(""D10"") + "" "" + n.ToString(""X12""));
#endif
#if !PHP && !RUST
            Console.WriteLine(((Color)Enum.Parse(typeof(Color), ""Blue"")).ToString());
#endif
#if !PYTHON && !RUST
            foreach (Color x in Enum.GetValues(typeof(Color)))
                Console.Write(x.ToString() + "" "");
            Console.WriteLine();
#endif
        }
    }
}
";

        /// <summary>
        /// C# pads "X4", "D2" and "D10" with zeros, rounds halves to even in Convert.ToInt32 and sets a missed
        /// TryGetValue's out to the default.
        /// </summary>
        [Fact]
        public void HardcodedCallsPrintWhatCSharpPrints()
        {
            foreach (var lang in new[] { "Python", "JS", "Java", "PHP", "Rust" })
            {
                var expected = new List<string> { "1 2 3 3", "1 0 0", "found 5", "missed 0", "12 $a=5", "3 b", "5 hello ell", "Green 255 42 2 4" };
                if (lang == "JS")
                    expected.Remove("missed 0");
                if (lang == "Rust")
                    expected.Remove("3 b");
                if (lang != "Rust")
                    expected.Add("255 00FF ff 07 0000000255 0000000000FF");
                if (lang != "PHP" && lang != "Rust")
                    expected.Add("Blue");
                if (lang != "Python" && lang != "Rust")
                    expected.Add("Red Green Blue");
                var output = ConvertAndRun(lang).TrimEnd().Split('\n').Select(l => l.TrimEnd());
                Assert.Equal(lang + "\n" + string.Join("\n", expected), lang + "\n" + string.Join("\n", output));
            }
        }

        /// <summary>Converts Program to lang with the condition LANG and runs the output with the language's tools.</summary>
        static string ConvertAndRun(string lang)
        {
            var xml = Run.SmallProgram(Program, lang);
            var dir = Path.GetDirectoryName(xml);
            // Rust names the crate after the folder above the sources: the crate is p/ with the sources in p/src.
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("</lang>", "</lang><condition>" + lang.ToUpper() + "</condition>")
                .Replace("<target>out", lang == "Rust" ? "<target>p/src" : "<target>out"));
            Assert.Contains(" 0 error(s)", Run.Converter(xml));
            var outDir = Path.Combine(dir, "out");
            switch (lang)
            {
                case "Python":
                    return Run.Tool("python3", "-m P.Program", outDir);
                case "JS":
                    return Run.Tool("node", "index.js", outDir);
                case "Java":
                    var files = Directory.GetFiles(outDir, "*.java", SearchOption.AllDirectories);
                    Run.Tool("javac", "-encoding UTF-8 -d classes " + string.Join(" ", files.Select(f => "\"" + f + "\"")), dir);
                    return Run.Tool("java", "-cp classes P.Program", dir);
                case "PHP":
                    return Run.Tool("php", Path.Combine("out", "P", "Program.php"), dir);
                default:
                    // once_cell comes from Debian's packages, as in RustConversionTests.
                    var crate = Path.Combine(dir, "p");
                    File.WriteAllText(Path.Combine(crate, "Cargo.toml"), "[package]\nname = \"p\"\nversion = \"0.1.0\"\nedition = \"2018\"\n\n"
                        + "[[bin]]\nname = \"run\"\npath = \"src/bin/main.rs\"\n\n[dependencies]\nonce_cell = \"1\"\n");
                    Directory.CreateDirectory(Path.Combine(crate, ".cargo"));
                    File.WriteAllText(Path.Combine(crate, ".cargo", "config.toml"), "[source.crates-io]\nreplace-with = \"debian\"\n\n"
                        + "[source.debian]\ndirectory = \"/usr/share/cargo/registry\"\n");
                    Run.Tool("cargo", "build --offline", crate);
                    return Run.Tool(Path.Combine(crate, "target", "debug", "run"), "", crate);
            }
        }

        /// <summary>StringBuilder, short, ushort, sbyte, ulong and the collection interfaces, which Rust does not take.</summary>
        [Theory]
        [InlineData("Java")]
        [InlineData("Python")]
        [InlineData("PHP")]
        [InlineData("JS")]
        [InlineData("Rust")]
        [InlineData("CSharp")]
        public void NamedSystemTypesConvert(string lang)
        {
            var xml = Run.SmallProgram(@"using System;
using System.Collections.Generic;
using System.Text;

namespace P
{
    public class Program
    {
#if !RUST
        static int Sum(IList<int> xs) { int s = 0; for (int i = 0; i < xs.Count; i++) s += xs[i]; return s; }
        static int Size(ICollection<int> c) { return c.Count; }
        static int Age(IDictionary<string, int> d, string k) { return d.ContainsKey(k) ? d[k] : 0; }
        static int Total(IList<int> xs, IDictionary<string, int> d) { int s = 0; foreach (int x in xs) s += x; foreach (KeyValuePair<string, int> kv in d) s += kv.Value; return s; }
#endif
        public static void Main(string[] args)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(""ab"");
            sb.Append('c');
            sb.Append(42);
            Console.WriteLine(sb.ToString() + "" "" + sb.Length);
            short s = -7;
            ushort u = 65000;
            sbyte b = -100;
            ulong big = 7;
            big = big * 1000000000;
            Console.WriteLine(s + "" "" + u + "" "" + b + "" "" + big);
#if !RUST
            List<int> xs = new List<int>();
            xs.Add(4);
            xs.Add(5);
            Dictionary<string, int> d = new Dictionary<string, int>();
            d.Add(""ann"", 31);
            Console.WriteLine(Sum(xs) + "" "" + Size(xs) + "" "" + Age(d, ""ann"") + "" "" + Age(d, ""bob"") + "" "" + Total(xs, d));
#endif
        }
    }
}
", lang);
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("</lang>", "</lang><condition>" + lang.ToUpper() + "</condition>"));
            Assert.Equal("abc42 5\n-7 65000 -100 7000000000" + (lang == "Rust" ? "" : "\n9 2 31 0 40"), Run.RunConverted(xml, lang));
        }

        /// <summary>A property line that ends the description, with no target lines after it, is still a property.</summary>
        [Fact]
        public void PropertyLineEndingTheDescriptionParses()
        {
            var st = ClassParser.ParseClass("class Box P.Box\n  java P.Box\nproperty get int Count", "Box.txt");
            Assert.Equal("Count", Assert.IsType<SysProperty>(st.Members.Last()).Name);
        }

        [Fact]
        public void OverviewTableHasARowPerLoadedType()
        {
            Engine.Initialize(Run.Dir);
            var sb = new StringBuilder();
            SystemHelper.OutHtmlInfo(sb);
            var html = sb.ToString();
            foreach (var file in Directory.GetFiles(Path.Combine(Run.Dir, "C#"), "*.txt"))
            {
                var st = (SysType)SystemHelper.FindType(Path.GetFileNameWithoutExtension(file), 0, new List<string>());
                var row = Regex.Match(html, "<tr><td><b>" + Regex.Escape(WebUtility.HtmlEncode(st.ToString())) + "</b></td>(.*)</tr>");
                Assert.True(row.Success, st.ToString());
                // One cell for each of Java, Python, PHP, JS, Rust: a name, "ignored" or the missing mark, then notes.
                var cells = Regex.Matches(row.Groups[1].Value, "<td>(.*?)</td>").Select(m => m.Groups[1].Value).ToList();
                Assert.Equal(5, cells.Count);
                Assert.All(cells, c => Assert.False(c == "" || c.StartsWith("<br>"), st + ": " + c));
            }
            Assert.Contains("<tr><td><b>struct int</b></td><td>int (box Integer)</td><td>int</td><td>int</td><td>Number</td><td>i32</td></tr>", html);
            Assert.Contains("<tr><td><b>struct void</b></td><td>void</td><td>None</td><td>void</td><td>undefined</td><td><span style=\"color:red\">missing</span></td></tr>", html);
        }
    }
}
