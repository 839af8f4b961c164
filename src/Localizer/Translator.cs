/*
 * Translates the installer's texts. Each strings file embedded under Resources/Strings, named after its
 * culture (de.xml), holds original/translation pairs; a text missing there, or any text in another
 * culture, stays as it is. The <AppName> placeholder is then replaced with the application's name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Installer.Helpers;

namespace Installer.Localizer
{
    /// <summary>
    /// A single instance loads every strings resource once and answers each lookup by the current
    /// UI language.
    /// </summary>
    public class Translator
    {
        /// <summary>
        /// Resource names are the dotted folder path plus the file name, so cutting this prefix
        /// leaves the file name. For example, Installer.Resources.Strings.de.xml gives de.xml and
        /// then the culture de.
        /// </summary>
        private const string StringsResourcePrefix = "Installer.Resources.Strings.";
        private const string AppNamePlaceholder = "<AppName>";

        private readonly List<TranslationData> _translations;

        /// <summary>
        /// Built by the static initializer on first use of the type, so an exception while loading
        /// the strings surfaces as a TypeInitializationException.
        /// </summary>
        public static Translator Instance { get; } = new Translator();

        public CultureInfo DefaultCulture { get; } = new CultureInfo("en");

        private Translator()
        {
            var assembly = typeof(Translator).Assembly;

            _translations = assembly.GetManifestResourceNames()
                .Where(name => name.StartsWith(StringsResourcePrefix))
                .Select(name =>
                {
                    var stringsFile = name.Substring(StringsResourcePrefix.Length);
                    // GetFileNameWithoutExtension drops only the last extension, so de.xml becomes
                    // de.
                    var data = new TranslationData(new CultureInfo(Path.GetFileNameWithoutExtension(stringsFile)), stringsFile);

                    using (var stream = assembly.GetManifestResourceStream(name))
                    {
                        // ToDictionary throws when two String elements share an Original value or
                        // one lacks the Original attribute, which stops the whole load.
                        data.Strings = XDocument.Load(stream).Root.Elements("String")
                            .ToDictionary(x => (string)x.Attribute("Original"), x => (string)x.Attribute("Translation"));
                    }

                    return data;
                })
                .ToList();
        }

        /// <summary>
        /// Read on every lookup, so a change to CurrentUICulture applies to the next translated
        /// string without reloading anything.
        /// </summary>
        public CultureInfo GetCurrentCulture()
        {
            return CultureInfo.CurrentUICulture;
        }

        public string GetTranslatedString(string original)
        {
            if (original == null)
            {
                return null;
            }

            var language = GetCurrentCulture().TwoLetterISOLanguageName;
            // Only the two-letter language is compared, so de-DE and de-AT both use de.xml. If two
            // files share a language, the first resource name listed wins.
            var translation = _translations.FirstOrDefault(x => x.Culture.TwoLetterISOLanguageName == language);

            if (translation == null || !translation.Strings.TryGetValue(original, out var target))
            {
                target = original;
            }

            // The placeholder is replaced in untranslated text as well, so "<AppName> Setup" shows
            // the application name even in a culture without a strings file.
            return target.Replace(AppNamePlaceholder, ApplicationHelper.Data.Custom.ApplicationName);
        }
    }
}
