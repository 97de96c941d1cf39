// Le démarrage : fait la part de l'hôte Unity. Construit les deux scènes avec les vraies classes du projet,
// les relie comme le ferait une scène (références et listes OnClick), charge "MainMenu" et fait tourner les frames.
using PimDeWitte.UnityMainThreadDispatcher;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Register has to run first so that the name "MainMenu" is registered before LoadScene asks
    /// for it. Player.Run then blocks: it turns console lines into commands and runs frames until
    /// Application.Quit sets Player.quitting. Reaching the end of standard input only ends the
    /// reading thread, not the program.
    /// </summary>
    public static void Main()
    {
        Register();
        SceneManager.LoadScene("MainMenu");
        Player.Run(System.Console.In);
    }

    public static void Register()
    {
        // This is set before any scene is built, so any code in either scene that reads
        // Application.version gets this value instead of the empty default.
        Application.version = "Alpha 1.0";
        // Each scene name maps to the static method below that builds its objects. These strings
        // must match what is passed to SceneManager.LoadScene, such as "MainMenu" in Main.
        SceneManager.Register("MainMenu", MainMenu);
        SceneManager.Register("Error", Error);
    }

    /// <summary>
    /// Creates a GameObject under parent, or at the root when parent is null, with the given active
    /// flag. The width×height size is written to both rect and sizeDelta, and the defaults give an
    /// active 0×0 node. The casts need the transform to be a RectTransform, or they throw
    /// InvalidCastException.
    /// </summary>
    private static GameObject Node(string name, Transform parent, bool active = true, float width = 0, float height = 0)
    {
        var node = new GameObject(name);
        node.transform.SetParent(parent);
        // An inactive node hides its whole subtree. Player's Find and Show only look at objects
        // that are activeInHierarchy, so the console "click", "type", "set" and "show" commands
        // cannot reach anything under an inactive node.
        node.SetActive(active);
        ((RectTransform)node.transform).rect = new Rect(0, 0, width, height);
        ((RectTransform)node.transform).sizeDelta = new Vector2(width, height);
        return node;
    }

    /// <summary>
    /// Each component gets its own new child node, active and 0×0. A name such as "Username" may
    /// therefore match several objects. Find only looks at active ones, and a numeric suffix like
    /// "Username 2" picks among those.
    /// </summary>
    private static T Add<T>(string name, Transform parent) where T : Component => Node(name, parent).AddComponent<T>();

    private static TMP_Text Text(string name, Transform parent, string text = "")
    {
        var label = Add<TMP_Text>(name, parent);
        label.text = text;
        return label;
    }

    /// <summary>
    /// Adds a Button whose OnClick list holds a persistent listener, as an inspector entry would.
    /// The listener names a method on target by string and passes args to it. The console "click"
    /// command calls onClick.Invoke on this button, but only while it is interactable.
    /// </summary>
    private static Button Click(string name, Transform parent, Object target, string method, params object[] args)
    {
        var button = Add<Button>(name, parent);
        button.onClick.AddPersistentListener(target, method, args);
        return button;
    }

    /// <summary>
    /// ButtonAnim, its Button, an Image and a "Label" text child share one node. Callers wire
    /// listeners through the returned button field. The font starts at 24, the lower end of
    /// lerpMinMaxText (24 to 28).
    /// </summary>
    private static ButtonAnim AnimatedButton(string name, Transform parent, string label)
    {
        var buttonAnim = Add<ButtonAnim>(name, parent);
        buttonAnim.button = buttonAnim.gameObject.AddComponent<Button>();
        buttonAnim.gameObject.AddComponent<Image>();
        buttonAnim.text = Text("Label", buttonAnim.transform, label);
        buttonAnim.lerpMinMaxText = new Vector2(24, 28);
        buttonAnim.text.fontSize = 24;
        return buttonAnim;
    }

    private static Sprite NamedSprite(string name)
    {
        // Only the sprite's name matters here. Show prints images as sprite=<name>, so the names
        // given below make a game's state readable in the console output.
        var sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    private static LoadingScreen Loading(Transform parent)
    {
        // AddEvent ties the animator's "Show" and "Hide" events to LoadingScreen's ShowAnim and
        // HideAnim, standing in for animation events. The event's argument is ignored.
        var loading = Add<LoadingScreen>("Loading", parent);
        loading.gameObject.AddComponent<Image>();
        var anim = loading.gameObject.AddComponent<Animator>();
        anim.AddEvent("Show", _ => loading.ShowAnim());
        anim.AddEvent("Hide", _ => loading.HideAnim());
        return loading;
    }

    // La liste des téléchargements : son animator ouvre et ferme la liste
    private static (Animator, Transform, Slider, Button) Downloads(Transform parent, Object manager, Transform prefabs, out GameObject entryPrefab)
    {
        // Builds the download dropdown that both scenes use: a "Downloads" node carrying an
        // Animator, and a "List" child that starts hidden. The "isOpen" event's value switches
        // List on or off, so the list follows the animator's state.
        var downloads = Node("Downloads", parent);
        var anim = downloads.AddComponent<Animator>();
        var list = Node("List", downloads.transform, false);
        anim.AddEvent("isOpen", open => list.SetActive(open));
        // The entry template is built under prefabs, which is an inactive root in both scenes, so
        // it stays out of Find and Show. It is handed back to the caller through entryPrefab.
        var entry = Add<DownloadDataLink>("DownloadEntry", prefabs);
        entry.lerpSpeed = 10;
        entry.canvasGroup = entry.gameObject.AddComponent<CanvasGroup>();
        entry.downloadGameImage = Add<Image>("Icon", entry.transform);
        entry.downloadSlider = Add<Slider>("Progress", entry.transform);
        entry.downloadGameName = Text("Name", entry.transform);
        entry.downloadText = Text("Percent", entry.transform);
        entryPrefab = entry.gameObject;
        // The tuple order (animator, list container, Total slider, button) must match the
        // deconstruction in MainMenu and Error. The button sits under parent, not under Downloads,
        // and names SwitchDownloadDropdown on manager.
        return (anim, list.transform, Add<Slider>("Total", downloads.transform), Click("DownloadButton", parent, manager, "SwitchDownloadDropdown"));
    }

    private static void MainMenu()
    {
        // These root nodes (parent null) sit beside the Canvas rather than inside it, and this
        // builder gives their components no references.
        Node("ErrorData", null).AddComponent<ErrorData>();
        Node("Dispatcher", null).AddComponent<UnityMainThreadDispatcher>();
        Node("Console", null).AddComponent<ConsoleToGUI>();
        // Prefabs is an inactive root, so every template built under it stays out of Find and
        // Show.
        var prefabs = Node("Prefabs", null, false).transform;
        var canvas = Node("Canvas", null, true, 1280, 720);
        var ui = canvas.transform;
        // All four managers share one "Managers" node, created in this order. MenuManager gets the
        // Canvas's CanvasScaler, whose referenceResolution is what Show prints for that node.
        var managers = Node("Managers", null);
        var settings = managers.AddComponent<SettingsManager>();
        var gameManager = managers.AddComponent<GameManager>();
        var login = managers.AddComponent<LoginManager>();
        var menuManager = managers.AddComponent<MenuManager>();
        menuManager.interfaceCanvas = canvas.AddComponent<CanvasScaler>();

        // Each menu fills the 1280×720 canvas and has a menuName equal to its node name. Only
        // Games starts active, so the scene opens on the game list.
        Menu NewMenu(string name, bool active)
        {
            var menu = Node(name, ui, active, 1280, 720).AddComponent<Menu>();
            menu.menuName = name;
            return menu;
        }
        var games = NewMenu("Games", true);
        var profile = NewMenu("Profile", false);
        var settingsMenu = NewMenu("Settings", false);
        var gamePage = NewMenu("GamePage", false);
        menuManager.menus = new[] { games, profile, settingsMenu, gamePage };

        // The transition starts inactive and holds the MenuManager, while MenuManager.anim is the
        // Animator on the transition's own node. Its "show" event calls SwitchMenu first and Hide
        // second, so the new menu is switched in before the transition is hidden.
        var transition = Add<TransitionScreen>("Transition", ui);
        transition.gameObject.SetActive(false);
        transition.menuManager = menuManager;
        menuManager.anim = transition.gameObject.AddComponent<Animator>();
        menuManager.anim.AddEvent("show", _ =>
        {
            transition.SwitchMenu();
            transition.Hide();
        });

        // En-tête : menus, nom du joueur, téléchargements, quitter
        var header = Node("Header", ui).transform;
        // Each header button calls MenuManager.OpenMenu with the Menu it opens as the argument.
        // The console reaches them by node name, e.g. "click GamesButton" or "enter
        // ProfileButton".
        AnimatedButton("GamesButton", header, "Jeux").button.onClick.AddPersistentListener(menuManager, "OpenMenu", games);
        var profileButton = AnimatedButton("ProfileButton", header, "Profil");
        profileButton.button.onClick.AddPersistentListener(menuManager, "OpenMenu", profile);
        AnimatedButton("SettingsButton", header, "Paramètres").button.onClick.AddPersistentListener(menuManager, "OpenMenu", settingsMenu);
        gameManager.profileHeaders = new[] { profileButton };
        // This header text is also placed in login.usernameDisplays below, so the header and the
        // connected profile panel both receive the username.
        var headerUsername = Text("Username", header);
        Click("Quit", header, gameManager, "Quit");
        (gameManager.downloadDropdownAnim, gameManager.downloadDataContainer, gameManager.downloadSumSlider, gameManager.downloadButton) =
            Downloads(header, gameManager, prefabs, out gameManager.downloadDataPrefab);
        // The speed graph goes under the Total slider's parent, which is the Downloads node,
        // beside the slider rather than inside the hidden List. Its size is 2×1.
        gameManager.downloadSpeedGraph = Add<DownloadSpeedGraph>("SpeedGraph", gameManager.downloadSumSlider.transform.parent);
        gameManager.downloadSpeedGraph.spriteShapeController = gameManager.downloadSpeedGraph.gameObject.AddComponent<SpriteShapeController>();
        gameManager.downloadSpeedGraph.downloadSpeedMax = Text("Max", gameManager.downloadSpeedGraph.transform);
        gameManager.downloadSpeedGraph.size = new Vector2(2, 1);
        // The offline indicator is a text node that starts hidden, so Show prints "Hors ligne"
        // only while something has made it active.
        gameManager.offlineIndicator = Text("Offline", header, "Hors ligne").gameObject;
        gameManager.offlineIndicator.SetActive(false);
        gameManager.lerpSpeed = 10;

        // La liste des jeux
        var scroll = Node("Scroll", games.transform, true, 1280, 600);
        // The viewport is 600 high and the content 1200, so the content is taller than its view.
        // Show reports a ScrollRect as content.y.
        gameManager.scrollRect = scroll.AddComponent<ScrollRect>();
        var content = Node("Content", scroll.transform, true, 1280, 1200);
        content.AddComponent<VerticalLayoutGroup>().spacing = 20;
        gameManager.scrollRect.content = (RectTransform)content.transform;
        // Categories go into the same content node as the update category, which is created first
        // there and starts hidden.
        gameManager.gameCategoryContainer = content.transform;
        gameManager.updateCategory = Node("UpdateCategory", content.transform, false, 1280, 200);
        Text("Title", gameManager.updateCategory.transform, "Mise à jour du launcher");
        Click("UpdateLauncher", gameManager.updateCategory.transform, gameManager, "UpdateLauncher");
        // The category button container sits on the Games menu next to the scroll view. Its
        // updateButton starts inactive.
        gameManager.categoryButtonContainer = Node("Categories", games.transform).transform;
        gameManager.updateButton = Add<Button>("UpdateButton", gameManager.categoryButtonContainer);
        gameManager.updateButton.gameObject.SetActive(false);
        // Each game state has a color here and a sprite below under matching field names (noNeed,
        // needUpdate, needDownload, disabled), so a change to one set should be mirrored in the
        // other.
        gameManager.gameNoNeed = new Color(0.4f, 1f, 0.4f);
        gameManager.gameNeedUpdate = new Color(1f, 0.7f, 0.2f);
        gameManager.gameNeedDownload = Color.white;
        gameManager.gameDisabled = new Color(0.5f, 0.5f, 0.5f);
        gameManager.noNeedImage = NamedSprite("Installé");
        gameManager.needUpdateImage = NamedSprite("MiseAJour");
        gameManager.needDownloadImage = NamedSprite("ATélécharger");
        gameManager.disabledImage = NamedSprite("Désactivé");
        // progressColor gets two keys: the red tint at time 0 and the green tint at time 1.
        gameManager.progressColor.colorKeys = new[] { new GradientColorKey(new Color(1f, 0.3f, 0.3f), 0), new GradientColorKey(new Color(0.3f, 1f, 0.3f), 1) };
        gameManager.gamePageImage = Node("Image", gamePage.transform, true, 1280, 720).AddComponent<Image>();

        // Prefabs : catégorie, tuile de jeu, bouton de catégorie, remplissage, ami
        var category = Add<CategoryLink>("Category", prefabs);
        ((RectTransform)category.transform).rect = new Rect(0, 0, 1280, 400);
        // The category template is 1280×400, set through the cast because Add leaves it 0×0. It
        // holds a title and a 1240×360 game grid whose GridLayoutUpdater has spaceBetweenCells of
        // 20×20.
        category.categoryTitle = Text("Title", category.transform);
        var grid = Node("Games", category.transform, true, 1240, 360);
        grid.AddComponent<GridLayoutGroup>();
        grid.AddComponent<GridLayoutUpdater>().spaceBetweenCells = new Vector2(20, 20);
        category.gameContainer = grid.transform;
        gameManager.gameCategoryPrefab = category.gameObject;

        // The game tile template is 400×225. Its Play, Delete, Folder, Download and Update buttons
        // call methods on the tile's own GameLink. The Page button calls OpenGamePage but is not
        // kept in any field.
        var tile = Node("Game", prefabs, true, 400, 225);
        tile.AddComponent<Animator>();
        var gameLink = tile.AddComponent<GameLink>();
        gameLink.gameTitles = new[] { Text("Title", tile.transform) };
        gameLink.gameDescription = Text("Description", tile.transform);
        gameLink.gameImage = Add<Image>("Icon", tile.transform);
        gameLink.gameBigImage = Add<Image>("Background", tile.transform);
        gameLink.gameState = Add<Image>("State", tile.transform);
        gameLink.gamePlay = Click("Play", tile.transform, gameLink, "PlayGame");
        gameLink.gameDelete = Click("Delete", tile.transform, gameLink, "DeleteGame");
        gameLink.gameFolder = Click("Folder", tile.transform, gameLink, "OpenGameFolder");
        gameLink.gameDownload = Click("Download", tile.transform, gameLink, "DownloadGame");
        gameLink.gameUpdate = Click("Update", tile.transform, gameLink, "UpdateGame");
        gameLink.gameDownloading = Add<Button>("Downloading", tile.transform);
        Click("Page", tile.transform, gameLink, "OpenGamePage");
        gameManager.gamePrefab = tile;

        // Category buttons reuse AnimatedButton with an empty label, placed under the inactive
        // prefabs root.
        gameManager.categoryButtonPrefab = AnimatedButton("CategoryButton", prefabs, "").gameObject;
        gameManager.emptyFillerPrefab = Node("EmptyFiller", prefabs);
        Add<Image>("Image", gameManager.emptyFillerPrefab.transform);

        // The friend template holds only a "Name" text and a "Remove" button, and no listener is
        // wired to it here.
        var friend = Node("Friend", prefabs);
        Text("Name", friend.transform);
        Add<Button>("Remove", friend.transform);
        login.friendPrefab = friend;

        // Profil : non connecté, connexion, inscription, connecté avec les amis
        login.notConnectedMenu = Node("NotConnected", profile.transform);
        // Of the four profile panels, only NotConnected starts active. The login and register
        // panels both contain "Username", "Password", "Error", "Submit" and "Back", so "click
        // Submit" reaches the one in whichever panel is showing.
        Click("Login", login.notConnectedMenu.transform, login, "OnLoginButtonPressed");
        Click("Register", login.notConnectedMenu.transform, login, "OnRegisterButtonPressed");
        login.loginMenu = Node("Login", profile.transform, false);
        login.loginUsernameInput = Add<TMP_InputField>("Username", login.loginMenu.transform);
        login.loginPasswordInput = Add<TMP_InputField>("Password", login.loginMenu.transform);
        login.loginErrorText = Text("Error", login.loginMenu.transform);
        Click("Submit", login.loginMenu.transform, login, "OnLoginSubmitButtonPressed");
        Click("Back", login.loginMenu.transform, login, "OnLoginBackButtonPressed");
        login.registerMenu = Node("Register", profile.transform, false);
        login.registerUsernameInput = Add<TMP_InputField>("Username", login.registerMenu.transform);
        login.registerPasswordInput = Add<TMP_InputField>("Password", login.registerMenu.transform);
        login.registerConfirmPasswordInput = Add<TMP_InputField>("Confirm", login.registerMenu.transform);
        login.registerErrorText = Text("Error", login.registerMenu.transform);
        Click("Submit", login.registerMenu.transform, login, "OnRegisterSubmitButtonPressed");
        Click("Back", login.registerMenu.transform, login, "OnRegisterBackButtonPressed");
        login.connectedMenu = Node("Connected", profile.transform, false);
        login.usernameDisplays = new[] { Text("Username", login.connectedMenu.transform), headerUsername };
        login.friendUsernameInput = Add<TMP_InputField>("FriendName", login.connectedMenu.transform);
        Click("AddFriend", login.connectedMenu.transform, login, "AddFriend");
        login.friendsContainer = Node("Friends", login.connectedMenu.transform).transform;
        Click("Disconnect", login.connectedMenu.transform, login, "OnDisconnectButtonPressed");

        // Paramètres : chaque contrôle porte aussi son SettingOption
        T Option<T>(string name, string settingName) where T : Component
        {
            // Each option is a SettingOption node with its key in settingName and a "Value" text
            // child. The control of type T is added on the same node and returned. The console
            // "set" command finds that node and sets its Slider value, Toggle isOn or Dropdown
            // index.
            var option = Add<SettingOption>(name, settingsMenu.transform);
            option.settingName = settingName;
            option.displayText = Text("Value", option.transform);
            return option.gameObject.AddComponent<T>();
        }
        settings.gamesPerRowSlider = Option<Slider>("GamesPerRow", "gamesPerRow");
        settings.afterGameStart = Option<TMP_Dropdown>("AfterGameStart", "afterGameStart");
        // The order of these adds fixes the dropdown indices: 0 is "Quitter le launcher" and 1 is
        // "Réduire le launcher". For example, "set AfterGameStart 1" selects the second.
        settings.afterGameStart.options.Add(new TMP_Dropdown.OptionData("Quitter le launcher"));
        settings.afterGameStart.options.Add(new TMP_Dropdown.OptionData("Réduire le launcher"));
        settings.aestheticEnabledToggle = Option<Toggle>("Aesthetic", "aestheticEnabled");
        settings.highResolutionEnabledToggle = Option<Toggle>("HighResolution", "highResolutionEnabled");

        // Popup : son animator montre et cache le panneau
        var popup = Add<PopupManager>("Popup", ui);
        // The popup's animator events "show" and "hide" turn the Panel on and off. Because the
        // panel starts hidden, its buttons cannot be found until "show" fires.
        popup.anim = popup.gameObject.AddComponent<Animator>();
        var panel = Node("Panel", popup.transform, false);
        popup.anim.AddEvent("show", _ => panel.SetActive(true));
        popup.anim.AddEvent("hide", _ => panel.SetActive(false));
        popup.gameIconImage = Add<Image>("Icon", panel.transform);
        popup.gameNameText = Text("Name", panel.transform);
        popup.popupDescriptionText = Text("Question", panel.transform);
        // The four panel buttons call PlayGame, UpdateGame, DownloadGame and CancelGame on the
        // PopupManager itself.
        popup.playButton = Click("Play", panel.transform, popup, "PlayGame");
        popup.updateButton = Click("Update", panel.transform, popup, "UpdateGame");
        popup.downloadButton = Click("Download", panel.transform, popup, "DownloadGame");
        Click("Cancel", panel.transform, popup, "CancelGame");

        // Écran de chargement et sa progression
        var loading = Loading(ui);
        // The loading screen gets the popup, and GameManager's five progress texts are children of
        // the loading node. They are therefore visible to Show only while that node is active.
        loading.popupManager = popup;
        gameManager.pingConnectionTest = Text("Ping", loading.transform);
        gameManager.profilConnexionText = Text("Profile", loading.transform);
        gameManager.friendsDownloadText = Text("Friends", loading.transform);
        gameManager.gamesDataDownloadText = Text("GamesData", loading.transform);
        gameManager.gamesPicturesDownloadText = Text("GamesPictures", loading.transform);

        // TcpServer and CommandLineHandler share one root "Network" node and the same PopupManager
        // as the loading screen.
        var network = Node("Network", null);
        network.AddComponent<TcpServer>().popupManager = popup;
        network.AddComponent<CommandLineHandler>().popupManager = popup;
    }

    /// <summary>
    /// The error scene reuses the same helpers on a smaller layout. The ErrorManager is a root node
    /// outside the canvas, while its texts and buttons sit on the canvas, and its title starts as
    /// "Erreur : ".
    /// </summary>
    private static void Error()
    {
        var prefabs = Node("Prefabs", null, false).transform;
        var ui = Node("Canvas", null, true, 1280, 720).transform;
        var errorManager = Add<ErrorManager>("ErrorManager", null);
        errorManager.titleErrorText = Text("Title", ui, "Erreur : ");
        errorManager.debugErrorText = Text("Debug", ui);
        errorManager.updateButton = AnimatedButton("Update", ui, "Mettre à jour");
        errorManager.updateButton.button.onClick.AddPersistentListener(errorManager, "UpdateLauncher");
        Click("Restart", ui, errorManager, "RestartLauncher");
        (errorManager.downloadDropdownAnim, errorManager.downloadDataContainer, errorManager.downloadSumSlider, errorManager.downloadButton) =
            Downloads(ui, errorManager, prefabs, out errorManager.downloadDataPrefab);
        // The download dropdown is built as in MainMenu, with ErrorManager as the target of
        // SwitchDownloadDropdown and the same lerpSpeed of 10.
        errorManager.lerpSpeed = 10;
        // A loading screen is built but not kept, and unlike in MainMenu it gets no popupManager.
        Loading(ui);
    }
}
