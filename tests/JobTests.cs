using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Launcher;

// Un test court par travail de ../shared/JOBS.md, lancé comme le fait le démarrage
public class JobTests
{
    private static LoginManager Login => LoginManager.Instance;

    [Fact]
    public void OnlineStartListsTheGamesByCategory()
    {
        using var launcher = new Launcher().Load();
        var screen = Shown;
        Assert.Contains("Ping text=\"01/01 ping au serveur\"", screen);
        Assert.Contains("GamesData text=\"01/01 données des jeux\"", screen);
        Assert.Contains("GamesPictures text=\"08/08 images des jeux\"", screen);
        Assert.True(File.Exists(launcher.PathOf("darklauncher", "games_data.json")));
        Assert.Contains("Content/Réflexion/Title text=\"Réflexion\"", screen);
        Assert.Contains("Categories/Action/Label text=\"A\"", screen);
        var action = GameManager.Instance.gameCategoryContainer.Cast<Transform>().First(t => t.name == "Action").GetComponent<CategoryLink>();
        Assert.Equal(new Color(1f, 80 / 255f, 0), action.categoryTitle.colorGradient.bottomLeft);
        Assert.Equal(new Color(1f, 0, 80 / 255f), action.categoryTitle.colorGradient.topLeft);
        var tile = Tile("Shadowrun");
        Assert.Equal("Shadow Run", tile.gameTitles[0].text);
        Assert.Equal("ATélécharger", tile.gameState.sprite.name);
        Assert.True(tile.gameDownload.gameObject.activeSelf);
        Assert.False(tile.gamePlay.gameObject.activeSelf);
        Assert.Equal(64, tile.gameImage.sprite.rect.width);
        Assert.Equal(320, tile.gameBigImage.sprite.rect.width);
        Assert.Equal("Désactivé", Tile("Abyss").gameState.sprite.name);
        Assert.False(Tile("Abyss").gameDownload.gameObject.activeSelf);
        Assert.False(GameManager.Instance.updateCategory.activeSelf);
        Assert.Equal("EmptyFiller(Clone)", GameManager.Instance.gameCategoryContainer.Cast<Transform>().Last().name);
        Assert.Contains("GET api/Launcher/status/Alpha 1.0 -> 200", Log);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OfflineStartUsesTheCache(bool debugBuild)
    {
        using var launcher = new Launcher(online: false, debugBuild: debugBuild);
        launcher.CopyFromServer("darklauncher/games_data.json", "darklauncher/games_data preview.json", "Shadowrun/Shadowrun.png");
        launcher.Load();
        Assert.True(GameManager.Instance.offlineIndicator.activeSelf);
        Assert.False(GameManager.Instance.downloadButton.gameObject.activeSelf);
        Assert.False(GameManager.Instance.profileHeaders[0].button.interactable);
        Assert.Equal(64, Tile("Shadowrun").gameImage.sprite.rect.width);
        Assert.Equal(2, Tile("NightRacer").gameImage.sprite.rect.width);
        Assert.False(Tile("Shadowrun").gameDownload.gameObject.activeSelf);
        if (debugBuild)
        {
            Assert.StartsWith("Aperçu", Tile("DarkPuzzle").gameDescription.text);
            Wait(0.5);
            Assert.True(GameManager.Instance);
            return;
        }
        Run(() => ErrorManager.Instance && ErrorManager.Instance.titleErrorText.text.Contains("Cannot connect to destination host"));
        Assert.Contains("Le serveur est soit inaccessible", ErrorManager.Instance.titleErrorText.text);
    }

    [Fact]
    public void FailedGamesDataRequestUsesTheCacheAndAnUnreadableCacheOpensTheErrorScreen()
    {
        using var launcher = new Launcher(online: false);
        launcher.CopyFromServer("darklauncher/games_data.json");
        var server = new StubServer(new Uri(launcher.WebHost).Port, "Alpha 1.0", Directory.CreateTempSubdirectory("vide").FullName);
        server.Start();
        launcher.Load();
        Assert.Contains("GET Data/darklauncher/games_data.json -> 404", Log);
        Assert.Equal("Shadow Run", Tile("Shadowrun").gameTitles[0].text);
        Assert.DoesNotContain("JsonReaderException", Log);

        File.WriteAllText(launcher.PathOf("darklauncher", "games_data.json"), "<html>");
        launcher.Load();
        Assert.StartsWith("Erreur : \"<i>Unexpected character encountered", ErrorManager.Instance.titleErrorText.text);
        server.Stop();
    }

    [Fact]
    public void RegisterChecksTheFieldsThenSignsIn()
    {
        using var launcher = new Launcher().Load();
        Do("click ProfileButton");
        Wait(0.1);
        Do("click Register");
        Do("click Register/Submit");
        Assert.Equal("Veuillez entrer un nom d'utilisateur et un mot de passe", Login.registerErrorText.text);
        Do("type Register/Username alice");
        Do("type Register/Password secret");
        Do("type Register/Confirm autre");
        Do("click Register/Submit");
        Assert.Equal("Les deux mots de passe ne correspondent pas", Login.registerErrorText.text);
        Do("type Register/Confirm secret");
        Do("click Register/Submit");
        Run(() => Login.connectedMenu.activeSelf);
        Assert.All(Login.usernameDisplays, display => Assert.Equal("alice", display.text));
        Do("click Disconnect");
        Do("click Register");
        Do("click Register/Submit");
        Run(() => Login.registerErrorText.text == "Un compte utilise déjà ce pseudo");
    }

    [Fact]
    public void LoginSavesTheHashCodeForTheNextStartUntilDisconnect()
    {
        using var launcher = new Launcher();
        launcher.SignIn("bob", "motdepasse");
        AccountManager.SaveHashCode("");
        launcher.Load();
        Do("click ProfileButton");
        Wait(0.1);
        Do("click NotConnected/Login");
        Do("click Login/Submit");
        Assert.Equal("Please enter both username and password.", Login.loginErrorText.text);
        Do("type Login/Username bob");
        Do("type Login/Password faux");
        Do("click Login/Submit");
        Run(() => Login.loginErrorText.text == "Nom d'utilisateur ou mot de passe incorrect");
        Do("type Login/Password motdepasse");
        Do("click Login/Submit");
        Run(() => Login.connectedMenu.activeSelf);
        Assert.All(Login.usernameDisplays, display => Assert.Equal("bob", display.text));
        Assert.Equal(AccountManager.GenerateHashCode("bob", "motdepasse"), AccountManager.LoadHashCode());

        launcher.Load();
        Run(() => Login.connectedMenu.activeSelf && Login.usernameDisplays[0].text == "bob");
        Assert.Contains("Profile text=\"01/01 connexion au profil\"", Shown);
        Do("click ProfileButton");
        Wait(0.1);
        Do("click Disconnect");
        Assert.Equal("", AccountManager.LoadHashCode());
        Assert.Null(AccountManager.clientAccount);
        Assert.True(Login.notConnectedMenu.activeSelf);
        Assert.Equal("<i>Non connecté</i>", Login.usernameDisplays[1].text);
    }

    [Fact]
    public void FriendsAreAddedAndRemovedOnTheServer()
    {
        using var launcher = new Launcher();
        launcher.SignIn("carol", "x");
        launcher.SignIn("dave", "y");
        launcher.Load();
        Run(() => Login.connectedMenu.activeSelf);
        Do("click ProfileButton");
        Wait(0.1);
        Do("type FriendName carol");
        Do("click AddFriend");
        Run(() => Shown.Contains("Friends/Friend(Clone)/Name text=\"carol\""));
        Assert.Equal("{\"data\":[\"carol\"]}", launcher.Api(HttpMethod.Get, "/api/Friends/get/dave"));
        Do("click Friend(Clone)/Remove");
        Run(() => !Shown.Contains("Friend(Clone)"));
        Assert.Equal("{\"data\":[]}", launcher.Api(HttpMethod.Get, "/api/Friends/get/dave"));
    }

    [Fact]
    public void DownloadExtractsTheGameAndShowsItsProgress()
    {
        using var launcher = new Launcher().Load();
        Click(Tile("NightRacer").gameDownload);
        var entry = GameManager.Instance.downloadDataContainer.GetChild(0).GetComponent<DownloadDataLink>();
        Assert.Equal("Night Racer", entry.downloadGameName.text);
        Assert.True(Tile("NightRacer").gameDownloading.gameObject.activeSelf);
        Run(() => File.Exists(launcher.PathOf("NightRacer", "NightRacer beta 2.1", "bin", "NightRacer.sh")) && !Download.IsDownloading(Tile("NightRacer").gameData));
        Assert.False(File.Exists(launcher.PathOf("NightRacer", "NightRacer beta 2.1.zip")));
        Assert.EndsWith("/s", GameManager.Instance.downloadSpeedGraph.downloadSpeedMax.text);
        Assert.True(GameManager.Instance.targetValue > 0);
        Assert.True(int.Parse(entry.downloadText.text) > 0);
        Run(() => !entry);
        Assert.True(Tile("NightRacer").gamePlay.gameObject.activeSelf);
        Assert.Equal("Installé", Tile("NightRacer").gameState.sprite.name);

        // Une extraction qui échoue (un fichier d'avant déjà là) mène à l'écran d'erreur, pas à un jeu installé
        Directory.CreateDirectory(launcher.PathOf("Shadowrun", "Shadowrun alpha 1.0"));
        File.WriteAllText(launcher.PathOf("Shadowrun", "Shadowrun alpha 1.0", "Shadowrun.sh"), "");
        Click(Tile("Shadowrun").gameDownload);
        Run(() => ErrorManager.Instance);
        Assert.Contains("Shadowrun.sh' already exists", ErrorManager.Instance.titleErrorText.text);
    }

    [Fact]
    public void UpdateReplacesTheOlderVersion()
    {
        using var launcher = new Launcher();
        Directory.CreateDirectory(launcher.PathOf("Shadowrun", "Shadowrun alpha 0.9"));
        launcher.Load();
        Assert.Equal("MiseAJour", Tile("Shadowrun").gameState.sprite.name);
        Click(Tile("Shadowrun").gameUpdate);
        Run(() => File.Exists(launcher.PathOf("Shadowrun", "Shadowrun alpha 1.0", "Shadowrun.sh")));
        Assert.False(Directory.Exists(launcher.PathOf("Shadowrun", "Shadowrun alpha 0.9")));
    }

    [Fact]
    public void DeleteRemovesTheGameButKeepsItsImages()
    {
        using var launcher = new Launcher();
        launcher.Install("Shadowrun", "alpha 1.0");
        launcher.Load();
        Click(Tile("Shadowrun").gameDelete);
        Assert.False(Directory.Exists(launcher.PathOf("Shadowrun", "Shadowrun alpha 1.0")));
        Assert.True(File.Exists(launcher.PathOf("Shadowrun", "Shadowrun.png")));
        Assert.True(File.Exists(launcher.PathOf("Shadowrun", "Shadowrun big.png")));
        Assert.True(Tile("Shadowrun").gameDownload.gameObject.activeSelf);
        Assert.False(Tile("Shadowrun").gamePlay.gameObject.activeSelf);
    }

    [Fact]
    public void PlayStartsTheGameThenMinimisesOrQuits()
    {
        using var launcher = new Launcher();
        launcher.Install("NightRacer", "beta 2.1");
        launcher.Load();
        Click(Tile("NightRacer").gamePlay);
        Run(() => File.Exists(launcher.PathOf("NightRacer", "NightRacer beta 2.1", "bin", "started.txt")));
        Assert.False(Player.quitting);
        SettingsManager.Instance.UpdateSettingValue("afterGameStart", 0);
        Click(Tile("NightRacer").gamePlay);
        Assert.True(Player.quitting);
    }

    [Fact]
    public void FolderButtonOpensTheInstalledFolder()
    {
        using var launcher = new Launcher();
        launcher.Install("Shadowrun", "alpha 1.0");
        launcher.Load();
        Click(Tile("Shadowrun").gameFolder);
        Assert.Contains("OpenURL: file://" + launcher.PathOf("Shadowrun", "Shadowrun alpha 1.0"), Log);
    }

    [Fact]
    public void GamePageShowsTheBigImageScaledToFit()
    {
        using var launcher = new Launcher().Load();
        GameManager.Instance.gamePageImage.rectTransform.rect = new Rect(0, 0, 1000, 360);
        Do("click Page");
        Run(() => GameManager.Instance.gamePageImage.gameObject.activeInHierarchy);
        Assert.False(MenuManager.Instance.menus[0].gameObject.activeSelf);
        Assert.Equal(320, GameManager.Instance.gamePageImage.sprite.rect.width);
        Assert.Equal(new Vector2(1000, 562.5f), GameManager.Instance.gamePageImage.rectTransform.sizeDelta);
    }

    [Fact]
    public void CategoryButtonScrollsSmoothlyToTheCategory()
    {
        using var launcher = new Launcher().Load();
        var content = GameManager.Instance.scrollRect.content;
        Do("click Categories/Réflexion");
        Wait(0.4);
        Assert.InRange(content.anchoredPosition.y, 0.1f, 404.9f);
        Run(() => content.anchoredPosition.y == 405f);
    }

    [Fact]
    public void SettingsAreShownSavedAppliedAndReadBack()
    {
        using var launcher = new Launcher().Load();
        Do("click SettingsButton");
        Wait(0.1);
        Assert.Contains("Settings/GamesPerRow/Value text=\"3\"", Shown);
        Assert.Contains("Settings/AfterGameStart/Value text=\"Réduire le launcher\"", Shown);
        Do("set GamesPerRow 4");
        Do("set AfterGameStart 0");
        Do("set Aesthetic true");
        Do("set HighResolution true");
        Assert.Contains("Settings/GamesPerRow/Value text=\"4\"", Shown);
        Assert.Contains("Settings/AfterGameStart/Value text=\"Quitter le launcher\"", Shown);
        Assert.Contains("Settings/Aesthetic/Value text=\"Oui\"", Shown);
        Assert.Equal(2560, MenuManager.Instance.interfaceCanvas.referenceResolution.x);
        Do("click GamesButton");
        Wait(0.1);
        Assert.Contains("Content/Action/Title text=\"Action\" gradient", Shown);
        Assert.Contains("Categories/Action/Label text=\"A\" gradient", Shown);
        var grid = GameManager.Instance.gameCategoryContainer.GetChild(1).GetComponent<CategoryLink>().gameContainer.GetComponent<GridLayoutGroup>();
        Assert.Equal((1240f - 7 * 20) / 8, grid.cellSize.x);
        Assert.Contains("\"gamesPerRow\": 4", File.ReadAllText(launcher.PathOf("darklauncher", "settings.json")));

        launcher.Load();
        Assert.Equal(4, SettingsManager.Instance.gamesPerRowSlider.value);
        Assert.True(SettingsManager.Instance.aestheticEnabledToggle.isOn);
        Assert.Equal(2560, MenuManager.Instance.interfaceCanvas.referenceResolution.x);
        Assert.Contains("Content/Action/Title text=\"Action\" gradient", Shown);
    }

    [Fact]
    public void MenuButtonShowsTheTransitionThenOnlyTheChosenMenu()
    {
        using var launcher = new Launcher().Load();
        Do("click ProfileButton");
        Assert.Contains("Canvas/Transition animator(show)", Shown);
        Player.Frame();
        Assert.Equal(new[] { false, true, false, false }, MenuManager.Instance.menus.Select(menu => menu.gameObject.activeSelf));
        Assert.DoesNotContain("Canvas/Transition", Shown);
    }

    [Theory]
    [InlineData("darklauncher://start/DarkPuzzle", "Question text=\"Voulez-vous vraiment télécharger le jeu ?\"")]
    [InlineData("bonjour", "Commande invalide : bonjour")]
    public void DeepLinkArgumentOpensThePopup(string argument, string expected)
    {
        using var launcher = new Launcher();
        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Example.dll")}\" {argument}")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using var process = Process.Start(start);
        process.StandardInput.Write("wait 2\nshow\nquit\n");
        var printed = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Contains(expected, printed);
    }

