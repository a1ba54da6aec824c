/*
 * Tests KeyboardPlugin's macro command by capturing what its native layer prints to stderr. The
 * static constructor writes a window list to a per-process temp folder and names it in
 * VECTIR_WINDOWS before any plugin exists. xUnit makes a new instance for each test, so every test
 * gets a freshly initialised plugin and an empty log. Macro builds the five-field payload, and Run
 * executes it and keeps only the "[win32] " lines, which lists the focus and key events in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using EvriNo;
using Keyboard;
using Xunit;

namespace Keyboard.Tests
{
    public class KeyboardPluginTests
    {
        /// <summary>
        /// Using the process id gives parallel test runs separate folders.
        /// </summary>
        static readonly string folder = Path.Combine(Path.GetTempPath(), "keyboard-tests-" + Process.GetCurrentProcess().Id);

        static KeyboardPluginTests()
        {
            // The stand-in reads its window list once, from the file VECTIR_WINDOWS names.
            Directory.CreateDirectory(folder);
            // Each line is process|title. The three suffix spellings feed the finder test's check
            // of which suffixes are stripped.
            File.WriteAllText(Path.Combine(folder, "windows.txt"), "notepad.exe|Untitled - Notepad\nCALC.EXE|Calculator\nwinword.Exe|Document1\n");
            Environment.SetEnvironmentVariable("VECTIR_WINDOWS", Path.Combine(folder, "windows.txt"));
        }

        readonly KeyboardPlugin plugin = new KeyboardPlugin();
        readonly List<string> log = new List<string>();

        public KeyboardPluginTests()
        {
            // Entries are stored as "Category: Message", the form the warning and error assertions
            // match.
            plugin.PluginLogEvent += (s, e) => log.Add(e.Category + ": " + e.Message);
            plugin.Initialise();
        }

        /// <summary>
        /// Payload order is keys, process, launch flag, focus flag, key delay in ms. The defaults
        /// give keys only, with no application and no delay.
        /// </summary>
        static List<CommandPayload> Macro(string keys, string process = "", int launch = 0, int focus = 0, int delay = 0)
        {
            return new List<CommandPayload> {
                new CommandPayload { StringData = keys }, new CommandPayload { StringData = process },
                new CommandPayload { IntegerData = launch }, new CommandPayload { IntegerData = focus }, new CommandPayload { IntegerData = delay } };
        }

        // Runs the macro and returns what the native stand-in printed.
        List<string> Run(List<CommandPayload> payload)
        {
            // Asserts the command succeeded, then strips the 8-character "[win32] " prefix from
            // each matching line.
            return NativeStderr.Capture(() => Assert.True(plugin.RunExtendedCommand(0, payload)))
                .Split('\n').Where(l => l.StartsWith("[win32] ")).Select(l => l.Substring(8)).ToList();
        }

        [Fact]
        public void MacroFocusesTheRunningApplicationThenPressesTheKeysInOrder()
        {
            // The process "notepad" matches the listed notepad.exe window, so the window is
            // focused before any key event.
            List<string> output = Run(Macro("LeftCtrl-Down + C + LeftCtrl-Up", "notepad", 1, 1, 25));

            Assert.Equal(new[] { "SetForegroundWindow notepad.exe \"Untitled - Notepad\"",
                "keybd_event vk=0xA2 down", "keybd_event vk=0x43 down", "keybd_event vk=0x43 up", "keybd_event vk=0xA2 up" }, output);
            Assert.Empty(log);
        }

        [Fact]
        public void FinderListsVisibleWindowsWithTheExeSuffixRemoved()
        {
            List<string> found = new List<string>();
            using (VisibleWindowFinder finder = new VisibleWindowFinder())
            {
                finder.FindVisibleWindows((process, title, hwnd) => found.Add(process + "|" + title + "|" + (hwnd != 0)));
                // Dispose runs twice, here and at the end of using. The test passes only if the
                // second call is harmless.
                finder.Dispose(); // and once more by using: the native finder is freed once
            }

            // ".exe" and ".EXE" are stripped but "winword.Exe" keeps its suffix, and every window
            // comes with a nonzero handle.
            Assert.Equal(new[] { "notepad|Untitled - Notepad|True", "CALC|Calculator|True", "winword.Exe|Document1|True" }, found);
        }

        [Theory]
        [InlineData("A", 0x41)]
        [InlineData("D1", 0x31)]
        [InlineData("Return", 0x0D)]
        [InlineData("PageDown", 0x22)]
        [InlineData("Escape", 0x1B)]
        [InlineData("LWin", 0x5B)]
        [InlineData("NumPad5", 0x65)]
        [InlineData("F10", 0x79)]
        [InlineData("RightAlt", 0xA5)]
        [InlineData("OemPlus", 0xBB)]
        [InlineData("OemQuotes", 0xDE)]
        [InlineData("OemBackslash", 0xE2)]
        public void KeyNameBecomesItsVirtualKey(string name, int virtualKey)
        {
            // The expected code is printed as two uppercase hex digits, so 0x0D appears as "0x0D".
            string vk = "keybd_event vk=0x" + virtualKey.ToString("X2");

            // A plain key name gives one down event followed by one up event.
            Assert.Equal(new[] { vk + " down", vk + " up" }, Run(Macro(name)));
        }

        [Theory]
        [InlineData("LeftShift-Down + A + LeftShift-Up", "0xA0 down,0x41 down,0x41 up,0xA0 up")]
        [InlineData(" + LeftCtrl-Up + B", "0xA2 up,0x42 down,0x42 up")]
        [InlineData("LeftAlt-Down +  + F4 + LeftAlt-Up", "0xA4 down,0x73 down,0x73 up,0xA4 up")]
        public void HeldModifiersArePressedAndReleasedApart(string keys, string expected)
        {
            // A "-Down" or "-Up" suffix sends only that half. Empty segments, such as a leading "
            // + " or "+  +", are skipped.
            Assert.Equal(expected.Split(',').Select(e => "keybd_event vk=" + e), Run(Macro(keys)));
        }

        [Fact]
        public void UnknownKeyNamesAreLoggedAndSkipped()
        {
            List<string> output = Run(Macro("Bogus + 1 + System + B"));

            Assert.Equal(new[] { "keybd_event vk=0x42 down", "keybd_event vk=0x42 up" }, output);
            // Each unknown name is logged once and skipped, and the keys after it still run. "1"
            // is unknown because digits are named D1 and so on.
            Assert.Equal(new[] { "Warning: Unknown key Bogus", "Warning: Unknown key 1", "Warning: Unknown key System" }, log);
        }

        [Fact]
        public void KeysAreKeyDelayApart()
        {
            Stopwatch watch = Stopwatch.StartNew();
            Run(Macro("A + B + C", delay: 150));

            // Three keys with a 150 ms delay give at least two gaps, so at least 300 ms. The 3000
            // ms bound allows for slow runs.
            Assert.InRange(watch.ElapsedMilliseconds, 300, 3000);
        }

        [Fact]
        public void ApplicationWithoutWindowIsStartedBeforeTheKeys()
        {
            string marker = Path.Combine(folder, "started");
            string program = Path.Combine(folder, "program.sh");
            // The script writes the marker file when it runs. It has no entry in the window list,
            // so the plugin must start it.
            File.WriteAllText(program, "#!/bin/sh\necho started > '" + marker + "'\n");
            Process.Start("chmod", "+x '" + program + "'").WaitForExit();

            List<string> output = Run(Macro("A", program, 1, 1));

            // Waits up to 50 × 100 ms = 5 s for the started script to write its marker.
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(marker));
            // The keys are still sent after the start, and no focus line appears because the
            // script has no listed window.
            Assert.Equal(new[] { "keybd_event vk=0x41 down", "keybd_event vk=0x41 up" }, output);
        }

        [Fact]
        public void ApplicationThatCannotStartStopsTheMacro()
        {
            List<string> output = Run(Macro("A", Path.Combine(folder, "missing-program"), 1, 1));

            // Neither key event is printed, and exactly one "Could not start" error is logged.
            Assert.Empty(output);
            Assert.Single(log, l => l.StartsWith("Error: Could not start "));
        }

        [Fact]
        public void FocusFollowsItsOwnFlag()
        {
            // With launch off and focus on, the existing window is still focused. With launch on
            // and focus off, it is not.
            Assert.Equal(new[] { "SetForegroundWindow notepad.exe \"Untitled - Notepad\"", "keybd_event vk=0x41 down", "keybd_event vk=0x41 up" }, Run(Macro("A", "notepad", 0, 1)));
            Assert.Equal(new[] { "keybd_event vk=0x41 down", "keybd_event vk=0x41 up" }, Run(Macro("A", "notepad", 1, 0)));
        }
    }
}
