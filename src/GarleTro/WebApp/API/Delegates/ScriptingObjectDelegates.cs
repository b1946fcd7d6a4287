/*
 * Groups the five delegate interfaces behind the page's scripting object, one per area: window,
 * information, utilities, control and analytics.
 */
namespace GarleTro.WebApp.API.Delegates
{
    public class ScriptingObjectDelegates
    {
        public IScriptingObjectWindowDelegate WindowDelegate { get; set; }
       
        public IScriptingObjectInformationDelegate InformationDelegate { get; set; }
        
        public IScriptingObjectUtilsDelegate UtilsDelegate { get; set; }
        
        public IScriptingObjectControlDelegate ControlDelegate { get; set; }

        public IScriptingObjectAnalyticsDelegate AnalyticsDelegate { get; set; }
    }
}
