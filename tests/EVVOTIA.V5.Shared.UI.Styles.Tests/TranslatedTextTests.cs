/*
 * A database type with no translation shows its own name with its underscores turned into spaces,
 * so Cars_Current becomes Cars Current.
 */
using Xunit;

namespace EVVOTIA.V5.Shared.UI.Styles.Tests
{
    public class TranslatedTextTests
    {
        [Fact]
        public void DatabaseTypeWithoutTextShowsItsNameWithSpaces()
        {
            Assert.Equal("Cars Current", DatabaseTypeToTranslatedTextConverter.Translate("Cars_Current"));
        }
    }
}
