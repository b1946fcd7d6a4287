/*
 * Builds analytics hits for events and window views and hands them to a GoogleTracker. Both public
 * audit methods read the same optional environment properties from a dictionary: screen
 * resolution, OS language, version, DPI and Flash version. Each wraps its payload in a GARequest
 * with the account code and the ten-digit name, then calls syncVisitTimestamps before firing. That
 * helper keeps visit bookkeeping in the shared SettingsCommon.Basic settings (first, previous and
 * current visit timestamps and a visit count) and saves it when it changes. The in-memory
 * m_LastIdleTime and m_PreviousWindowName make each call depend on the calls made before it.
 */
using System;
using System.Collections.Generic;
using IxneVia.Client.CommonUtils.Settings;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.GAuditing
{
    public class GAnalyticsAuditer
    {
        private static readonly ILogger m_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// This gap is compared against the difference between two
        /// DateHelper.ConvertToUnixTimestamp values. A larger gap between audited calls starts a
        /// new visit.
        /// </summary>
        private const int k_IdleTimeBetweenNewVisitsInMilli = 43200;

        /// <summary>
        /// A label is cut to at most this many characters before its parentheses are stripped, so
        /// the label that is sent can end up shorter.
        /// </summary>
        private const int k_MaximumLabelLength = 256;
        /// <summary>
        /// Passed as the domain of both the events and the page views built here.
        /// </summary>
        public const string k_AuditingDomainName = "app.tracker.example";
        /// <summary>
        /// Title of the last window view, already trimmed and with spaces turned into underscores.
        /// It is empty until the first AuditWindowView call and is used to build the next referrer.
        /// </summary>
        private string m_PreviousWindowName = string.Empty;
        private GoogleTracker m_GoogleTracking;
        private readonly SettingsCommon m_SettingsCommon;
        /// <summary>
        /// Copied onto each request's TenDigitsUniqueNumber.
        /// </summary>
        private string m_TenDigitsSemiUniqueOW_Name;

        /// <summary>
        /// Placed on each request when it is built, so later audits use whatever value was assigned
        /// last.
        /// </summary>
        public string GoogleAccountCode { get; set; }

        /// <summary>
        /// Timestamp of the most recent audited call, kept in memory only. A value of 0 makes
        /// syncVisitTimestamps seed it from the stored current-visit setting.
        /// </summary>
        private int m_LastIdleTime;

        /// <summary>
        /// Reads the stored setting on each access, so after syncVisitTimestamps rewrites the
        /// setting, this returns the new value.
        /// </summary>
        private string CurrentTimeStamp
        {
            get { return m_SettingsCommon.Basic.GAnalytics_timestamp_of_current_visit; }
        }

        /// <summary>
        /// Visit bookkeeping reads and writes through i_SettingsCommon.Basic. The tracker is
        /// created once here and reused for every hit.
        /// </summary>
        public GAnalyticsAuditer(SettingsCommon i_SettingsCommon, string i_GAnalyticsID, string i_TenDigitsSemiUniqueOW_Name)
        {
            m_SettingsCommon = i_SettingsCommon;
            GoogleAccountCode = i_GAnalyticsID;
            m_TenDigitsSemiUniqueOW_Name = i_TenDigitsSemiUniqueOW_Name;

            m_GoogleTracking = new GoogleTracker();
        }

        /// <summary>
        /// Send analytic event
        /// </summary>
        /// <param name="i_Action">Event action avaliable at "Behaviour Events" in google analytics</param>
        /// <param name="i_Label">Event Label avaliable at "Behaviour Events" in google analytics</param>
        /// <param name="i_DurationInMinutes">Optional</param>
        /// <param name="i_Category">Event Category (ex: window open / close / unexpected close)</param>
        /// <param name="i_ExtendedProperties">User can send some extra data</param>
        public void AuditEvent(string i_Action, string i_Label, int? i_DurationInMinutes, eEventCategories i_Category, IDictionary<string, object> i_ExtendedProperties)
        {
            //limit the length of the label
            string lable = string.Empty;
            // A null or empty label is sent as an empty string. Example: a 300-character label
            // keeps its first 256 characters, and then every ( and ) is removed.
            if (!string.IsNullOrEmpty(i_Label))
            {
                lable = i_Label.Substring(0, i_Label.Length > k_MaximumLabelLength ? k_MaximumLabelLength : i_Label.Length);
                lable = lable.Replace("(", "").Replace(")", "");
            }

            int? duration = null;
            // Only durations from 1 to 99999 are kept. Null, zero, negative or larger values
            // become null, so the event carries no value.
            if (i_DurationInMinutes != null && i_DurationInMinutes > 0 && i_DurationInMinutes < 100000)
            {
                duration = i_DurationInMinutes;
            }

            // i_Action must not be null, because Replace is called on it without a check. Its
            // parentheses are removed the same way as the label's.
            i_Action = i_Action.Replace("(", "").Replace(")", "");
            
            // The category is sent as the name of the enum member.
            GAEvent e = new GAEvent(k_AuditingDomainName, i_Category.ToString(), i_Action, lable, duration == 0 ? null : duration);

            string screenResolution = null;
            // Each property is looked up by the name of its eInfo member. A missing key, or a
            // value that is not a string, leaves the field null.
            if (i_ExtendedProperties != null && i_ExtendedProperties.ContainsKey(eInfo.ScreenResolution.ToString()))
                screenResolution = i_ExtendedProperties[eInfo.ScreenResolution.ToString()] as string;

            string OSLanguage = null;
            if (i_ExtendedProperties != null && i_ExtendedProperties.ContainsKey(eInfo.OSLanguage.ToString()))
                OSLanguage = i_ExtendedProperties[eInfo.OSLanguage.ToString()] as string;


            string OSVersion = null;
            if (i_ExtendedProperties != null && i_ExtendedProperties.ContainsKey(eInfo.OSVersion.ToString()))
                OSVersion = i_ExtendedProperties[eInfo.OSVersion.ToString()] as string;

            string OSDPI = null;
            if (i_ExtendedProperties != null && i_ExtendedProperties.ContainsKey(eInfo.OSDPI.ToString()))
                OSDPI = i_ExtendedProperties[eInfo.OSDPI.ToString()] as string;


            string flashVer = null;
            if (i_ExtendedProperties != null && i_ExtendedProperties.ContainsKey(eInfo.FlashVersion.ToString()))
                flashVer = i_ExtendedProperties[eInfo.FlashVersion.ToString()] as string;

            // The request carries the event and the environment fields. Its visit fields are
            // filled in by the next step.
            GARequest req = new GARequest(e, screenResolution, OSLanguage, OSVersion, flashVer, OSDPI, GoogleAccountCode);
            req.TenDigitsUniqueNumber = m_TenDigitsSemiUniqueOW_Name;

            // This must run before firing, because it writes the visit timestamps and the visit
            // count onto req.
            syncVisitTimestamps(req);

            m_GoogleTracking.FireTrackingEventAsync(req);
        }

        /// <summary>
        /// Send analytic window view
        /// </summary>
        /// <param name="i_WindowName"></param>
        /// <param name="i_ExtendedProperties"></param>
        public void AuditWindowView(string i_WindowName, IDictionary<string, object> i_ExtendedProperties)
        {            
            // The referrer names the previous window. On an instance's first call, nothing follows
            // the slash of the fixed base address. Example: after a view of "Main Window", the
            // next referrer ends in Main_Window.
            string referrer = "http://app.tracker.example/" + m_PreviousWindowName.Trim().Replace(' ', '_');
            // i_WindowName must not be null. The page view gets the raw name as its title and the
            // trimmed, underscored form as its url.
            string title = i_WindowName.Trim().Replace(' ', '_');
            string url = title;
            // Stored so that the next view's referrer names this window.
            m_PreviousWindowName = title;

            GAPageView GAEvent = new GAPageView(
                k_AuditingDomainName,
                i_WindowName,
                url,
                referrer);

            // Same extended-property lookup as in AuditEvent.
            string screenResolution = null;
            if (i_ExtendedProperties != null && i_ExtendedProperties.ContainsKey(eInfo.ScreenResolution.ToString()))
                screenResolution = i_ExtendedProperties[eInfo.ScreenResolution.ToString()] as string;

            string OSLanguage = null;
            if (i_ExtendedProperties != null && i_ExtendedProperties.ContainsKey(eInfo.OSLanguage.ToString()))
                OSLanguage = i_ExtendedProperties[eInfo.OSLanguage.ToString()] as string;

            string OSVersion = null;
            if (i_ExtendedProperties != null && i_ExtendedProperties.ContainsKey(eInfo.OSVersion.ToString()))
                OSVersion = i_ExtendedProperties[eInfo.OSVersion.ToString()] as string;

            string OSDPI = null;
            if (i_ExtendedProperties != null && i_ExtendedProperties.ContainsKey(eInfo.OSDPI.ToString()))
                OSDPI = i_ExtendedProperties[eInfo.OSDPI.ToString()] as string;

            string flashVer = null;
            if (i_ExtendedProperties != null && i_ExtendedProperties.ContainsKey(eInfo.FlashVersion.ToString()))
                flashVer = i_ExtendedProperties[eInfo.FlashVersion.ToString()] as string;

            GARequest req = new GARequest(GAEvent, screenResolution, OSLanguage, OSVersion, flashVer, OSDPI, GoogleAccountCode);
            req.TenDigitsUniqueNumber = m_TenDigitsSemiUniqueOW_Name;

            // Runs before firing for the same reason as in AuditEvent.
            syncVisitTimestamps(req);
                        
            m_GoogleTracking.FireTrackingEventAsync(req);
        }

        /// <summary>
        /// Updates the visit bookkeeping in the settings and then copies it onto the request. The
        /// steps run in order: seed m_LastIdleTime, fill any empty or "0" current, first and
        /// previous timestamps, then either open a new visit or only refresh m_LastIdleTime.
        /// </summary>
        private void syncVisitTimestamps(GARequest i_Request)
        {

            //initialize last idle time from config value
            if (m_LastIdleTime == 0)
            {
                // If the stored value is empty or not a number, TryParse leaves m_LastIdleTime at
                // 0. This step then runs again on the next call, and the gap check below compares
                // against 0.
                int.TryParse(m_SettingsCommon.Basic.GAnalytics_timestamp_of_current_visit,out m_LastIdleTime);
            }

            //current visit is empty
            if (string.IsNullOrEmpty(m_SettingsCommon.Basic.GAnalytics_timestamp_of_current_visit) ||
                m_SettingsCommon.Basic.GAnalytics_timestamp_of_current_visit == "0")
            {
                // An empty or "0" current visit is set to now. This must happen first, because the
                // first-visit and previous-visit checks below copy this value.
                m_SettingsCommon.Basic.GAnalytics_timestamp_of_current_visit.Value = DateHelper.ConvertToUnixTimestamp(DateTime.Now).ToString();
            }

            if ((string.IsNullOrEmpty(m_SettingsCommon.Basic.GAnalytics_timestamp_of_first_visit) || m_SettingsCommon.Basic.GAnalytics_timestamp_of_first_visit == "0"))
            {
                // With no first visit yet, the count restarts at 1 and the first visit takes the
                // current timestamp.
                m_SettingsCommon.Basic.GA_Visit_count.Value = 1;
                m_SettingsCommon.Basic.GAnalytics_timestamp_of_first_visit.Value = CurrentTimeStamp;
                m_SettingsCommon.Basic.SaveAsync();
            }

            if ((string.IsNullOrEmpty(m_SettingsCommon.Basic.GAnalytics_timestamp_of_previous_visit) ||
                m_SettingsCommon.Basic.GAnalytics_timestamp_of_previous_visit == "0"))
            {
                // A missing previous visit also takes the current timestamp, so all three
                // timestamps are set from this point on.
                m_SettingsCommon.Basic.GAnalytics_timestamp_of_previous_visit.Value = CurrentTimeStamp;
                m_SettingsCommon.Basic.SaveAsync();
            }

            
            // The gap is measured from the last audited call, not from the start of the visit.
            // Example: with m_LastIdleTime = T and now = T + 43201, the difference exceeds 43200,
            // so the old current visit becomes the previous one, now becomes current and the count
            // rises by 1. At exactly T + 43200, only m_LastIdleTime moves.
            if (DateHelper.ConvertToUnixTimestamp(DateTime.Now) - m_LastIdleTime > k_IdleTimeBetweenNewVisitsInMilli)
            {
                // Read before the current visit is overwritten, so the previous visit gets the old
                // current value.
                m_SettingsCommon.Basic.GAnalytics_timestamp_of_previous_visit.Value = CurrentTimeStamp;
                m_LastIdleTime = DateHelper.ConvertToUnixTimestamp(DateTime.Now);
                m_SettingsCommon.Basic.GAnalytics_timestamp_of_current_visit.Value = m_LastIdleTime.ToString();
                m_SettingsCommon.Basic.GA_Visit_count.Value = m_SettingsCommon.Basic.GA_Visit_count.Value + 1;
                m_SettingsCommon.Basic.SaveAsync();
            }
            else
            {
                // Within the gap, each call moves the idle point forward, so steady activity keeps
                // one visit open.
                m_LastIdleTime = DateHelper.ConvertToUnixTimestamp(DateTime.Now);
            }

            // Read after all the updates above, so the request carries the visit state as this
            // call left it.
            i_Request.TimeStampOfFirstVisit = m_SettingsCommon.Basic.GAnalytics_timestamp_of_first_visit;
            i_Request.TimeStampOfPreviousVisit = m_SettingsCommon.Basic.GAnalytics_timestamp_of_previous_visit;
            i_Request.CurrentTimeStamp = CurrentTimeStamp;
            i_Request.VisitsCount = m_SettingsCommon.Basic.GA_Visit_count;
        }
    }

    /// <summary>
    /// Holds one event hit. The constructor copies its arguments unchanged.
    /// </summary>
    public class GAEvent
    {
        /// <summary>
        ///  Name of application
        /// </summary>
        public string m_Domain;

        /// <summary>
        ///  Event Category should be according to  ow events
        /// </summary>
        public string m_Category;
        /// <summary>
        /// Window Action
        /// </summary>
        public string m_Action;
        /// <summary>
        /// window lable
        /// </summary>
        public string m_Label;
        /// <summary>
        /// Event duration
        /// </summary>
        public int? m_Value;

        public GAEvent(string i_DomainName, string category, string action, string label, int? value)
        {
            m_Domain = i_DomainName;
            m_Category = category;
            m_Action = action;
            m_Label = label;
            m_Value = value;
        }
    }

    /// <summary>
    /// Holds one page-view hit. AuditWindowView passes the raw window name as the title and the
    /// trimmed, underscored form as the url.
    /// </summary>
    public class GAPageView
    {
        /// <summary>
        /// Name of the application
        /// </summary>
        public string m_Domain;

        /// <summary>
        /// Name of the application
        /// </summary>
        public string m_PageTitle;

        /// <summary>
        /// Window name
        /// </summary>
        public string m_Url;

        /// <summary>
        /// Url of the previous window
        /// </summary>
        public string m_Referrer;

        public GAPageView(string i_Domain, string i_Title, string i_Url, string i_Referrer)
        {
            m_PageTitle = i_Title;
            m_Domain = i_Domain;
            m_Url = i_Url;
            m_Referrer = i_Referrer;
        }
    }
}
