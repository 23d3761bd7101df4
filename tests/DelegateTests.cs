using System.IO;
using System.Linq;
using Xunit;

namespace VelraVex.Tests
{
    public class DelegateTests
    {
        /// <summary>
        /// A private static method and an instance method, each given to new Thread as a method group, run in their
        /// threads in the converted Java and Python programs.
        /// </summary>
        [Fact]
        public void MethodGroupsStartThreadsInJavaAndPython()
        {
            const string source = @"using System;
using System.Threading;
namespace P
{
    public class Worker
    {
        int n = 5;
        public void Loop() { Console.WriteLine(""loop "" + n); }
        public void Go()
        {
            Thread t = new Thread(Loop);
            t.Start();
            t.Join();
        }
    }
    public class Program
    {
        static int count;
        static void Work() { count = count + 1; Console.WriteLine(""work "" + count); }
        public static void Main(string[] args)
        {
            Thread t = new Thread(Work);
            t.Start();
            t.Join();
            new Worker().Go();
            Console.WriteLine(""done "" + count);
        }
    }
}
";
            var expected = "work 1\nloop 5\ndone 1";

            var java = Run.SmallProgram(source, "Java");
            var dir = Path.GetDirectoryName(java);
            Assert.Contains(" 0 error(s)", Run.Converter(java));
            var files = Directory.GetFiles(Path.Combine(dir, "out"), "*.java", SearchOption.AllDirectories);
            Run.Tool("javac", "-encoding UTF-8 -d classes " + string.Join(" ", files.Select(f => "\"" + f + "\"")), dir);
            Assert.Equal(expected, Run.Tool("java", "-cp classes P.Program", dir).TrimEnd().Replace("\r", ""));

            var python = Run.SmallProgram(source, "Python");
            Assert.Contains(" 0 error(s)", Run.Converter(python));
            Assert.Equal(expected, Run.Tool("python3", "-m P.Program", Path.Combine(Path.GetDirectoryName(python), "out")).TrimEnd().Replace("\r", ""));
        }
    }
}
