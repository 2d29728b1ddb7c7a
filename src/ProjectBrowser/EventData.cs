using Newtonsoft.Json;

namespace ProjectBrowser
{
    /// <summary>
    /// Event data send to js
    /// </summary>
    public class EventData
    {
        //Type of the event, "ProjectBrowserChanged"/"FocusChanged"/"DocSavedAs"/"ThemeChanged"/"StatusChanged"
        [JsonProperty("EventType")]
        public string EventType {get; set;}
        
        //Tell js whether it's viewChange when EventType is "ProjectBrowserChanged"
        [JsonProperty("IsViewChange")]
        public bool IsViewChange {get; set;}
        
        //Tell js whether if focus when EventType is "FocusChanged"
        [JsonProperty("IsFocus")]
        public bool IsFocus {get; set;}
        
        //Provide theme info when EventType is "ThemeChanged"
        [JsonProperty("Theme")]
        public int Theme {get; set;}
    }
}
