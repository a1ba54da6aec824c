/*
 * Drives WindowsControlPlugin through the entry points a host uses: standard commands by id,
 * extended commands with string payloads, data-source refreshes whose results arrive through
 * DataSourceEvent, and string sinks. A static constructor writes one window list per process and
 * publishes its path before any plugin is built, so every test sees the same five windows. Each
 * test gets a fresh plugin, a fresh event list and its own temporary folder, which Dispose deletes
 * recursively. Native requests are checked through the text captured while a command runs, and
 * process and file commands through the files they leave in that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using EvriNo;
using WindowsControl;
using Xunit;

namespace WindowsControl.Tests
{
    public class WindowsControlPluginTests : IDisposable
    {
        /// <summary>
        /// Used only by the focus test, to compare the window found by title with the window in the
        /// foreground.
        /// </summary>
        [DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();
        /// <summary>
        /// The Unicode entry point takes the title as UTF-16, and a null class name matches a
        /// window of any class.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)] static extern IntPtr FindWindow(string cls, string title);

        /// <summary>
        /// A static constructor runs once, before the first instance, so the variable is set before
        /// any Initialise call can read it.
        /// </summary>
        static WindowsControlPluginTests()
        {
            // The native stand-in reads its windows once, from this file.
            string windows = Path.Combine(Path.GetTempPath(), "WindowsControl.Tests-" + System.Diagnostics.Process.GetCurrentProcess().Id + ".txt");
            // Each line is "process|title"; notepad appears twice and explorer has an empty title,
            // which the alt-tab test relies on.
            File.WriteAllLines(windows, new[] { "notepad.exe|Untitled - Notepad", "notepad.exe|notes.txt - Notepad", "CALC.EXE|Calculator", "explorer.exe|", "plain|Plain window" });
            Environment.SetEnvironmentVariable("VECTIR_WINDOWS", windows);
        }

        readonly WindowsControlPlugin plugin = new WindowsControlPlugin();
        /// <summary>
        /// Keeps every event in arrival order, so the time test can read its two refreshes as
        /// data[0] and data[1].
        /// </summary>
        readonly List<DataSourceEventArgs> data = new List<DataSourceEventArgs>();
        /// <summary>
        /// A Guid per instance keeps tests from sharing or deleting each other's files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "WindowsControl.Tests-" + Guid.NewGuid());

        public WindowsControlPluginTests()
        {
            // Subscribed before Initialise, so any event raised during initialisation is recorded
            // too.
            plugin.DataSourceEvent += (s, e) => data.Add(e);
            plugin.Initialise();
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// One CommandPayload per string, in order; with no strings the list is empty, which the
        /// refusal theory uses.
        /// </summary>
        static List<CommandPayload> Payload(params string[] values)
        {
            return values.Select(v => new CommandPayload { StringData = v }).ToList();
        }

        [Theory]
        [InlineData(0, "ExitWindowsEx shutdown")]
        [InlineData(3, "ExitWindowsEx restart")]
        [InlineData(1, "ExitWindowsEx log off")]
        [InlineData(2, "SetSuspendState standby")]
        public void PowerAndSessionCommandsReachWindows(int id, string request)
        {
            bool ran = false;
            // ran is set inside the lambda because Capture returns the captured text, not the
            // command's result.
            string log = NativeStderr.Capture(() => ran = plugin.RunStandardCommand(id));
            Assert.True(ran);
            Assert.Contains(request, log);
        }

        [Fact]
        public void ScreensaverCommandTogglesTheSetting()
        {
            string first = NativeStderr.Capture(() => Assert.True(plugin.RunStandardCommand(4)));
            string second = NativeStderr.Capture(() => Assert.True(plugin.RunStandardCommand(4)));
            Assert.Contains("screensaver", first);
            // Two toggles must report opposite states: "off" first means "on" second, and the
            // other way round.
            Assert.Equal(first.Contains("screensaver off"), second.Contains("screensaver on"));
            Assert.NotEqual(first, second);
        }

        [Theory]
        [InlineData(5)]
        [InlineData(6)]
        [InlineData(100)]
        public void OtherIdsAreNotStandardCommands(int id)
        {
            // Ids outside the standard set return false and send no native request at all.
            Assert.Equal("", NativeStderr.Capture(() => Assert.False(plugin.RunStandardCommand(id))));
        }

        [Fact]
        public void CommandLineStartsTheProcessWithItsArguments()
        {
            string output = Path.Combine(folder, "out.txt");
            // Id 5 takes the program first and its argument string second; here the shell writes
            // "ran" into out.txt.
            Assert.True(plugin.RunExtendedCommand(5, Payload("/bin/sh", "-c 'echo ran > " + output + "'")));
            // The process runs on its own, so this polls for up to 100 × 100 ms, which is ten
            // seconds.
            for (int i = 0; i < 100 && !File.Exists(output); i++)
                Thread.Sleep(100);
            Assert.Equal("ran", File.ReadAllText(output).Trim());
        }

        /// <summary>
        /// The cases are no payload, an empty program, a blank program with an argument, and a
        /// program that cannot be found.
        /// </summary>
        [Theory]
        [InlineData]
        [InlineData("")]
        [InlineData("  ", "-x")]
        [InlineData("no-such-program-here")]
        public void EmptyOrUnknownCommandLineIsRefused(params string[] values)
        {
            Assert.False(plugin.RunExtendedCommand(5, Payload(values)));
        }

        [Fact]
        public void AltTabListNamesEachTitledApplicationOnceWithoutExe()
        {
            Assert.True(plugin.RefreshDataSource(DataID.ALT_TAB_LIST));
            // Two notepad windows give one "notepad", "CALC.EXE" drops its extension but keeps its
            // case, explorer is left out for its empty title, and the order follows the file.
            Assert.Equal(new[] { "notepad", "CALC", "plain" }, data.Single(e => e.DataID == DataID.ALT_TAB_LIST).StringList);
        }

        [Fact]
        public void SystemTimeComesIn12hAnd24hFormats()
        {
            plugin.RefreshDataSource(DataID.SYSTEM_TIME_12H);
            plugin.RefreshDataSource(DataID.SYSTEM_TIME_24H);
            // The 12-hour form uses a dot and no leading zero, for example "3.07pm".
            Match h12 = Regex.Match(data[0].StringData, @"^(1[0-2]|[1-9])\.([0-5]\d)(am|pm)$");
            Match h24 = Regex.Match(data[1].StringData, @"^([01]\d|2[0-3]):([0-5]\d)$");
            Assert.True(h12.Success, data[0].StringData);
            Assert.True(h24.Success, data[1].StringData);
            // Turns the 12-hour text into minutes since midnight; 12 % 12 gives 0, so 12.05am is 5
            // and 12.05pm is 725, and 3.07pm is (3 + 12) × 60 + 7 = 907.
            int minutes12 = (int.Parse(h12.Groups[1].Value) % 12 + (h12.Groups[3].Value == "pm" ? 12 : 0)) * 60 + int.Parse(h12.Groups[2].Value);
            int minutes24 = int.Parse(h24.Groups[1].Value) * 60 + int.Parse(h24.Groups[2].Value);
            // The two refreshes may straddle a minute, so the 24-hour value may be one minute
            // later; adding 1440 keeps 23:59 against 00:00 at (0 − 1439 + 1440) % 1440 = 1.
            Assert.InRange((minutes24 - minutes12 + 1440) % 1440, 0, 1);
        }

        [Fact]
        public void FocusedApplicationSinkBringsItsWindowToTheFront()
        {
            // The lowercase name still matches the CALC.EXE window, so the match ignores case.
            Assert.True(plugin.SetStringData(DataID.FOCUSED_APP, "calc"));
            Assert.Equal(FindWindow(null, "Calculator"), GetForegroundWindow());
        }

        [Theory]
        [InlineData(DataID.FOCUSED_APP, "explorer")]
        [InlineData(1, "CALC")]
        public void FocusIsRefusedForUnknownApplicationOrSink(int id, string name)
        {
            Assert.False(plugin.SetStringData(id, name));
        }

        [Fact]
        public void FileCommandsCopyCutPasteAndDelete()
        {
            string a = Path.Combine(folder, "a.txt"), b = Path.Combine(folder, "b.txt"), sub = Path.Combine(folder, "sub");
            File.WriteAllText(a, "A");
            File.WriteAllText(b, "B");
            Directory.CreateDirectory(sub);

            // Copy (101) then paste (102) puts a copy of a.txt in sub and leaves the source in
            // place.
            Assert.True(plugin.RunExtendedCommand(101, Payload(a)));
            Assert.True(plugin.RunExtendedCommand(102, Payload(sub)));
            Assert.Equal("A", File.ReadAllText(Path.Combine(sub, "a.txt")));
            Assert.True(File.Exists(a));

            // Cut (103) then paste moves b.txt, and a second paste after the move is refused.
            Assert.True(plugin.RunExtendedCommand(103, Payload(b)));
            Assert.True(plugin.RunExtendedCommand(102, Payload(sub)));
            Assert.Equal("B", File.ReadAllText(Path.Combine(sub, "b.txt")));
            Assert.False(File.Exists(b));
            Assert.False(plugin.RunExtendedCommand(102, Payload(folder)));

            // Id 104 deletes the file it is given.
            Assert.True(plugin.RunExtendedCommand(104, Payload(a)));
            Assert.False(File.Exists(a));
        }

        [Fact]
        public void OpenStartsTheSelectedFile()
        {
            string script = Path.Combine(folder, "open.sh"), output = Path.Combine(folder, "opened.txt");
            File.WriteAllText(script, "#!/bin/sh\necho opened > " + output + "\n");
            // The script has to be executable before open (100) can start it.
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            Assert.True(plugin.RunExtendedCommand(100, Payload(script)));
            for (int i = 0; i < 100 && !File.Exists(output); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(output));
        }

        [Theory]
        [InlineData(100)]
        [InlineData(101)]
        [InlineData(103)]
        [InlineData(104)]
        public void MissingFileIsRefused(int id)
        {
            // Open, copy, cut and delete each refuse a path that does not exist.
            Assert.False(plugin.RunExtendedCommand(id, Payload(Path.Combine(folder, "missing.txt"))));
        }

        [Fact]
        public void PasteWithNothingCopiedOrIntoMissingFolderIsRefused()
        {
            string a = Path.Combine(folder, "a.txt");
            File.WriteAllText(a, "A");
            // A paste on a fresh plugin is refused, and after a copy a paste into a folder that
            // does not exist is refused too.
            Assert.False(plugin.RunExtendedCommand(102, Payload(folder)));
            Assert.True(plugin.RunExtendedCommand(101, Payload(a)));
            Assert.False(plugin.RunExtendedCommand(102, Payload(Path.Combine(folder, "missing"))));
        }
    }
}
