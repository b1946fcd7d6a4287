// Stand-in for Microsoft's .NET Framework 4.8 web installer (ndp48-web.exe), which cannot be had
// here. Like the real one it records the installed framework in the registry
// (HKLM\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full, Release = 528040) and exits 0;
// 1603 (fatal error) when the value cannot be written.
using System;
using Microsoft.Win32;

static class Program
{
    static int Main(string[] args)
    {
        try
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                key.SetValue("Release", 528040, RegistryValueKind.DWord);
                key.SetValue("Version", "4.8.03761");
            }
            return 0;
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is System.IO.IOException)
        {
            Console.Error.WriteLine(ex.Message);
            return 1603;
        }
    }
}
