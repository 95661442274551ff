/*
 * Checks that I18n.T translates a known key when Lang is 1 and returns unknown keys unchanged. It
 * restores the global Lang afterwards.
 */
using Xunit;

public class I18nTests
{
    [Fact]
    public void TranslatesKnownKeysAndKeepsTheRest()
    {
        int saved = I18n.Lang;
        try
        {
            I18n.Lang = 1;
            Assert.Equal("Game", I18n.T("Jogo"));
            Assert.Equal("Texto sem linha", I18n.T("Texto sem linha"));
            I18n.Lang = 0;
            Assert.Equal("Jogo", I18n.T("Jogo"));
        }
        finally { I18n.Lang = saved; }
    }
}
