/*
 * Controls the loading overlay. Show and Hide fire Animator triggers, and their instant variants
 * also switch the Image straight away through ShowAnim and HideAnim. The Animator and Image are
 * looked up the first time they are needed.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour
{
    public static LoadingScreen Instance;
    public PopupManager popupManager;
    
    private Animator anim;
    private Image image;

    private void Awake()
    {
        Instance = this;
    }

    public void Show(bool instantaneous = false)
    {
        if (!anim) anim = GetComponent<Animator>();
        anim.SetTrigger(instantaneous ? "Instant Show" : "Show");
        
        if(instantaneous) ShowAnim();
    }
    
    /// <summary>
    /// Hiding also asks the popup manager, when one is assigned, to start showing its popups.
    /// </summary>
    public void Hide(bool instantaneous = false)
    {
        if(popupManager) popupManager.StartShowingPopup();
        
        if (!anim) anim = GetComponent<Animator>();
        anim.SetTrigger(instantaneous ? "Instant Hide" : "Hide");
        
        if(instantaneous) HideAnim();
    }
    
    public void ShowAnim()
    {
        if (!image) image = GetComponent<Image>();
        image.enabled = true;
    }
    
    public void HideAnim()
    {
        if (!image) image = GetComponent<Image>();
        image.enabled = false;
    }
}
