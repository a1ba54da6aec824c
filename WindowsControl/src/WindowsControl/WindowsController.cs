/*
 * Carries out the plugin's requests against Windows: numbered power and session commands, running
 * a command line, file open, copy, cut, paste and delete, and publishing the visible applications
 * and the clock as data sources. Results reach the host through two callbacks: the data delegate
 * given at construction and a log delegate bound afterwards, each skipped while null. The
 * application list is rebuilt from a fresh window enumeration each time it is published or used to
 * focus a window. The copy or cut selection persists across calls until a cut is pasted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using EvriNo;

namespace WindowsControl
{
    /// <summary>
    /// Does the plugin's work: power and session requests, the command line, the application list, the
    /// system time, the focused application and the file commands.
    /// </summary>
    public class WindowsController
    {
        /// <summary>
        /// Callbacks into the host: one receives data source values, the other receives log
        /// messages with a category.
        /// </summary>
        public delegate void WinCntrlDataEventDelegate(DataSourceEventArgs e);
        public delegate void WinCntrlLogDelegate(string mssg, PluginLogCategory category);

        private WinCntrlDataEventDelegate dataEventDelegate;
        private WinCntrlLogDelegate logDelegate;
        private VisibleWindowFinder windowFinder = new VisibleWindowFinder();
        /// <summary>
        /// Rebuilt on every FindApplications call, so it reflects only the windows seen by the
        /// latest enumeration.
        /// </summary>
        private List<ApplicationInfo> applications = new List<ApplicationInfo>();
        /// <summary>
        /// The file the last Copy or Cut selected, for Paste.
        /// </summary>
        private string copiedFile;
        /// <summary>
        /// True when copiedFile came from Cut, which makes the next Paste a move instead of a copy.
        /// </summary>
        private bool copiedFileIsCut;

        public WindowsController(WinCntrlDataEventDelegate dataEventDlgt)
        {
            this.dataEventDelegate = dataEventDlgt;
        }

        public void BindLogDelegate(WinCntrlLogDelegate logDlgt)
        {
            this.logDelegate = logDlgt;
        }

        /// <summary>
        /// Maps the standard command IDs 0 to 4 to system calls and returns whether the call
        /// reported success; any other ID returns false without doing anything.
        /// </summary>
        public bool RunCommand(int commandID)
        {
            switch (commandID)
            {
                case 0:                                      // shutdown
                    // Shutdown, standby and restart need the shutdown privilege on the process
                    // token; short-circuiting skips the system call when the privilege cannot be
                    // enabled.
                    return EnableShutdownPrivilege() && NativeMethods.ExitWindowsEx(NativeMethods.EWX_POWEROFF, 0);
                case 1:                                      // log off
                    // Ending the user's own session is attempted without enabling any privilege.
                    return NativeMethods.ExitWindowsEx(NativeMethods.EWX_LOGOFF, 0);
                case 2:                                      // standby
                    return EnableShutdownPrivilege() && NativeMethods.SetSuspendState(false, false, false);
                case 3:                                      // restart
                    return EnableShutdownPrivilege() && NativeMethods.ExitWindowsEx(NativeMethods.EWX_REBOOT, 0);
                case 4:                                      // toggle screensaver
                    bool active = false;
                    // The return value is ignored, so if the read fails, active stays false and
                    // the toggle turns the screensaver on.
                    NativeMethods.SystemParametersInfo(NativeMethods.SPI_GETSCREENSAVEACTIVE, 0, ref active, 0);
                    // Writes the opposite state: an active screensaver sends 0, and an inactive
                    // one sends 1.
                    return NativeMethods.SystemParametersInfo(NativeMethods.SPI_SETSCREENSAVEACTIVE, active ? 0u : 1u, IntPtr.Zero, NativeMethods.SPIF_UPDATEINIFILE_SENDCHANGE);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Shows the command line dialog, filled from the existing command if there is one; null on cancel.
        /// </summary>
        public ExtendedCommand GetCommandLineCommand(ExtendedCommand existingCommand)
        {
            CommandLineDialog dialog = new CommandLineDialog();
            // The dialog is pre-filled only when both the process and the arguments payloads are
            // present; a payload with a single entry leaves the fields empty.
            if (existingCommand != null && existingCommand.Payload != null && existingCommand.Payload.Count > 1)
            {
                dialog.Process = existingCommand.Payload[0].StringData;
                dialog.Arguments = existingCommand.Payload[1].StringData;
            }
            if (dialog.ShowDialog() != true)
                return null;

            ExtendedCommand command = new ExtendedCommand();
            // Process "notepad" with empty arguments gives the name "notepad", because Trim
            // removes the trailing space.
            command.Name = (dialog.Process + " " + dialog.Arguments).Trim();
            command.Payload = new List<CommandPayload>();
            command.Payload.Add(new CommandPayload() { StringData = dialog.Process });
            command.Payload.Add(new CommandPayload() { StringData = dialog.Arguments });
            // Tells the host that the stored command should be replaced with this one.
            command.CommandUpdated = true;
            return command;
        }

        /// <summary>
        /// The first payload is the process, the rest its arguments.
        /// </summary>
        public bool RunCommandLine(List<CommandPayload> payload)
        {
            string process = payload != null && payload.Count > 0 ? payload[0].StringData : null;
            if (string.IsNullOrWhiteSpace(process))
            {
                Log("Command line: no process given", PluginLogCategory.Warning);
                return false;
            }
            // Payloads ["cmd", "/c", "dir"] give the arguments "/c dir".
            string arguments = string.Join(" ", payload.Skip(1).Select(p => p.StringData));
            try
            {
                // Any start failure, such as an unknown executable, is caught below and reported
                // as false rather than thrown to the host.
                Process.Start(process.Trim(), arguments);
                return true;
            }
            catch (Exception e)
            {
                Log("Command line: could not run " + process + ": " + e.Message, PluginLogCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// The file commands; the first payload is the selected file, or for Paste the selected folder.
        /// </summary>
        public bool RunFileCommand(int commandID, List<CommandPayload> payload)
        {
            // A missing path stays null; the catch below turns the resulting failure into a logged
            // false.
            string path = payload != null && payload.Count > 0 ? payload[0].StringData : null;
            try
            {
                switch (commandID)
                {
                    case 100:                                // open
                        // Hands the path to the shell, so a document opens in its associated
                        // program.
                        Process.Start(path);
                        return true;
                    case 101:                                // copy
                    case 103:                                // cut
                        // Copy and Cut only record the path after checking that the file exists;
                        // the file itself is not touched until Paste.
                        if (!File.Exists(path))
                            throw new FileNotFoundException("no such file", path);
                        copiedFile = path;
                        copiedFileIsCut = commandID == 103;
                        return true;
                    case 102:                                // paste
                        if (copiedFile == null)
                            throw new InvalidOperationException("nothing copied");
                        // Copying C:\a\report.txt into the folder D:\out gives the target
                        // D:\out\report.txt.
                        string target = Path.Combine(path, Path.GetFileName(copiedFile));
                        if (copiedFileIsCut)
                        {
                            // After a move the source is gone, so the selection is cleared; a
                            // second Paste then throws "nothing copied".
                            File.Move(copiedFile, target);
                            copiedFile = null;
                        }
                        else
                            File.Copy(copiedFile, target);
                        return true;
                    case 104:                                // delete
                        if (!File.Exists(path))
                            throw new FileNotFoundException("no such file", path);
                        File.Delete(path);
                        return true;
                }
            }
            catch (Exception e)
            {
                Log("File command " + commandID + " on " + path + ": " + e.Message, PluginLogCategory.Error);
            }
            // Reached after any logged failure and for command IDs outside 100 to 104, which are
            // not logged.
            return false;
        }

        public void RefreshDataSource(int dataID)
        {
            switch (dataID)
            {
                case DataID.ALT_TAB_LIST:
                    FindApplications();
                    // Publishes only the process names, one per application, in the order their
                    // windows were enumerated.
                    RaiseDataEvent(new DataSourceEventArgs(dataID, applications.ConvertAll(a => a.ApplicationName)));
                    break;
                case DataID.SYSTEM_TIME_12H:
                    // At 14:05 the format gives "2.05PM", which is lowered to "2.05pm"; the
                    // invariant culture fixes the AM/PM designator.
                    RaiseDataEvent(new DataSourceEventArgs(dataID, DateTime.Now.ToString("h.mmtt", CultureInfo.InvariantCulture).ToLowerInvariant()));
                    break;
                case DataID.SYSTEM_TIME_24H:
                    // At 14:05 this gives "14:05".
                    RaiseDataEvent(new DataSourceEventArgs(dataID, DateTime.Now.ToString("HH:mm", CultureInfo.InvariantCulture)));
                    break;
            }
        }

        /// <summary>
        /// The focused application sink: brings the named application's window to the front.
        /// </summary>
        public bool SetStringData(int dataID, string data)
        {
            // Only the focused application ID is accepted; every other ID returns false.
            if (dataID != DataID.FOCUSED_APP)
                return false;
            // The list is refreshed first so that a window opened since the last refresh can be
            // found; names match regardless of case.
            FindApplications();
            ApplicationInfo app = applications.Find(a => string.Equals(a.ApplicationName, data, StringComparison.OrdinalIgnoreCase));
            if (app == null)
            {
                Log("No application named " + data, PluginLogCategory.Warning);
                return false;
            }
            IntPtr hwnd = (IntPtr)app.WindowHandle;
            // A minimised window is restored before it is brought forward.
            if (NativeMethods.IsIconic(hwnd))
                NativeMethods.ShowWindow(hwnd, NativeMethods.SW_RESTORE);
            // Windows may refuse the foreground change, and then false is returned.
            return NativeMethods.SetForegroundWindow(hwnd);
        }

        /// <summary>
        /// One entry per application: the first window found for each process name.
        /// </summary>
        private void FindApplications()
        {
            applications.Clear();
            windowFinder.FindVisibleWindows(this.OnVisibleWindowFound);
        }

        private void OnVisibleWindowFound(string processName, int hwnd)
        {
            // Keeps the first window reported for each process name and ignores later windows of
            // the same process; this comparison is case-sensitive.
            if (!applications.Exists(a => a.ApplicationName == processName))
                applications.Add(new ApplicationInfo(processName, hwnd));
        }

        /// <summary>
        /// Enables SeShutdownPrivilege on this process's token; returns true only if opening the
        /// token, looking up the privilege and adjusting the token all succeed.
        /// </summary>
        private static bool EnableShutdownPrivilege()
        {
            IntPtr token;
            if (!NativeMethods.OpenProcessToken(Process.GetCurrentProcess().Handle, NativeMethods.TOKEN_ADJUST_PRIVILEGES | NativeMethods.TOKEN_QUERY, out token))
                return false;
            NativeMethods.TokenPrivileges privileges = new NativeMethods.TokenPrivileges();
            privileges.Count = 1;
            privileges.Attributes = NativeMethods.SE_PRIVILEGE_ENABLED;
            // The lookup writes the privilege's LUID straight into the struct; the adjust call
            // asks for no previous state, hence the zero length and the null pointers.
            bool enabled = NativeMethods.LookupPrivilegeValue(null, "SeShutdownPrivilege", out privileges.Luid)
                && NativeMethods.AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero);
            // Reached whether or not the lookup and adjust steps succeeded, so the token handle is
            // always released once it was opened.
            NativeMethods.CloseHandle(token);
            return enabled;
        }

        /// <summary>
        /// Drops the event when no data delegate was given.
        /// </summary>
        private void RaiseDataEvent(DataSourceEventArgs e)
        {
            if (dataEventDelegate != null)
                dataEventDelegate(e);
        }

        private void Log(string mssg, PluginLogCategory category)
        {
            if (logDelegate != null)
                logDelegate(mssg, category);
        }
    }
}
