/*
 * Describes one window entry from the app manifest, mapping its JSON keys to properties through
 * Json.NET attributes.
 */
using System;
using Newtonsoft.Json;

namespace GarleTro.WebApp.Manifest
{
    public class AppManifestWindow
    {
        [JsonProperty("file")]
        public string IndexFile { get; set; }

        [JsonProperty("show_in_taskbar")]
        public bool ShowInTaskBar { get; set; }

        [JsonProperty("icon")]
        public string IconFile { get; set; }

        /// <summary>
        /// Json.NET still fills these private setters because the property carries JsonProperty.
        /// </summary>
        [JsonProperty("size")]
        public WindowSize Size { get; private set; }

        [JsonProperty("is_modal")]
        public bool IsModal { get; set; }

        [JsonProperty("transparency_key")]
        public string TransparencyKey { get; private set; }

        /// <summary>
        /// These defaults apply to keys absent from the JSON: empty file and icon paths, shown in
        /// the taskbar, no size and an empty transparency key.
        /// </summary>
        public AppManifestWindow()
        {
            this.IndexFile = String.Empty;
            this.IconFile = String.Empty;
            this.ShowInTaskBar = true;
            this.Size = null;
            this.TransparencyKey = String.Empty;
        }


        public class WindowSize
        {
            [JsonProperty("width")]
            public int Width { get; set; }
            [JsonProperty("height")]
            public int Height { get; set; }
        }
    }
}
