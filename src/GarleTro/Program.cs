using System;
using System.Linq;
using IxneVia.Client.CommonUtils.Logging;
using GarleTro.OWCommandLine;
using GarleTro.Tagging;
using GarleTro.tagging;

namespace GarleTro
{
    public static class Program
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        [STAThread]
        public static void Main(string[] args)
        {
            Options options = ParseCommandLine(args);
            s_Logger.LogInfo("Installer started: {0}", string.Join(" ", args));
        }

        /// <summary>
        /// The first argument is the distribution tag unless it is a switch; the switches fill the
        /// rest of the Options.
        /// </summary>
        public static Options ParseCommandLine(string[] args)
        {
            string[] tagArgs = args.Length > 0 && !args[0].StartsWith("-") ? args.Take(1).ToArray() : new string[0];
            TaggingData taggedData = TagExtract.Extract(tagArgs);
            Options options = Options.Parse(args, taggedData);
            s_Logger.LogInfo("Options: silent={0} headless={1} offline={2} setupPath={3}", options.Silent, options.Headless, options.Offline, options.SetupPath);
            return options;
        }
    }
}
