/*
 * Turns command-line arguments into an Options by reflection: each "-name" or "-name=value" is
 * matched, case-insensitively, to a public property and converted to its type. Adding a property
 * adds a switch with no other change. The distribution tag comes from the caller, and no switch
 * can replace it.
 */
using System;
using System.Globalization;
using System.Reflection;
using GarleTro.Tagging;

namespace GarleTro.OWCommandLine
{
    /// <summary>
    /// The parsed command line: the distribution tag and one switch per member. A bool member is
    /// set by "-name", any other by "-name=value"; names are matched without regard to case.
    /// </summary>
    public class Options
    {
        /// <summary>
        /// Parse overwrites this default with the caller's tag, which may be null.
        /// </summary>
        public TaggingData TaggedData { get; set; } = new TaggingData();

        public bool Silent { get; set; }
        public bool Headless { get; set; }
        public bool Offline { get; set; }
        public string SetupPath { get; set; }
        public bool RunAsSystemAccount { get; set; }
        public bool NoAutoLaunch { get; set; }
        public bool Tester { get; set; }
        public string AnalyticsParameters { get; set; }
        public string APIUrlOverride { get; set; }
        public bool AllowOSInsider { get; set; }
        public bool SimulateOSInsider { get; set; }
        public bool TestCMP { get; set; }
        public bool TestDotNet { get; set; }
        public bool ShowScriptErrors { get; set; }
        public bool DisableAppShortcut { get; set; }
        public bool DisableDesktopShortcut { get; set; }
        public bool DisableChangeLocation { get; set; }
        public bool HasCustomPromoPages { get; set; }
        public int PartnerCustomizationLevel { get; set; }
        public string UseCustomProgress { get; set; }
        public string TroubleshootUrl { get; set; }
        public string DiscordUrl { get; set; }
        public bool IsZenleNex { get; set; }
        public string ZenleNexUrl { get; set; }
        public bool ElectronSlientSetup { get; set; }
        public string ElectronAdditionalArgs { get; set; }
        public bool RunSetupAsUser { get; set; }
        /// <summary>
        /// Absent, it stays null; "-SetupTimeout=30" gives 30 through its underlying int.
        /// </summary>
        public int? SetupTimeout { get; set; }
        public bool AutoCloseOnFinishInstallation { get; set; }
        public bool MiniSTP { get; set; }
        public bool DebugErrorWindows { get; set; }
        public bool SimulateCrash { get; set; }
        public bool CompleteOfflineInstallation { get; set; }

        /// <summary>
        /// Reads the switches; an argument that names no member is left alone.
        /// </summary>
        public static Options Parse(string[] args, TaggingData taggedData)
        {
            Options options = new Options { TaggedData = taggedData };
            // A null array is read as no arguments, and null entries are skipped below.
            foreach (string arg in args ?? new string[0])
            {
                if (arg == null || !arg.StartsWith("-"))
                    continue;

                // Splits at the first '=' only, so "-AnalyticsParameters=a=b" sets the value
                // "a=b".
                string[] parts = arg.Substring(1).Split(new[] { '=' }, 2);
                PropertyInfo property = typeof(Options).GetProperty(parts[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                // Unknown names, such as "--Silent" (name "-Silent") or a bare "-", are ignored.
                // TaggedData is excluded so the tag cannot come from the command line.
                if (property == null || property.PropertyType == typeof(TaggingData))
                    continue;

                // Unwraps int? so SetupTimeout converts like int. Non-bool types need "=value",
                // and a switch without one is ignored. A value that does not convert, such as
                // "-SetupTimeout=abc", throws out of Parse.
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                // "-Silent" sets true and "-Silent=false" sets false. A value bool.Parse rejects,
                // such as "yes", throws out of Parse.
                if (type == typeof(bool))
                    property.SetValue(options, parts.Length == 1 || bool.Parse(parts[1]));
                else if (parts.Length == 2)
                    property.SetValue(options, Convert.ChangeType(parts[1], type, CultureInfo.InvariantCulture));
            }
            return options;
        }
    }
}
