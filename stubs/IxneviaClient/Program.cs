// Stand-in for the Ixnevia client (Ixnevia.exe, and IxneviaLauncher.exe, the same program under
// another name), which cannot be had here. It records how it was started, one line per start in
// launches.txt beside itself: "<its file name>\t<arguments>", and exits.
using System;
using System.IO;
using System.Reflection;

static class Program
{
    static void Main(string[] args)
    {
        string self = Assembly.GetEntryAssembly().Location;
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(self), "launches.txt"),
            Path.GetFileName(self) + "\t" + string.Join(" ", args) + Environment.NewLine);
    }
}
