using System.Globalization;

namespace GarleTro.Culture
{
    /// <summary>
    /// A language of the language selector; the list shows its native name.
    /// </summary>
    public class LanguagePair
    {
        public CultureInfo CultureInfo { get; set; }
        public string NativeName { get; set; }

        public override string ToString()
        {
            return NativeName;
        }
    }
}
