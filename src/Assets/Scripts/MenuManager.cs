/*
 * Menu only attaches a name to a GameObject. MenuManager opens a menu in two steps: OpenMenu
 * activates the transition animator, fires its "show" trigger and records the target. The actual
 * swap happens later in SwitchMenu, which activates only that target. The interface canvas's
 * reference width also follows the highResolutionEnabled setting, both at Start and on every
 * change of it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{
    public string menuName;
}

public class MenuManager : MonoBehaviour
{
    public static MenuManager Instance;

    /// <summary>
    /// An Inspector checkbox: ticking it fills menus with every Menu in the scene, inactive ones
    /// included, and then clears itself.
    /// </summary>
    [Space(10)] public bool fetchMenus;
    public Menu[] menus;
    
    [Header("References")]
    public Animator anim;
    public CanvasScaler interfaceCanvas;
    
    private Menu menuToOpen;
    
    private static readonly int Show = Animator.StringToHash("show");

    private void Awake()
    {
        Instance = this;
    }

    private void OnValidate()
    {
        if (!fetchMenus) return;

        menus = FindObjectsOfType<Menu>(true);

        fetchMenus = false;
    }

    private void Start()
    {
        bool highResolutionEnabled = SettingsManager.Instance.GetSettingValue<bool>("highResolutionEnabled");
        // Only the width changes and the height is kept. true gives 2560, false gives 1280.
        interfaceCanvas.referenceResolution = new Vector2(highResolutionEnabled ? 2560 : 1280, interfaceCanvas.referenceResolution.y);

        SettingsManager.Instance.SubscribeToSettingChange("highResolutionEnabled", OnHighResolutionEnabledChanged);
    }
    
    private void OnHighResolutionEnabledChanged(object value)
    {
        bool highResolutionEnabled = (bool)value;
        interfaceCanvas.referenceResolution = new Vector2(highResolutionEnabled ? 2560 : 1280, interfaceCanvas.referenceResolution.y);
    }

    public void OpenMenu(Menu menu)
    {
        anim.gameObject.SetActive(true);
        anim.SetTrigger(Show);
        
        menuToOpen = menu;
    }
    
    /// <summary>
    /// If no menu has this name, menuToOpen stays null, and the next SwitchMenu then deactivates
    /// every menu.
    /// </summary>
    public void OpenMenu(string menuName)
    {
        anim.gameObject.SetActive(true);
        anim.SetTrigger(Show);
        
        Menu menu = null;
        foreach (Menu m in menus)
        {
            if (m.menuName != menuName) continue;
            
            menu = m;
            break;
        }
        
        menuToOpen = menu;
    }

    /// <summary>
    /// TransitionScreen calls this while the transition plays. It compares each menu by reference
    /// with menuToOpen.
    /// </summary>
    public void SwitchMenu()
    {
        foreach (Menu menu in menus)
        {
            menu.gameObject.SetActive(menu == menuToOpen);
        }
    }
}
