/*
 * Root object handed to page script, grouping the window, information, utils, control and
 * analytics surfaces as properties. Each surface is built only when its delegate is supplied. A
 * property stays null for any missing delegate, so script must check it before use.
 */
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using GarleTro.WebApp.API;
using GarleTro.WebApp.API.Delegates;

namespace GarleTro.WebApp.API
{
    [ComVisibleAttribute(true)]
    public class ScriptingObjectMain
    {
        /// <summary>
        /// These lower-case property names are the names script uses to reach each surface.
        /// </summary>
        public ScriptingObjectWindow window { get; private set; }
        public ScriptingObjectInformation information { get; private set; }
        public ScriptingObjectUtils utils { get; private set; }
        public ScriptingObjectControl control { get; private set; }
        public ScriptingObjectAnalytics analytics { get; private set; }

        public ScriptingObjectMain(ScriptingObjectDelegates delegates)
        {
            if (delegates.WindowDelegate != null)
            {
                window = new ScriptingObjectWindow(delegates.WindowDelegate);
            }

            // ScriptingObjectInformation reads options in its constructor, so the information
            // delegate must be ready when this object is built.
            if (delegates.InformationDelegate != null)
            {
                information = new ScriptingObjectInformation(delegates.InformationDelegate);
            }

            if (delegates.UtilsDelegate != null)
            {
                utils = new ScriptingObjectUtils(delegates.UtilsDelegate);
            }

            if (delegates.ControlDelegate != null)
            {
                control = new ScriptingObjectControl(delegates.ControlDelegate);
            }

            if (delegates.AnalyticsDelegate != null)
            {
                analytics = new ScriptingObjectAnalytics(delegates.AnalyticsDelegate);
            }
        }
    }
}
