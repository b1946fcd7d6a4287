/*
 * Sends installer analytics to two places: counters queued on IxneviaAPI and, when a Google
 * Analytics ID was given, events sent through a GAnalyticsAuditer. Each queued counter gets
 * DefaultExtraData merged under the caller's extras, the version read once in the constructor, and
 * PartnerID. Google Analytics events can also be copied as funnel counters, whose names
 * fixCounterName prefixes by install mode. Two flags stop events from repeating:
 * _uniquePerSessionEvents for one-off analytics and m_DidSendFinishAnalytics for the finish
 * counter, which uses AddCounterSync instead of EnqueueAddCounter. IxneviaAPI must be assigned
 * before any counter method runs while Offline is false.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.GAuditing;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.Settings;

namespace GarleTro
{
    /// <summary>
    /// Sends installer analytics to the IxneviaAPI counters and, when a Google Analytics ID is set,
    /// to Google Analytics. Every public send path returns at once when Offline is true.
    /// </summary>
    public class GoogleAnalyticsHelper
    {
        public IxneviaAPI IxneviaAPI { get; set; }
        public SettingsCommon SettingsCommon { get; set; }
        /// <summary>
        /// Sent with every counter; the constructor never sets it, so it is 0 until a caller
        /// assigns it.
        /// </summary>
        public int PartnerID { get; set; }
        /// <summary>
        /// Fixed at construction; every send method checks it first and does nothing when it is
        /// true.
        /// </summary>
        public bool Offline { get; private set; }

        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// Records which analytics were already sent this session, so IxneviaAPIUniqueAuditingEvent
        /// enqueues each value at most once.
        /// </summary>
        private readonly Dictionary<eIxneviaAnalytics, bool> _uniquePerSessionEvents = new();
        /// <summary>
        /// Base extras copied into each queued counter's extra data; a key in the caller's
        /// dictionary overrides the same key here. They are not added to Google Analytics events or
        /// to the finish counter.
        /// </summary>
        public Dictionary<string, string> DefaultExtraData { get; private set; } = new();
        /// <summary>
        /// Stays null if TryExtractingCurrentVersion fails, and counters are then queued with a
        /// null version.
        /// </summary>
        private string _currentVersion;
        /// <summary>
        /// Set before the finish counter is sent, so a send that throws is not retried and any
        /// later finish type in the same session is dropped.
        /// </summary>
        private bool m_DidSendFinishAnalytics;
        private readonly string m_GoogleAnalyticsID;
        private readonly GAnalyticsAuditer m_GAnalyticsAuditer;
        private readonly bool m_SilentMode;

        public GoogleAnalyticsHelper(
          SettingsCommon i_SettingsCommon,
          string i_GoogleAnalyticsID,
          string i_TenDigitsSemiUniqueOW_Name,
          bool i_SilentMode,
          bool offline,
          IxneviaAPI api = null
        )
        {
            SettingsCommon = i_SettingsCommon;
            m_GoogleAnalyticsID = i_GoogleAnalyticsID;
            m_SilentMode = i_SilentMode;
            Offline = offline;

            IxneviaAPI = api;

            m_GAnalyticsAuditer = new GAnalyticsAuditer(
                i_SettingsCommon,
                i_GoogleAnalyticsID,
                i_TenDigitsSemiUniqueOW_Name
            );

            // The key is "OSBuild", the member name produced by nameof.
            DefaultExtraData[nameof(OSInfoHelper.OSBuild)] =
                OSInfoHelper.GetOsVerByKernelDllStr();
            TryExtractingCurrentVersion();
        }
        /// <summary>
        /// Fills _currentVersion from the executing assembly, once, from the constructor.
        /// </summary>
        private void TryExtractingCurrentVersion()
        {
            try
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                _currentVersion = version.ToString();
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Failed extacting current version", e);
            }
        }

        public void LogInfo(string i_LogLine) => s_Logger.LogInfo(i_LogLine);

        public void CatchException(string i_Message, Exception ex) => 
            s_Logger.HandleCatch(ex, i_Message);


        internal void IxneviaAPIAuditingFunnelEvent(
          string i_CounterName,
          Dictionary<string, string> extra = null)
        {
            if (Offline)
                return;

            // The prefix and the underscore replacement apply only to funnel counters;
            // IxneviaAPIAuditingEvent counters use the bare enum name.
            i_CounterName = fixCounterName(i_CounterName);

            // Built as a copy, so per-event extras never change DefaultExtraData itself; keys in
            // extra overwrite the defaults.
            var combinedExtra = new Dictionary<string, string>(DefaultExtraData);

            if (extra != null)
            {
                foreach (string key in extra.Keys)
                {
                    combinedExtra[key] = extra[key];
                }
            }

            if (!string.IsNullOrEmpty(i_CounterName))
            {
                LogInfo($"Ixnevia setup - Auditing to Datacenter counter {i_CounterName}");
                // Enqueued, not sent at once; sending happens inside IxneviaAPI. A null IxneviaAPI
                // throws here.
                IxneviaAPI.EnqueueAddCounter(_currentVersion, "", PartnerID, i_CounterName, "",
                    extra: combinedExtra);
            }
        }

        internal void IxneviaAPIAuditingEvent(
          eIxneviaAnalytics i_Analytic,
          IDictionary<string, string> i_Extra)
        {
            if (Offline)
                return;

            // The enum member name is used as it is, with no install-mode prefix and no space
            // replacement.
            string counterName = i_Analytic.ToString();

            var combinedExtra = new Dictionary<string, string>(DefaultExtraData);

            if (i_Extra != null)
            {
                foreach (string key in i_Extra.Keys)
                {
                    combinedExtra[key] = i_Extra[key];
                }
            }


            LogInfo($"Ixnevia setup - Auditing to analyticsnew {counterName}");

            IxneviaAPI.EnqueueAddCounter(_currentVersion, "", PartnerID, counterName, "",
                extra: combinedExtra);
        }

        internal void IxneviaAPIAuditingEvent(
          eIxneviaAnalytics i_Analytic,
          double value,
          IDictionary<string, string> i_Extra)
        {
            if (Offline)
                return;
            string counterName = i_Analytic.ToString();
            LogInfo("Ixnevia setup - Auditing to analyticsnew " + counterName);

            var combinedExtra = new Dictionary<string, string>(DefaultExtraData);

            if (i_Extra != null)
            {
                foreach (string key in i_Extra.Keys)
                {
                    combinedExtra[key] = i_Extra[key];
                }
            }

            // Same as the overload above, but also passes a numeric value, such as the download
            // rate from SendSetupDownloadAverageGAnalyticsEvent.
            IxneviaAPI.EnqueueAddCounter(_currentVersion, "", PartnerID, counterName, "", value: value,
                extra: combinedExtra);
        }

        internal void IxneviaAPIUniqueAuditingEvent(
          eIxneviaAnalytics i_Analytic,
          IDictionary<string, string> i_Extra = null)
        {
            if (Offline)
                return;
            if (_uniquePerSessionEvents.ContainsKey(i_Analytic))
                return;
            // The analytic is marked before it is sent, so even if the send throws it is not tried
            // again this session.
            _uniquePerSessionEvents[i_Analytic] = true;
            IxneviaAPIAuditingEvent(i_Analytic, i_Extra);
        }

        /// <summary>
        /// Picks the prefix in a fixed order: silent mode first, then a match of
        /// AnalyticsParameters with the TeamSpeak identifier, else the manual prefix. Spaces then
        /// become underscores, so "Installer_Setup Download Rate" becomes the prefix plus
        /// "Installer_Setup_Download_Rate".
        /// </summary>
        private string fixCounterName(string i_CounterName)
        {
            string prefix = "";
            if (m_SilentMode)
                prefix = IxneviaInstaller.k_SilentInstallPrefix;
            else if (SettingsCommon.Basic.AnalyticsParameters.Value == IxneviaInstaller.k_TeamSpeakClientAnalyticsIdentifyer)
                prefix = IxneviaInstaller.k_TeamSpeakInstallPrefix;
            else
                prefix = IxneviaInstaller.k_ManualInstallPrefix;
            return prefix + i_CounterName.Replace(' ', '_');
        }

        internal void IxneviaAPIAuditFinishInstaller(
          eInstallerFinishTypes i_FinishType,
          Dictionary<string, string> i_ExtraData)
        {
            if (Offline)
                return;
            if (m_DidSendFinishAnalytics)
                return;
            m_DidSendFinishAnalytics = true;
            // The name is "Finish_" plus the finish type's enum name, prefixed by install mode.
            string counterName = fixCounterName("Finish_" + i_FinishType.ToString());
            if (string.IsNullOrEmpty(counterName))
                return;
            LogInfo("Ixnevia setup - Auditing Finish of install to Datacenter counter " + counterName);
            // This version comes from the entry assembly, not the executing assembly used for
            // _currentVersion.
            string version = Assembly.GetEntryAssembly().GetName().Version.ToString();

            // Passes i_ExtraData as it is, without merging DefaultExtraData.
            IxneviaAPI.AddCounterSync(version, "", PartnerID, counterName, "", extra: i_ExtraData);
        }

        internal void GAnalyticsAuditingEvent(
          eEventCategories i_Category,
          string i_Action,
          bool i_SendToOWAuditing = true)
        {
            // Defaults to an empty label and a duration of 0.
            GAnalyticsAuditingEvent(i_Category, i_Action, string.Empty, 0, i_SendToOWAuditing);
        }

        internal void GAnalyticsAuditingEvent(
          eEventCategories i_Category,
          string i_Action,
          string i_Label,
          bool i_SendToOWAuditing = true)
        {
            GAnalyticsAuditingEvent(i_Category, i_Action, i_Label, 0, i_SendToOWAuditing);
        }

        internal void GAnalyticsAuditingEvent(
          eEventCategories i_Category,
          string i_Action,
          string i_Label,
          int i_DurationInMinutes,
          bool i_SendToOWAuditing = true)
        {
            if (Offline)
                return;
            // With no Google Analytics ID nothing is sent, including the copied funnel counter
            // below.
            if (string.IsNullOrEmpty(m_GoogleAnalyticsID))
                return;

            try
            {
                IDictionary<string, object> extras = new Dictionary<string, object>();
                // OS version as "major.minor"; for example, major 10 and minor 0 give "10.0".
                extras.Add(eInfo.OSVersion.ToString(), Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString());
                LogInfo($"Ixnevia setup - Auditing To Google event category {i_Category}, Action {i_Action}, label {i_Label}");
                m_GAnalyticsAuditer.AuditEvent(i_Action, i_Label, i_DurationInMinutes, i_Category, extras);
                // The copy is named "<category>_<action>" and then prefixed. Callers that send
                // their own IxneviaAPI counter pass false here.
                if (i_SendToOWAuditing)
                    IxneviaAPIAuditingFunnelEvent(i_Category.ToString() + "_" + i_Action);
            }
            catch (WebException e)
            {
                CatchException("Unable to send auditing request, web exception", e);
            }
            catch (Exception e)
            {
                CatchException("Unable to send auditing request", e);
            }
        }

        internal void SendSetupDownloadAverageGAnalyticsEvent(
          string SetupUrl,
          double i_AverageDownloadRate)
        {
            if (Offline)
                return;
            // Zero or negative rates are dropped before any event is sent.
            if (i_AverageDownloadRate <= 0.0)
                return;
            // The raw rate goes to the IxneviaAPI counter, while Google Analytics gets only this
            // banded string.
            string downloadRateBand = TelviZa.CommonUpdaterMethods.ConvertAverageDownloadRateToBulkRate(i_AverageDownloadRate);
            IxneviaAPIAuditingEvent(eIxneviaAnalytics.installer_download_speed, i_AverageDownloadRate, null);
            GAnalyticsAuditingEvent(eEventCategories.Installer, "Setup Download Rate", downloadRateBand, false);
            try
            {
                // This check is inside the try, so an empty URL still leaves both rate events
                // above sent.
                if (string.IsNullOrEmpty(SetupUrl))
                    return;
                // A relative or malformed URL makes Uri throw; the catch then skips only the
                // per-host event.
                string host = new Uri(SetupUrl).Host;
                GAnalyticsAuditingEvent(eEventCategories.HostingSpeeds, host, downloadRateBand, false);
            }
            catch (Exception ex)
            {
                LogInfo("Unable to parse update msi url for auditing purposes: " + ex?.ToString());
            }
        }

        internal void SendSetupDownloadBandwidthGAnalyticsEvent(
          string SetupUrl,
          int i_TotalBytes)
        {
            if (Offline)
                return;
            if (string.IsNullOrEmpty(SetupUrl))
                return;
            try
            {
                string host = new Uri(SetupUrl).Host;
                // Kilobytes by integer division, passed in the duration argument: 5,000,000 bytes
                // gives 4882.
                GAnalyticsAuditingEvent(eEventCategories.HostingBandwidth, host, "", i_TotalBytes / 1024, false);
            }
            catch (Exception ex)
            {
                LogInfo("error parsing update setup url for bandwidth auditing: " + ex?.ToString());
            }
        }
    }
}
