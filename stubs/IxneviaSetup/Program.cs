// Stand-in for the Ixnevia client's NSIS setup (IxneviaSetup.exe), which cannot be had here.
// Run as the installer runs it: IxneviaSetup.exe /S "/TargetDir=<dir>" -ignoredotnet
// It installs the client stand-in (Ixnevia.exe from its own folder) into the target folder as
// Ixnevia.exe and IxneviaLauncher.exe, records the install in ProgramData\Ixnevia\Setup\SetupInfo.ini
// (InstallFolder, CurrentVersion from version.txt beside it) and exits with an NSIS code:
// 0 installed, 1 no target folder given, 2 the files could not be written.
using System;
using System.IO;
using System.Linq;

static class Program
{
    static int Main(string[] args)
    {
        string target = args.Where(arg => arg.StartsWith("/TargetDir=", StringComparison.OrdinalIgnoreCase))
                            .Select(arg => arg.Substring("/TargetDir=".Length).Trim('"')).FirstOrDefault();
        if (string.IsNullOrEmpty(target))
            return 1;

        string here = AppDomain.CurrentDomain.BaseDirectory;
        string versionFile = Path.Combine(here, "version.txt");
        string version = File.Exists(versionFile) ? File.ReadAllText(versionFile).Trim() : "1.0.0.0";
        try
        {
            Directory.CreateDirectory(target);
            File.Copy(Path.Combine(here, "Ixnevia.exe"), Path.Combine(target, "Ixnevia.exe"), true);
            File.Copy(Path.Combine(here, "Ixnevia.exe"), Path.Combine(target, "IxneviaLauncher.exe"), true);
            Directory.CreateDirectory(Path.Combine(target, version));

            string setupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixnevia", "Setup");
            Directory.CreateDirectory(setupFolder);
            File.WriteAllText(Path.Combine(setupFolder, "SetupInfo.ini"),
                "[General]\r\nCurrentVersion=" + version + "\r\nInstallFolder=" + target + "\r\n");
            return 0;
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
        {
            Console.Error.WriteLine(ex.Message);
            return 2;
        }
    }
}
