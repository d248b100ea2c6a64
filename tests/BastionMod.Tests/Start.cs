using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace BastionMod.Tests
{
    /// <summary>Runs the example, as README says, in a fresh game folder and returns what it printed.</summary>
    internal static class Start
    {
        internal static string NewGameFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bas10-" + Guid.NewGuid().ToString("N"))).FullName;

        internal static List<string> Example(params string[] args) => ExampleIn(NewGameFolder(), args);

        internal static List<string> ExampleIn(string gameFolder, params string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            info.ArgumentList.Add("--dir");
            info.ArgumentList.Add(gameFolder);
            foreach (string a in args) info.ArgumentList.Add(a);
            using Process p = Process.Start(info);
            string output = p.StandardOutput.ReadToEnd();
            string errors = p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, output + errors);
            List<string> lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            Assert.DoesNotContain(lines, l => l.Contains("[Error  : Unity Log]"));
            return lines;
        }

        /// <summary>The lines after the given command's echo.</summary>
        internal static List<string> After(this List<string> lines, string command) =>
            lines.SkipWhile(l => !l.EndsWith("> " + command)).Skip(1).ToList();

        /// <summary>The lines between two commands' echoes.</summary>
        internal static List<string> Between(this List<string> lines, string from, string to) =>
            lines.After(from).TakeWhile(l => !l.EndsWith("> " + to)).ToList();
    }
}
