using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TrainingByRalsaro.Tests
{
    /// <summary>
    /// Runs the app as a user does: the Device stand-in (a process of its own) launched with an idiom, fed a script of
    /// commands, against the backend stand-in of the fixture; gives the screen printed after each command.
    /// </summary>
    public sealed class DeviceRun
    {
        /// <summary>
        /// The process id keeps the homes of test processes running at the same time apart, so one
        /// process's clean-up does not delete another's folders.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "ralsaro-tests-" + Environment.ProcessId);

        private readonly List<KeyValuePair<string, string>> screens = new List<KeyValuePair<string, string>>();

        private DeviceRun(string output)
        {
            Output = output;
            // The device echoes each command on a line starting with "> ". What it printed before
            // the first echo is kept under an empty command.
            var parts = Regex.Split(output, @"^> ", RegexOptions.Multiline);
            screens.Add(new KeyValuePair<string, string>("", parts[0]));
            foreach (var part in parts.Skip(1))
            {
                // The rest of the echo line is the command and the lines after it are the screen.
                // An echo with no newline gives an empty screen.
                var newLine = part.IndexOf('\n');
                screens.Add(new KeyValuePair<string, string>(newLine < 0 ? part : part.Substring(0, newLine), newLine < 0 ? "" : part.Substring(newLine + 1)));
            }
        }

        /// <summary>Gets everything the device printed.</summary>
        public string Output { get; }

        /// <summary>
        /// Gets the screen printed after the command that starts with <paramref name="command"/>: its last occurrence, or
        /// the <paramref name="occurrence"/>-th (from 1).
        /// </summary>
        public string After(string command, int occurrence = 0)
        {
            // This is a prefix match, so "tap Validate" also finds "tap ValidateButton" and the
            // occurrences count both.
            var matching = screens.Where(s => s.Key.StartsWith(command, StringComparison.Ordinal)).ToList();
            // Occurrence 0 asks for the last match and needs only one.
            Xunit.Assert.True(matching.Count >= System.Math.Max(occurrence, 1), $"no command '{command}' in:\n{Output}");
            return occurrence > 0 ? matching[occurrence - 1].Value : matching.Last().Value;
        }

        /// <summary>
        /// Launches the device in a fresh home folder (or <paramref name="home"/> to go on from an earlier run) and types the commands.
        /// </summary>
        public static async Task<DeviceRun> Start(BackendFixture backend, string idiom, string home, params string[] commands)
        {
            Directory.CreateDirectory(home);
            // Device.dll is looked for two folders up, under Device and a folder named like the
            // last folder of the test output.
            var device = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "Device", new DirectoryInfo(AppContext.BaseDirectory).Name, "Device.dll"));
            var start = new ProcessStartInfo("dotnet", $"\"{device}\" --idiom {idiom}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            // The child gets this home and the fixture's URLs, not the variables of the test
            // process.
            start.Environment["HOME"] = home;
            start.Environment["RALSARO_BACKEND_URL"] = backend.BaseUrl;
            start.Environment["RALSARO_RSS_URL"] = backend.BaseUrl + "v1/api.json";
            using var process = Process.Start(start);
            // Both streams are read from the start, before any command is written, so a child that
            // prints a lot cannot stall on a full pipe.
            var output = process.StandardOutput.ReadToEndAsync();
            var errors = process.StandardError.ReadToEndAsync();
            // "quit" ends the device after the script. Closing input then gives it end of input.
            foreach (var command in commands.Concat(new[] { "quit" }))
            {
                await process.StandardInput.WriteLineAsync(command);
            }
            process.StandardInput.Close();
            // 600000 ms is the 10 minutes named in the failure message.
            bool finished = process.WaitForExit(600000);
            if (!finished)
            {
                // Killing the whole tree closes the pipes, so the reads above complete.
                process.Kill(true);
            }
            // Errors come after the output, so they land in the last screen.
            var run = new DeviceRun(await output + await errors);
            // This is asserted only after the run is built, so a timeout still shows what was
            // printed.
            Xunit.Assert.True(finished, "the device did not end its commands within 10 minutes:\n" + run.Output);
            return run;
        }

        /// <summary>A new home folder, under one folder of this test run (removed at the end of <see cref="AppCollection"/>).</summary>
        public static string NewHome()
        {
            // "N" gives 32 hex digits without hyphens.
            return Path.Combine(Root, Guid.NewGuid().ToString("N"));
        }

        /// <summary>Removes the home folders of this test run.</summary>
        internal static void DeleteHomes()
        {
            // There is nothing to remove when no test asked for a home.
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
        }
    }

    /// <summary>
    /// The tests that run the app, one after another; the collection's end removes the home folders they made.
    /// </summary>
    [Xunit.CollectionDefinition(Name)]
    public sealed class AppCollection : Xunit.ICollectionFixture<AppCollection.Homes>
    {
        /// <summary>
        /// Tests in this collection run one at a time. This matters because the fixture sets
        /// process-wide environment variables.
        /// </summary>
        public const string Name = "App";

        /// <summary>Removes the run's home folders when the last test of the collection has run.</summary>
        public sealed class Homes : IDisposable
        {
            public void Dispose()
            {
                DeviceRun.DeleteHomes();
            }
        }
    }
}
