/*
 * Checks that LanguageManager answers keys from the English table even with de-DE set, and returns
 * the key itself when no text exists. It also checks that Translate gives an enum value's text or,
 * lacking one, the value's name.
 */
using EVVOTIA.V5.Shared.UI.Languages;
using Xunit;

namespace EVVOTIA.V5.Shared.UI.Languages.Tests
{
    public class LanguageManagerTests
    {
        [Fact]
        public void KeysAreAnsweredFromTheEnglishTableAndMissingKeysWithTheKey()
        {
            LanguageManager.SetLanguage("de-DE");

            Assert.Equal("Every {0} day(s)", LanguageManager.GetLanguageString("KeyEveryXDay"));
            Assert.Equal("OK", Resources.BUTTON_OK);
            Assert.Equal("KeyNoSuchText", LanguageManager.GetLanguageString("KeyNoSuchText"));
        }

        /// <summary>
        /// This enum only feeds Translate one value that has a text and one that does not.
        /// </summary>
        private enum Mode
        {
            CONTINUOUS,
            NOSUCHMODE
        }

        [Fact]
        public void EnumValuesAreTranslatedByTheirKeyOrShowTheirName()
        {
            Assert.Equal("Continuous", Mode.CONTINUOUS.Translate());
            Assert.Equal("NOSUCHMODE", Mode.NOSUCHMODE.Translate());
        }
    }
}