    [Fact]
    public void TcpMessageAddsThePopupOnTheMainThread()
    {
        using var launcher = new Launcher().Load();
        void Send(string message)
        {
            using var client = new TcpClient("127.0.0.1", 5000);
            client.GetStream().Write(Encoding.UTF8.GetBytes(message));
        }
        Send("start/DarkPuzzle");
        Run(() => Shown.Contains("Popup/Panel/Name text=\"Dark Puzzle\""));
        Send("bonjour");
        Run(() => Log.Contains("Message reçu dans un format inattendu : bonjour"));
    }

    [Fact]
    public void PopupFollowsTheGameStateAndMovesThroughTheQueue()
    {
        using var launcher = new Launcher();
        launcher.Install("Shadowrun", "alpha 1.0");
        launcher.Load();
        var popup = LoadingScreen.Instance.popupManager;
        popup.AddPopup("Shadowrun");
        popup.AddPopup("DarkPuzzle");
        Player.Frame();
        Assert.Equal("Voulez-vous vraiment jouer au jeu ?", popup.popupDescriptionText.text);
        Assert.True(popup.playButton.gameObject.activeSelf);
        Assert.False(popup.downloadButton.gameObject.activeSelf);
        Do("click Panel/Cancel");
        Player.Frame();
        Assert.Equal("Dark Puzzle", popup.gameNameText.text);
        Assert.Equal("Voulez-vous vraiment télécharger le jeu ?", popup.popupDescriptionText.text);
        Do("click Panel/Download");
        Assert.True(Download.IsDownloading(Tile("DarkPuzzle").gameData));
        Player.Frame();
        Assert.DoesNotContain("Popup/Panel", Shown);
    }

