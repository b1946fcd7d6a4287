using System.IO;
using IxneVia.Client.CommonUtils.CommandLine;
using Newtonsoft.Json.Linq;
using ShellLinkHelper;
using IPersistFile = System.Runtime.InteropServices.ComTypes.IPersistFile;

namespace IxneVia.Client.CommonUtils
{
    public static class AppShortcutHelper
    {
        private const string k_IxneviaLauncher = "IxneviaLauncher.exe";

        /// <summary>
        /// Makes "&lt;app name&gt;.lnk" in the folder, starting the app through the client's launcher.
        /// The app's name and id come from manifest.json in its unpacked folder. Throws where the
        /// shell cannot make links.
        /// </summary>
        public static void CreateShortcutForAppByFolderPath(string opkPath, string shortcutFolder, string targetDir, bool desktop = false)
        {
            JObject manifest = JObject.Parse(File.ReadAllText(Path.Combine(opkPath, "manifest.json")));
            string uid = (string)manifest["UID"] ?? Path.GetFileName(opkPath);
            string name = (string)manifest["meta"]?["name"] ?? uid;

            IShellLinkW link = (IShellLinkW)new ShellLink();
            link.SetPath(Path.Combine(targetDir, k_IxneviaLauncher));
            link.SetWorkingDirectory(targetDir);
            link.SetArguments(string.Format("-{0} {1} -from-{2}", Switches.kLaunchapp, uid, desktop ? "desktop" : "startmenu"));
            link.SetDescription(name);
            ((IPersistFile)link).Save(Path.Combine(shortcutFolder, name + ".lnk"), false);
        }
    }
}
