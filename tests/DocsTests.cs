/*
 * Builds a small library project in a temp folder and converts it with a targetdoc folder set. It
 * then checks the generated HTML help set: the index, namespace and type pages, a method page, and
 * an overview page built from a doc HTML file together with its image. Only namespaces under
 * docnamespace are documented, so nothing from Hidden may appear.
 */
using System.IO;
using Xunit;

namespace VelraVex.Tests
{
    public class DocsTests
    {
        [Fact]
        public void TargetDocWritesHelpSetOfDocumentedNamespaces()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "Lib.cs"), @"namespace Docs.Lib
{
    /// <summary>A counter of things.</summary>
    public class Counter
    {
        /// <summary>Current count.</summary>
        public int Count;

        /// <summary>Adds one to the count.</summary>
        public void Add()
        {
            Count++;
        }

        /// <summary>The count doubled.</summary>
        public int Double
        {
            get { return Count * 2; }
        }
    }

    /// <summary>Two of a kind.</summary>
    public class Pair<T>
    {
    }
}
");
            // The doc comment placed before the namespace becomes the text of the Docs namespace
            // page, which is checked below.
            File.WriteAllText(Path.Combine(dir, "Top.cs"), @"/// <summary>Namespace of the help set.</summary>
namespace Docs
{
    /// <summary>At the top.</summary>
    public class Root
    {
    }
}
");
            // A namespace outside docnamespace, so no page may be written for it.
            File.WriteAllText(Path.Combine(dir, "Other.cs"), @"namespace Hidden
{
    /// <summary>Left out by docnamespace.</summary>
    public class Secret
    {
    }
}
");
            // [[Counter]] is a macro, while the "!" form must be left as written. The image
            // reference must be rewritten to point into the images folder.
            File.WriteAllText(Path.Combine(dir, "doc1.html"), "<h1>Getting started</h1>\n<p>Use [[Counter]], not [[!Gone]]. <img src=\"docimage1.gif\"/></p>\n");
            File.WriteAllText(Path.Combine(dir, "docimage1.gif"), "GIF89a");
            File.WriteAllText(Path.Combine(dir, "Docs.csproj"), @"<Project Sdk=""Microsoft.NET.Sdk"">
  <PropertyGroup>
    <OutputType>Library</OutputType>
  </PropertyGroup>
  <ItemGroup>
    <Compile Include=""Lib.cs"" />
    <Compile Include=""Top.cs"" />
    <Compile Include=""Other.cs"" />
    <None Include=""doc1.html"" />
    <None Include=""docimage1.gif"" />
  </ItemGroup>
</Project>
");
            var xml = Path.Combine(dir, "docs.xml");
            // targetdoc turns on the help output, doctitle becomes the page title, and
            // docnamespace limits which namespaces are documented.
            File.WriteAllText(xml, @"<project>
  <source>Docs.csproj</source>
  <lang>CSharp</lang>
  <target>out/cs</target>
  <targetdoc>out/doc</targetdoc>
  <doctitle>Counter Help</doctitle>
  <docnamespace>Docs</docnamespace>
</project>
");
            // The converter's console text is not checked here; only the files it writes are.
            Run.Converter(xml);
            var doc = Path.Combine(dir, "out", "doc");

            var index = File.ReadAllText(Path.Combine(doc, "index.html"));
            Assert.Contains("<title>Counter Help</title>", index);
            // Topic and switch file names carry the language and a number, here csharp and 0.
            Assert.Contains("\"topic_csharp_0.html\"", index);
            Assert.Contains("\"switch_csharp_0.html\"", index);

            var start = File.ReadAllText(Path.Combine(doc, "topic_csharp_0.html"));
            Assert.Contains("<a HREF=\"topic_csharp_Docs.Lib.html\">Docs.Lib</a>", start);
            Assert.DoesNotContain("Hidden", start);
            // No file at all is written for the Hidden namespace, not just no link to it.
            Assert.Empty(Directory.GetFiles(doc, "topic_csharp_Hidden*"));
            Assert.Contains("Namespace of the help set.", File.ReadAllText(Path.Combine(doc, "topic_csharp_Docs.html")));

            var type = File.ReadAllText(Path.Combine(doc, "topic_csharp_Docs.Lib.Counter.html"));
            foreach (var summary in new[] { "A counter of things.", "Current count.", "Adds one to the count.", "The count doubled." })
                Assert.Contains(summary, type);
            // Add, the method of Counter, gets its own page numbered 1, and the type page links to
            // it.
            Assert.Contains("href=\"topic_csharp_Docs.Lib.Counter_method_1.html\"", type);
            Assert.True(File.Exists(Path.Combine(doc, "topic_csharp_Docs.Lib.Counter_method_1.html")));

            // Type parameters follow the bold type name, HTML-escaped.
            Assert.Contains("<b>Pair</b>&lt;T&gt;", File.ReadAllText(Path.Combine(doc, "topic_csharp_Docs.Lib.Pair.html")));

            var overview = File.ReadAllText(Path.Combine(doc, "shelp_csharp_overview.html"));
            Assert.Contains("Getting started", overview);
            // A macro with the "!" prefix is left as it is.
            Assert.Contains("[[!gone]]", overview.ToLower());
            // The image is copied into the images folder, and its src is rewritten to point there.
            Assert.Contains("src=\"images/docimage1.gif\"", overview);
            Assert.True(File.Exists(Path.Combine(doc, "images", "docimage1.gif")));
        }
    }
}
