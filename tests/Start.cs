/*
 * Supplies the program output the tests check: a lazily run in-process Korean start with its
 * console output captured, fresh temp game folders, and child-process starts of the built example.
 * Parallel runs are turned off because the capture swaps the process-wide console writer.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoalGrades.Tests
{
    // The example's start, run once in this process in Korean, or in a new process for a start of
    // its own.
    internal static class Start
    {
        /// <summary>
        /// Runs at most once; if the start throws, Lazy caches the exception and every later access
        /// rethrows it.
        /// </summary>
        private static readonly Lazy<string> s_output = new Lazy<string>(() =>
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                Program.Run(new[] { "Korean", NewGameFolder() });
            }
            finally
            {
                Console.SetOut(previous);
            }
            return writer.ToString();
        });

        public static string Output => s_output.Value;

        public static string NewGameFolder() => Directory.CreateTempSubdirectory("coalgrades").FullName;

        public static string InNewProcess(string language, string gameFolder)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            info.ArgumentList.Add(language);
            info.ArgumentList.Add(gameFolder);
            using var process = Process.Start(info);
            // Reading all output before waiting avoids blocking when the pipe buffer fills.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }
    }
}
