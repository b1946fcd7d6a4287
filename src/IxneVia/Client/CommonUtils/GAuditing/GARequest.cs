/*
 * Builds the query string of one Google Analytics tracking hit, either an event or a page view.
 * Environment values are fixed at construction, and visit data is set later through the
 * properties. Each public constructor stores the event or the page view, leaving the other null,
 * and chains to the private constructor for the shared fields. ToQueryString then chooses its
 * branch by whether the event is set, and leaves out any parameter whose value is null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace IxneVia.Client.CommonUtils.GAuditing
{
    /// <summary>
    /// One Google Analytics request (the __utm.gif protocol) for an event or a page view, with the
    /// visitor's visit times and count.
    /// </summary>
    public class GARequest
    {
        /// <summary>
        /// Shared by every request for the random utmn number. Random is not thread-safe, hence the
        /// lock around its use.
        /// </summary>
        private static readonly Random s_Random = new Random();

        private readonly GAEvent m_Event;
        private readonly GAPageView m_PageView;
        private readonly string m_ScreenResolution;
        private readonly string m_OSLanguage;
        private readonly string m_OSVersion;
        private readonly string m_FlashVersion;
        private readonly string m_OSDpi;
        private readonly string m_AccountCode;

        public GARequest(GAEvent i_Event, string i_ScreenResolution, string i_OSLanguage, string i_OSVersion, string i_FlashVersion, string i_OSDpi, string i_AccountCode)
            : this(i_ScreenResolution, i_OSLanguage, i_OSVersion, i_FlashVersion, i_OSDpi, i_AccountCode)
        {
            m_Event = i_Event;
        }

        public GARequest(GAPageView i_PageView, string i_ScreenResolution, string i_OSLanguage, string i_OSVersion, string i_FlashVersion, string i_OSDpi, string i_AccountCode)
            : this(i_ScreenResolution, i_OSLanguage, i_OSVersion, i_FlashVersion, i_OSDpi, i_AccountCode)
        {
            m_PageView = i_PageView;
        }

        private GARequest(string i_ScreenResolution, string i_OSLanguage, string i_OSVersion, string i_FlashVersion, string i_OSDpi, string i_AccountCode)
        {
            m_ScreenResolution = i_ScreenResolution;
            m_OSLanguage = i_OSLanguage;
            m_OSVersion = i_OSVersion;
            m_FlashVersion = i_FlashVersion;
            m_OSDpi = i_OSDpi;
            m_AccountCode = i_AccountCode;
        }

        public string TenDigitsUniqueNumber { get; set; }
        public string TimeStampOfFirstVisit { get; set; }
        public string TimeStampOfPreviousVisit { get; set; }
        public string CurrentTimeStamp { get; set; }
        public int VisitsCount { get; set; }

        /// <summary>
        /// The request's query string, without the leading '?'.
        /// </summary>
        public string ToQueryString()
        {
            var query = new List<KeyValuePair<string, string>>();
            // Skips null values, so an unset page title, referrer or environment value drops its
            // whole name=value pair rather than sending an empty one.
            Action<string, string> add = (name, value) =>
            {
                if (value != null)
                    query.Add(new KeyValuePair<string, string>(name, value));
            };

            add("utmwv", "5.2.5");
            lock (s_Random)
                add("utmn", s_Random.Next(0x7fffffff).ToString(CultureInfo.InvariantCulture));
            // Takes the domain from whichever of the event or the page view this request holds.
            add("utmhn", m_Event != null ? m_Event.m_Domain : m_PageView.m_Domain);
            if (m_Event != null)
            {
                add("utmt", "event");
                // The optional numeric value goes in its own parentheses after the first group.
                // For example, category Install, action Done, label a*b and value 5 give
                // 5(Install*Done*a'2b)(5). With no value, nothing follows the first group.
                string value = m_Event.m_Value.HasValue ? "(" + m_Event.m_Value.Value.ToString(CultureInfo.InvariantCulture) + ")" : string.Empty;
                add("utme", string.Format("5({0}*{1}*{2}){3}", Escape(m_Event.m_Category), Escape(m_Event.m_Action), Escape(m_Event.m_Label), value));
            }
            else
            {
                add("utmdt", m_PageView.m_PageTitle);
                add("utmp", m_PageView.m_Url);
                add("utmr", m_PageView.m_Referrer);
            }
            add("utmcs", "UTF-8");
            add("utmsr", m_ScreenResolution);
            add("utmul", m_OSLanguage);
            add("utmfl", m_FlashVersion);
            add("utmsc", m_OSDpi);
            add("utmos", m_OSVersion);
            add("utmac", m_AccountCode);
            // Always sent, since the formatted string is never null. Unset timestamps leave empty
            // segments: all null with VisitsCount 0 gives __utma=1.....0;.
            add("utmcc", string.Format("__utma=1.{0}.{1}.{2}.{3}.{4};", TenDigitsUniqueNumber, TimeStampOfFirstVisit, TimeStampOfPreviousVisit, CurrentTimeStamp, VisitsCount));

            var parts = new List<string>();
            foreach (KeyValuePair<string, string> pair in query)
                parts.Add(pair.Key + "=" + Uri.EscapeDataString(pair.Value));
            return string.Join("&", parts);
        }

        private static string Escape(string i_Text)
        {
            // Escapes the characters that structure the utme value, treating null as empty. The
            // quote is replaced first so that the quotes added by later replacements are not
            // escaped again; a) becomes a'1, not a'01.
            return (i_Text ?? string.Empty).Replace("'", "'0").Replace(")", "'1").Replace("*", "'2").Replace("!", "'3");
        }
    }
}
