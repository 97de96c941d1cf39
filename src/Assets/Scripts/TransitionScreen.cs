/*
 * Relays SwitchMenu to a MenuManager and hides its own GameObject.
 */
using UnityEngine;

public class TransitionScreen : MonoBehaviour
{
    public MenuManager menuManager;
    
    public void SwitchMenu() => menuManager.SwitchMenu();

    public void Hide() => gameObject.SetActive(false);
}
