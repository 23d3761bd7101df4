using System.IO;
using System.Linq;
using Xunit;

namespace VelraVex.Tests
{
    public class RustConversionTests
    {
        [Fact]
        public void ExampleConvertsToRustAndPrintsExpected()
        {
            var dir = Run.ExampleCopy();
            Assert.Contains(" 0 error(s)", Run.Converter(Path.Combine(dir, "rust.xml")));
            // The target is the crate's src/: the crate gets the example's manifest, and once_cell comes
            // from Debian's librust-once-cell-dev through a directory source.
            var crate = Path.Combine(dir, "out", "rust");
            File.Copy(Path.Combine(dir, "rust-Cargo.toml"), Path.Combine(crate, "Cargo.toml"));
            Directory.CreateDirectory(Path.Combine(crate, ".cargo"));
            File.WriteAllText(Path.Combine(crate, ".cargo", "config.toml"), "[source.crates-io]\nreplace-with = \"debian\"\n\n"
                + "[source.debian]\ndirectory = \"/usr/share/cargo/registry\"\n");
            Run.Tool("cargo", "build --offline", crate);
            var output = Run.Tool(Path.Combine(crate, "target", "debug", "example"), "", crate);
            Assert.Equal(File.ReadAllLines(Path.Combine(dir, "expected.txt")), output.TrimEnd().Split('\n').Select(l => l.TrimEnd('\r')));
        }
    }
}
