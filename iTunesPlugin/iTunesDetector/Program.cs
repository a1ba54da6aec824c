using System;
using System.IO;
using System.Linq;

namespace iTunesDetector
{
    /// <summary>
    /// Writes the folder that holds the iTunes program, or "Not installed", to
    /// LocalApplicationData\Vectir\Temp\iTunesPath.tmp for the iTunes plugin. It looks in the
    /// iTunes folders under Program Files and in its own folder (Plugins\Application).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string[] folders = new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 }
                .Select(Environment.GetFolderPath).Where(f => f != "").Select(f => Path.Combine(f, "iTunes"))
                .Concat(new[] { Path.GetDirectoryName(typeof(Program).Assembly.Location) }).ToArray();
            string found = folders.FirstOrDefault(f => File.Exists(Path.Combine(f, "iTunes.exe")) || File.Exists(Path.Combine(f, "iTunes")));

            string tempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Vectir", "Temp");
            Directory.CreateDirectory(tempDir);
            File.WriteAllText(Path.Combine(tempDir, "iTunesPath.tmp"), (found ?? "Not installed") + Environment.NewLine);
        }
    }
}
