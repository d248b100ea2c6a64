using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace BastionMod.Tests
{
    /// <summary>Runs the example, as README says, in a game folder of the test's own and returns what it printed.</summary>
    internal static class Start
    {
        internal static readonly string[] AllUnlockables = { "CHARACTER", "CONSERVATION", "QUICK_KILL", "DRONEBUDDY", "BOMBARDMULTI", "LASTRESORT", "MASTERY", "CROWDFUNDER", "DECOMPILE", "MERIDIAN", "ULTIMA", "PURGE" };

        /// <summary>
        /// A new game folder. The profile holds the given unlockables (by their middle name, e.g. "QUICK_KILL"), and
        /// the config file the given settings ("Section|Key = value" lines); crits are off unless a test sets them.
        /// </summary>
        internal static string Folder(IEnumerable<string> unlocked = null, params string[] settings)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bas10-" + Guid.NewGuid().ToString("N"))).FullName;
            Directory.CreateDirectory(Path.Combine(dir, "UserProfiles"));
            File.WriteAllLines(Path.Combine(dir, "UserProfiles", "profile.txt"), (unlocked ?? new string[0]).Select(u => $"unlockable SYSAVAN_BASTION_{u}_UNLOCKABLE"));
            Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
            File.WriteAllLines(Path.Combine(dir, "BepInEx", "config", "com.Sysavan.BAS10.cfg"),
                settings.Append("Bastion - Stats|Base Crit = 0").SelectMany(s => new[] { "[" + s.Split('|')[0] + "]", s.Split('|')[1] }));
            return dir;
        }

        internal static string Unlocked() => Folder(AllUnlockables);

        internal static List<string> Example(params string[] args) => In(Folder(), args);

        internal static List<string> In(string gameFolder, params string[] args)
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

        /// <summary>The lines after a command's echo (its first one).</summary>
        internal static List<string> After(this List<string> lines, string command) =>
            lines.SkipWhile(l => !l.EndsWith("> " + command)).Skip(1).ToList();

        /// <summary>The lines between two commands' echoes.</summary>
        internal static List<string> Between(this List<string> lines, string from, string to) =>
            lines.After(from).TakeWhile(l => !l.EndsWith("> " + to)).ToList();

        internal static List<string> With(this IEnumerable<string> lines, string text) => lines.Where(l => l.Contains(text)).ToList();

        /// <summary>A line's game time, from its stamp.</summary>
        internal static float Time(string line) => float.Parse(line.Substring(1, 7), CultureInfo.InvariantCulture);

        /// <summary>The gaps between the stamps of the lines.</summary>
        internal static float[] Gaps(this List<string> lines) => lines.Skip(1).Select((l, i) => Time(l) - Time(lines[i])).ToArray();

        /// <summary>The numbers inside the first "(x,y,z)" after a word in a line.</summary>
        internal static float[] Vector(string line, string after)
        {
            string rest = line.Substring(line.IndexOf(after) + after.Length);
            string inner = rest.Substring(rest.IndexOf('(') + 1, rest.IndexOf(')') - rest.IndexOf('(') - 1);
            return inner.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>The number following a word in a line.</summary>
        internal static float Number(string line, string after) =>
            float.Parse(line.Substring(line.IndexOf(after) + after.Length).TrimStart().Split(' ', '/', ')')[0], CultureInfo.InvariantCulture);
    }
}
