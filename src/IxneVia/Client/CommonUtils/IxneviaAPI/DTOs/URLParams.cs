namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs
{
    /// <summary>
    /// The UTM and referrer parameters the installer was distributed with.
    /// </summary>
    public class URLParams
    {
        public string Source { get; set; }
        public string Medium { get; set; }
        public string Campaign { get; set; }
        public string Term { get; set; }
        public string Content { get; set; }
        public string Referrer { get; set; }
        public string Extra { get; set; }

        /// <summary>
        /// True when no parameter holds a value. Extra counts only when
        /// treatEmptyDictionaryAsEmpty is false.
        /// </summary>
        public bool IsEmpty(bool treatEmptyDictionaryAsEmpty)
        {
            return string.IsNullOrEmpty(Source) && string.IsNullOrEmpty(Medium) && string.IsNullOrEmpty(Campaign) &&
                   string.IsNullOrEmpty(Term) && string.IsNullOrEmpty(Content) && string.IsNullOrEmpty(Referrer) &&
                   (treatEmptyDictionaryAsEmpty || string.IsNullOrEmpty(Extra));
        }
    }
}
