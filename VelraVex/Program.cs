/*
 * Runs the command-line pipeline for one project file: it initializes the engine from the
 * executable's folder, opens the file as a C# solution, parses it, generates output into the
 * solution's target path and, when a documentation path is set, generates documentation. A failure
 * in initialization, opening, parsing or generation prints a message and ends the run. A
 * documentation failure is only reported. Parsing and generation report progress through _progress
 * on one console line. Errors and warnings then go to messages.csv beside the project file.
 */
using System;
using System.Linq;
using System.Text;
using VelraVex;
using System.IO;

namespace VelraVex
{
    class Program
    {
        static void Main(string[] args)
        {
            string inputPath = null;
            // Only the first argument is kept; any later ones are ignored.
            foreach (var path in args)
            {
                if (inputPath == null)
                    inputPath = path;
            }

            if (inputPath == null)
            {
                Console.WriteLine("Usage:  GalnoDor.exe projectfile");
                return;
            }

            if (!File.Exists(inputPath))
            {
                Console.WriteLine("Xml file '{0}' not found", inputPath);
                return;
            }

            try
            {
                Engine.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            }
            catch (Exception ex)
            {
                Console.WriteLine("FATAL ERROR: initializing data, {0}", ex.Message);
                return;
            }

            // Initialize can record settings errors without throwing, so they are checked here;
            // only the first one is printed, but any error stops the run.
            if (SystemHelper.Errors.Count > 0)
            {
                Console.WriteLine("FATAL ERROR in settings file(s) class {0}: {1}", SystemHelper.Errors[0].ClassName, SystemHelper.Errors[0].Message);
                return;
            }

            var solution = new Solution(TargetLang.CSharp);

            try
            {
                solution.Open(inputPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Bad xml file '{0}': {1}", inputPath, ex.Message);
                return;
            }


            // An empty or missing target path after Open means the file lacks that setting.
            if (String.IsNullOrEmpty(solution.TargetPath))
            {
                Console.WriteLine("Bad xml file '{0}': target path not found in file", inputPath);
                return;
            }

            if (!Directory.Exists(solution.TargetPath))
            {
                // Write leaves the line open so that " (created)" or the failure text finishes the
                // same message.
                Console.Write("Target path '{0}' not exists", solution.TargetPath);
                try
                {
                    Directory.CreateDirectory(solution.TargetPath);
                    Console.WriteLine(" (created)");
                }
                catch (Exception)
                {
                    Console.WriteLine(" - can't create! ");
                    return;
                }
            }
            Console.WriteLine("Config file: {0} ", inputPath);

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            // _progress writes "\r" plus the percentage over the start of this line, so 42% turns
            // it into "42%  - parsing code".
            Console.Write("0%   - parsing code ");
            try
            {
                solution.Parse(new System.ComponentModel.ProgressChangedEventHandler(_progress));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fatal error by parsing: {0}", ex.Message);
                return;
            }
            sw.Stop();

            // The leading "\r" overwrites the progress line with the summary.
            string resultParse = "\rParsing over by {0} sec, {1} error(s), {2} warning(s), {3} classes, {4} members ";
            Console.WriteLine(resultParse, (int)sw.Elapsed.TotalSeconds, solution.Errors.Count, solution.Warnings.Count, solution.TotalClasses, solution.TotalMembers);

            Console.Write("0%  - saving result to '{0}' ", solution.TargetPath);
            try
            {
                solution.Generate(new System.ComponentModel.ProgressChangedEventHandler(_progress));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fatal error by saving: {0}", ex.Message);
                return;
            }

            if (!String.IsNullOrEmpty(solution.TargetDocPath))
            {
                try
                {
                    new DocumGen(solution).Generate(AppDomain.CurrentDomain.BaseDirectory);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Fatal error by documentation: {0}", ex.Message);
                }
            }

            var messages = Path.Combine(Path.GetDirectoryName(inputPath), "messages.csv");
            var sb = new System.Text.StringBuilder();
            // Pass 0 writes errors and pass 1 writes warnings, so all errors come before all
            // warnings.
            for (int m = 0; m < 2; m++)
            {
                var list = m == 0 ? solution.Errors : solution.Warnings;
                foreach (var err in list)
                {
                    sb.AppendFormat("{0};", m == 0 ? "ERROR" : "WARNING");
                    // Semicolons inside a message become spaces so each row keeps its fields:
                    // kind, message, file path, each ending in ';'.
                    sb.AppendFormat("{0};", err.Message.Replace(';', ' '));
                    // With no location or file, the path field is left empty but its separator is
                    // still written.
                    if (err.Loc != null && err.Loc.File != null)
                        sb.AppendFormat("{0};", err.Loc.File.FullPath ?? "");
                    else
                        sb.Append(";");
                    sb.Append("\r\n");
                }
            }


            if (sb.Length > 0)
            {
                Console.WriteLine("Write {0} errors and {1} messages to '{2}' ", solution.Errors.Count,
                                  solution.Warnings.Count, messages);
            }

            var b = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
            try
            {
                // An existing file is rewritten even when there is nothing to report, so messages
                // from an earlier run become an empty file.
                if (sb.Length > 0 || File.Exists(messages))
                    File.WriteAllBytes(messages, b);
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: can't write to file '{0}': {1}", messages, e.Message);
            }


            Console.WriteLine("Over!");


        }

        /// <summary>
        /// A percentage of zero is ignored, so the "0%" written before each stage stays until real
        /// progress arrives.
        /// </summary>
        static void _progress(object sender, System.ComponentModel.ProgressChangedEventArgs args)
        {
            if (args.ProgressPercentage > 0)
                Console.Write("\r{0}%", args.ProgressPercentage);
        }
    }
}