    [Fact]
    public void OutdatedLauncherDownloadsAndStartsItsUpdate()
    {
        using var launcher = new Launcher(launcherVersion: "Alpha 2.0").Load();
        Assert.True(GameManager.Instance.updateCategory.activeSelf);
        Assert.True(GameManager.Instance.updateButton.gameObject.activeSelf);
        Do("click UpdateLauncher");
        Run(() => Player.quitting);
        var parent = Directory.GetParent(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName)).FullName;
        Run(() => File.Exists(launcher.PathOf("darklauncher", "update-started.txt")));
        Assert.Equal(parent, File.ReadAllText(launcher.PathOf("darklauncher", "update-started.txt")).Trim());
    }

    [Fact]
    public void ErrorReportsTheBugThenOffersUpdateAndRestart()
    {
        using var launcher = new Launcher().Load();
        Utilities.Error("HTTP/1.1 403 Forbidden", new[] { "<b>Test()</b>", "<u>url:</u> `x`" });
        Run(() => ErrorManager.Instance);
        Assert.Contains("webhook reçu : {\"embeds\":[{\"title\":\"Auto Bug Report\"", Log);
        Assert.Contains("\"name\":\"**Test()**\",\"value\":\"__url:__ `x`\"", Log);
        Assert.Equal("Erreur : \"<i>HTTP/1.1 403 Forbidden</i>\"\nVous essayez d'accéder à un fichier soit inaccessible, soit inexistant.", ErrorManager.Instance.titleErrorText.text);
        Assert.Equal("<b>Test()</b>\n<u>url:</u> `x`", ErrorManager.Instance.debugErrorText.text);
        Run(() => ErrorManager.Instance.updateButton.button.interactable && Log.Contains("Ping successful!"));
        Do("click Update");
        Do("click Update");
        Run(() => Player.quitting && File.Exists(launcher.PathOf("darklauncher", "Update DarkLauncher.exe")));
        Assert.Single(Log.Split('\n'), line => line == "Added");
        Do("click Restart");
        Run(() => GameManager.Instance && !LoadingScreen.Instance.GetComponent<Image>().enabled);
        Assert.False(ErrorManager.Instance);
    }

    [Fact]
    public void F1TogglesTheLogConsole()
    {
        using var launcher = new Launcher().Load();
        Do("key F1");
        Player.Frame();
        Assert.Contains("[OnGUI] \n [Log] : Pinging server...", Shown);
        Do("key F1");
        Player.Frame();
        Assert.DoesNotContain("[OnGUI]", Shown);
    }

    [Fact]
    public void DownloadButtonOpensAndClosesTheList()
    {
        using var launcher = new Launcher().Load();
        Do("click DownloadButton");
        Player.Frame();
        Assert.True(GameManager.Instance.downloadDataContainer.gameObject.activeInHierarchy);
        Do("click DownloadButton");
        Player.Frame();
        Assert.False(GameManager.Instance.downloadDataContainer.gameObject.activeInHierarchy);
    }

    [Fact]
    public void HoverAnimatesAndDisabledButtonsRefuseClicks()
    {
        using var launcher = new Launcher().Load();
        var header = GameManager.Instance.profileHeaders[0];
        Do("enter ProfileButton");
        Wait(0.6);
        Assert.InRange(header.text.fontSize, 27.5f, 28f);
        Do("exit ProfileButton");
        Wait(0.6);
        Assert.InRange(header.text.fontSize, 24f, 24.5f);
        Do("enter Game(Clone)");
        Assert.Contains("Game(Clone) animator isOver=True", Shown);
        header.SetInteraction(false);
        Assert.Equal("ProfileButton : non interactable", Do("click ProfileButton"));
        Wait(0.6);
        Assert.True(header.text.color.a < 0.2f);
    }
}
