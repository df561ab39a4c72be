/*
 * Checks the Localization string table and its number, currency and date formats on the default
 * console culture, the attached Key that copies a table string onto an element, and the copy of
 * the table embedded in the library.
 */
using System;
using System.Resources;
using System.Windows.Controls;
using Microsoft.Xbox.Controls;
using Resources;
using Xunit;

namespace Backend.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void StringsAndFormatsComeFromTheConsoleStringTable()
        {
            Assert.Equal("{0:#,0}", Localization.GetString("FormatIntegerPattern"));
            // A missing key returns "<key> resource key not found" instead of throwing.
            Assert.Equal("HomeHelp resource key not found", Localization.GetString(KeyConstants.HomeHelp));
            Assert.Equal("12,345", Localization.Format(12345));
            // Format picks its pattern from the value type and the currency flag: 1234.5m without
            // currency gives "1,234.50", with two decimals.
            Assert.Equal("1,234.50", Localization.Format(1234.5m, false));
            Assert.Equal("$12.50", Localization.Format(12.5m, true));
            Assert.Equal("12/13/2026 3:04 PM", Localization.Format(new DateTime(2026, 12, 13, 15, 4, 0)));
            // The named pattern is applied to 7.25m; the extra argument has no effect on the
            // result.
            Assert.Equal("$7.25", Localization.Format("FormatDecimalCurrencyPattern", 7.25m, "unused"));

            // Design tools and web pages read the same table, embedded in the library.
            var embedded = new ResourceManager("Microsoft.Xbox.Samples.Video.Common.Resources.BlendStrings", typeof(Localization).Assembly);
            Assert.Equal("M/d/yyyy h:mm tt", embedded.GetString("FormatDateTimePattern"));
        }

        [Fact]
        public void KeyPutsTheTextOnTheElement_AndAnUnhandledTypeThrows()
        {
            var text = new TextBlock();
            Localization.SetKey(text, "FormatDecimalPattern");
            Assert.Equal("{0:#,0.00}", text.Text);
            Assert.Equal("FormatDecimalPattern", Localization.GetKey(text));

            // On a Rune, the key's text lands in EmptyTextString rather than in a Text property.
            var rune = new Rune();
            Localization.SetKey(rune, "FormatIntegerPattern");
            Assert.Equal("{0:#,0}", rune.EmptyTextString);

            // Element types that SetKey does not handle, such as Grid, raise
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => Localization.SetKey(new Grid(), "FormatIntegerPattern"));
        }

        [Fact]
        public void TheDefaultConsoleIsASupportedUsCulture()
        {
            Assert.True(Localization.IsCultureSupported);
            Assert.True(Localization.IsLocaleUs);
        }
    }
}
