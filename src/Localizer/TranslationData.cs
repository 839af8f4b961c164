/*
 * Holds one culture's translations: the culture, the strings file they belong to, and an
 * original-to-translated map.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Installer.Localizer
{
    /// <summary>
    /// Single translation lookup
    /// </summary>
    internal class TranslationData
    {
        /// <summary>
        /// Localization culture
        /// </summary>
        public CultureInfo Culture { get; }

        /// <summary>
        /// Localization strings file
        /// </summary>
        public string StringsFile { get; }

        /// <summary>
        /// Original-Translation
        /// </summary>
        public Dictionary<string, string> Strings { get; set; }

        public TranslationData(CultureInfo culture, string stringsFile)
        {
            Culture = culture;
            StringsFile = stringsFile;
            // The map starts empty, so it is usable before any strings are added, and the public
            // setter lets it be replaced wholesale.
            Strings = new Dictionary<string, string>();
        }
    }
}
