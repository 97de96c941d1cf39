/*
 * Pins down the launcher rules the tests depend on: how installed folder names map to a download
 * state, and how settings answer unknown names and wrong types.
 */
using System.IO;
using Xunit;
using static Launcher;

// Les règles sur lesquelles reposent les travaux
public class RuleTests
{
    [Fact]
    public void InstalledFolderNameGivesTheDownloadState()
    {
        // Offline, because IsDownloaded reads only the data folder.
        using var launcher = new Launcher(online: false);
        var game = new GameData { name = "Shadowrun", version = "Alpha 1.0" };
        // Folders that do not follow the "name version" pattern still count as not downloaded.
        Directory.CreateDirectory(launcher.PathOf("darklauncher"));
        Directory.CreateDirectory(launcher.PathOf("Unity", "Analytics"));
        Assert.Equal(State.NeedDownload, Download.IsDownloaded(game).Item1);
        Directory.CreateDirectory(launcher.PathOf("Shadowrun", "Shadowrun alpha 0.9"));
        // The lowercase folder version still differs, so the result carries the installed version
        // and then the expected one.
        Assert.Equal(System.Tuple.Create(State.NeedUpdate, "alpha 0.9", "Alpha 1.0"), Download.IsDownloaded(game));
        Directory.Delete(launcher.PathOf("Shadowrun", "Shadowrun alpha 0.9"));
        Directory.CreateDirectory(launcher.PathOf("Shadowrun", "Shadowrun alpha 1.0"));
        // Matching ignores case, since "alpha 1.0" satisfies "Alpha 1.0".
        Assert.Equal(State.NoNeed, Download.IsDownloaded(game).Item1);
        // A name that is only a prefix of the installed game's name does not match its folder.
        Assert.Equal(State.NeedDownload, Download.IsDownloaded(new GameData { name = "Shadow", version = "Alpha 1.0" }).Item1);
    }

    [Fact]
    public void SettingsRefuseUnknownNamesAndMismatchedTypes()
    {
        // Load is needed so that SettingsManager.Instance exists.
        using var launcher = new Launcher().Load();
        Assert.Null(SettingsManager.Instance.GetSettingValue<string>("gamesPerRow"));
        Assert.Contains("[Error] Type mismatch for setting 'gamesPerRow'. Expected System.String, but got System.Int32.", Log);
        Assert.False(SettingsManager.Instance.GetSettingValue<bool>("volume"));
        Assert.Contains("[Error] The setting 'volume' does not exist.", Log);
        // Updates report unknown names in French, while reads report them in English.
        SettingsManager.Instance.UpdateSettingValue("volume", 3);
        Assert.Contains("[Error] Le paramètre 'volume' n'existe pas.", Log);
        // The failed calls leave gamesPerRow unchanged.
        Assert.Equal(3, SettingsManager.Instance.GetSettingValue<int>("gamesPerRow"));
    }
}
