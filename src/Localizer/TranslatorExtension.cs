/*
 * Extension methods that pass strings, singly or as a sequence, through the Translator singleton.
 */
using System.Collections.Generic;
using System.Linq;

namespace Installer.Localizer
{
    public static class TranslatorExtension
    {
        public static string Translate(this string original)
        {
            return Translator.Instance.GetTranslatedString(original);
        }

        public static IEnumerable<string> Translate(this IEnumerable<string> original)
        {
            // When the current language equals the default one, the sequence comes back unchanged;
            // otherwise each item is translated lazily as the result is enumerated.
            if (Translator.Instance.GetCurrentCulture().ThreeLetterISOLanguageName ==
                Translator.Instance.DefaultCulture.ThreeLetterISOLanguageName)
            {
                return original;
            }

            return original.Select(x => x.Translate());
        }
    }
}
