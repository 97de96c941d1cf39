/*
 * Animates a UI button every frame: hovering grows the label font and the image scale toward their
 * hovered values, and SetInteraction toggles clickability while fading the label and darkening the
 * background. Pointer events only flip flags, and Update eases each value toward its target.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class ButtonAnim : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// x is the resting value and y the hovered value.
    /// </summary>
    public Vector2 lerpMinMaxText;
    public Vector2 lerpMinMaxImage;
    [Space(10)]
    public Button button;
    public TMP_Text text;
    public Image image;

    [Space(10)]
    public float lerpSpeed = 10f;
    private bool isOver;
    private bool isActive = true;

    // Référence au composant Image du bouton
    private Image buttonImage;

     // Couleur initiale du bouton
    private Color startButtonColor;

    private void Start()
    {
        // Keeps the button's own background color so reactivation can fade back to it.
        buttonImage = button.GetComponent<Image>();
        if (buttonImage)
        {
            startButtonColor = buttonImage.color;
        }
    }


    private void Update()
    {
        if (text != null)
        {
            // Each frame closes a fraction deltaTime times lerpSpeed of the gap, about 0.17 at 60
            // fps with speed 10; at 1 or more Lerp clamps and snaps to the target.
            text.fontSize = Mathf.Lerp(text.fontSize, isOver ? lerpMinMaxText.y : lerpMinMaxText.x, Time.deltaTime * lerpSpeed);
            text.color = Color.Lerp(text.color, isActive ? Color.white : new Color(1f, 1f, 1f, 0.1f), Time.deltaTime * lerpSpeed);
            // Background fading sits inside this block, so it runs only when text is assigned.
            if (buttonImage)
            {
                buttonImage.color = Color.Lerp(buttonImage.color, isActive ? startButtonColor : new Color(0f, 0f, 0f, 1f), Time.deltaTime * lerpSpeed);
            }
        }
        
        if (image != null)
        {
            Vector3 targetScale = isOver ? Vector3.one * lerpMinMaxImage.y : Vector3.one * lerpMinMaxImage.x;
            image.rectTransform.localScale = Vector3.Lerp(image.rectTransform.localScale, targetScale, Time.deltaTime * lerpSpeed);
        }
    }

    /// <summary>
    /// Sets the fade flag and the Button's interactable state together.
    /// </summary>
    public void SetInteraction(bool newActive)
    {
        isActive = newActive;
        button.interactable = newActive;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isOver = false;
    }
}
