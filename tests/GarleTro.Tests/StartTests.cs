/*
 * Covers command-line parsing into Options, the file logger's path and output, and IxneviaInfo
 * reading and writing its ini file, including how it reports a write failure.
 */
using System;
using System.IO;
using AllaRel;
using GarleTro;
using GarleTro.OWCommandLine;
using IxneVia.Client.CommonUtils.Logging;
using Xunit;

namespace GarleTro.Tests
{
    public class StartTests
    {
        [Fact]
        public void TagAndSwitchesBecomeTheOptions()
        {
            // The first argument is a query-style tag, and the rest are "-name" or "-name=value"
            // switches. The unknown "-unknown" switch is accepted without affecting the asserted
            // values.
            Options options = Program.ParseCommandLine(new[] { "Channel=Beta&Partner=12&Language=de&Extension=abc", "-silent", "-setuppath=C:\\setup\\GarleTro.exe", "-setuptimeout=5000", "-unknown" });

            Assert.Equal("Beta", options.TaggedData.Channel);
            Assert.Equal(12, options.TaggedData.PartnerId);
            Assert.Equal("de", options.TaggedData.Language);
            Assert.Equal("abc", options.TaggedData.ExtensionId);
            Assert.True(options.Silent);
            Assert.False(options.Headless);
            Assert.Equal("C:\\setup\\GarleTro.exe", options.SetupPath);
            Assert.Equal(5000, options.SetupTimeout);
        }

        [Fact]
        public void SwitchesWithoutATagKeepTheTagDefaults()
        {
            // With no tag, Channel is "Regular" and PartnerId is null.
            Options options = Program.ParseCommandLine(new[] { "-headless" });

            Assert.Equal("Regular", options.TaggedData.Channel);
            Assert.Null(options.TaggedData.PartnerId);
            Assert.True(options.Headless);
        }

        [Fact]
        public void LoggedLineLandsInTheLogFile()
        {
            string marker = Guid.NewGuid().ToString();
            LogHelper.GetLogger(false).LogInfo("marker {0}", marker);

            string logFile = ((FileLogger)LogHelper.GetLogger()).FileName;
            // Path.Combine uses the platform separator, so the ending matches on any OS.
            Assert.EndsWith(Path.Combine("Ixnevia", "Log", "InstallerTrace.log"), logFile);
            Assert.Contains("marker " + marker, File.ReadAllText(logFile));
        }

        [Fact]
        public void SetupInfoIsWrittenAndReadBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string iniFile = Path.Combine(folder, "SetupInfo.ini");
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(Path.Combine(folder, "1.2.3.5"));
            File.WriteAllText(iniFile, "[General]\r\nCurrentVersion=1.2.3.4\r\nInstallFolder=" + folder + "\r\n[Installer]\r\nPartnerId=12\r\n");

            IxneviaInfo info = new IxneviaInfo(iniFile);
            Assert.Equal("1.2.3.4", info.CurrentVersion);
            Assert.Equal("1.2.3", info.ShorterCurrentVersion);
            Assert.Equal(12, info.PartnerId);

            info.AddInstalledVersion(new Version(1, 2, 3, 4));
            info.AddInstalledVersion(new Version(1, 2, 3, 5));
            info.RemoveInstalledVersion(new Version(1, 2, 3, 4));

            // A listed version stays only while its folder exists under InstallFolder.
            Assert.Equal(new[] { new Version(1, 2, 3, 5) }, new IxneviaInfo(iniFile).InstalledVersions);
            Assert.DoesNotContain("1.2.3.4", File.ReadAllText(iniFile).Replace("CurrentVersion=1.2.3.4", ""));
        }

        [Fact]
        public void SetupInfoWriteFailureRaisesWriteValueError()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // The constructor is given a folder in place of an ini file, so the write cannot
            // succeed. The failure must come through WriteValueError rather than an exception.
            IxneviaInfo info = new IxneviaInfo(folder);
            bool raised = false;
            info.WriteValueError += (sender, e) => raised = true;

            info.AddInstalledVersion(new Version(1, 0));

            Assert.True(raised);
        }
    }
}
