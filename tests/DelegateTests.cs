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

            Assert.Equal(expected, Run.ConvertAndRun(source, "Java"));
            Assert.Equal(expected, Run.ConvertAndRun(source, "Python"));
        }
    }
}
