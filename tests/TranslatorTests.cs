/*
 * Checks Translator lookups under chosen UI cultures. A shipped culture returns its translation
 * with <AppName> replaced by the configured application name. Unknown text, or the default
 * culture, returns the original with only that replacement.
 */
using System;
using System.Globalization;
using Installer.Helpers;
using Installer.Localizer;
using Xunit;

namespace Installer.Tests
{
    public class TranslatorTests
    {
        private static string AppName => ApplicationHelper.Data.Custom.ApplicationName;

        // Runs the check under the given UI culture and restores the previous one.
        private static void InCulture(string culture, Action check)
        {
            var previous = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo(culture);

            try
            {
                check();
            }
            finally
            {
                CultureInfo.CurrentUICulture = previous;
            }
        }

        [Fact]
        public void ShippedCulture_TranslatesFromItsStringsFileAndReplacesAppName()
        {
            // A null text gives null back rather than an exception.
            Assert.Null(Translator.Instance.GetTranslatedString(null));

            InCulture("de-DE", () =>
            {
                Assert.Equal($"{AppName} starten", "Launch <AppName>".Translate());
            });
        }

        [Theory]
        [InlineData("de-DE", "No such text for <AppName>")]
        [InlineData("en-US", "Launch <AppName>")]
        public void UnknownTextOrDefaultCulture_KeepsOriginalWithAppName(string culture, string original)
        {
            InCulture(culture, () =>
            {
                // Under en-US even known text comes back unchanged apart from the name, and so
                // does text that de-DE has no entry for.
                Assert.Equal(original.Replace("<AppName>", AppName), Translator.Instance.GetTranslatedString(original));
            });
        }
    }
}
