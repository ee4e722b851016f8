// The start, the agreement and the language choice, through the program's own scene.
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartShowsLanguageChoiceThenLoginPage()
    {
        // The same directory is passed to the second run below, so what this first run leaves
        // there decides whether the language choice appears again.
        string dir = AppRun.NewDataDir();
        string first = AppRun.Run(dir, "show Login\nselect LanguagePanel/Language 1\nclick LanguagePanel/EnterBtn\nshow Login");
        // Only the text before the first "Language <" line is searched, so this checks that the
        // login panel is hidden at the first show, before any language is chosen.
        Assert.Contains("- LoginPanel\n", first.Substring(0, first.IndexOf("Language <")));
        Assert.Contains("+ LanguagePanel\n", first);
        Assert.Contains("- LanguagePanel\n", first);
        Assert.Contains("+ LoginPanel\n", first);

        // This run has no language commands, yet login must show at once with choice 1 still
        // selected.
        string second = AppRun.Run(dir, "show Login");
        Assert.Contains("+ LoginPanel\n", second);
        Assert.Contains("- LanguagePanel\n", second);
        Assert.Contains("Language <1: English | 中文>", second);
    }

    [Fact]
    public void AgreementShowsOnMobileUntilAgreed()
    {
        string dir = AppRun.NewDataDir();
        // With ismobile=true the panel shows on a fresh start; the next run in the same directory
        // expects it hidden once agreed, and a fresh run without that setting never shows it.
        Assert.Contains("+ AgreementPanel", AppRun.Run(dir, "show Agreement\nclick AgreementPanel/Agree", "ismobile=true"));
        Assert.Contains("- AgreementPanel", AppRun.Run(dir, "show Agreement", "ismobile=true"));
        Assert.Contains("- AgreementPanel", AppRun.Run(AppRun.NewDataDir(), "show Agreement"));
    }

    [Fact]
    public void RefusingTheAgreementQuits()
    {
        string output = AppRun.Run(AppRun.NewDataDir(), "click AgreementPanel/Refuse\nwait 2\nshow Agreement", "ismobile=true");
        // The whole output is searched, so even the final show must print nothing about the panel.
        Assert.DoesNotContain("AgreementPanel", output);
    }
}
