using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// What the native stand-in prints to standard error while an action runs: the process's native
/// standard error is redirected to a file meanwhile.
/// </summary>
public static class NativeStderr
{
    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int fd, int fd2);
    [DllImport("libc")] static extern int close(int fd);

    public static string Capture(Action action)
    {
        string file = Path.GetTempFileName();
        int saved = dup(2);
        using (FileStream log = new FileStream(file, FileMode.Create))
        {
            dup2((int)log.SafeFileHandle.DangerousGetHandle(), 2);
            try { action(); }
            finally { dup2(saved, 2); close(saved); }
        }
        string text = File.ReadAllText(file);
        File.Delete(file);
        return text;
    }
}
