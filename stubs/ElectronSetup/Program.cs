// Stand-in for an Electron app's NSIS setup (the ZenleNex setup), which cannot be had here.
// Run as the Electron installer runs it: <setup> [/S --force-run] [extra arguments] [/d="<dir>"]
// It installs into the /d= folder (else %LOCALAPPDATA%\Programs\ElectronApp): the app's program
// (a copy of itself as app.exe) and install.log, which records the arguments it was given.
// Exit code 0 when installed, 2 when the folder cannot be written.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

static class Program
{
    static int Main(string[] args)
    {
        string target = args.Where(arg => arg.StartsWith("/d=", StringComparison.OrdinalIgnoreCase))
                            .Select(arg => arg.Substring(3).Trim('"')).FirstOrDefault()
                        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "ElectronApp");
        try
        {
            Directory.CreateDirectory(target);
            File.Copy(Assembly.GetEntryAssembly().Location, Path.Combine(target, "app.exe"), true);
            File.WriteAllText(Path.Combine(target, "install.log"), string.Join(" ", args) + Environment.NewLine);
            return 0;
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
        {
            Console.Error.WriteLine(ex.Message);
            return 2;
        }
    }
}
