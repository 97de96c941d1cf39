/*
 * Drives one download row: the slider eases toward a target percentage each frame and the label
 * shows the rounded target. The row removes itself either after a half-second fade or, for the
 * last row, on its next disable or enable.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class DownloadDataLink : MonoBehaviour
{
    [Space(10)]
    public float lerpSpeed;
    [HideInInspector] public float targetValue;

    [Space(10)] 
    public Image downloadGameImage;
    public Slider downloadSlider;
    public TMP_Text downloadGameName;
    public TMP_Text downloadText;
    public CanvasGroup canvasGroup;
    
    private bool needsDestroy;

    private void Update()
    {
        // Each frame closes lerpSpeed * deltaTime of the remaining gap; with lerpSpeed 5 at 60 fps
        // that is about 8%.
        downloadSlider.value = Mathf.Lerp(downloadSlider.value, targetValue, lerpSpeed * Time.deltaTime);
    }

    public void SetProgress(float value)
    {
        targetValue = value;
        // The label shows the target rather than the eased slider, e.g. 42.6 shows "43".
        downloadText.text = Mathf.RoundToInt(value).ToString();
    }

    public void SetProgressInstantly(float value)
    {
        targetValue = value;
        downloadSlider.value = value;
        downloadText.text = Mathf.RoundToInt(value).ToString();
    }

    /// <summary>
    /// With isLast true only the flag is set, so the row stays visible until OnDisable or OnEnable
    /// destroys it.
    /// </summary>
    public void StartDestroy(bool isLast)
    {
        needsDestroy = true;

        if (!isLast)
        {
            StartCoroutine(FadeOutAndDestroy());
        }
    }
    
    private IEnumerator FadeOutAndDestroy()
    {
        var elapsedTime = 0f;

        while (elapsedTime < 0.5f)
        {
            elapsedTime += Time.deltaTime;
            // Alpha falls linearly over 0.5 s, e.g. 0.25 s elapsed gives 0.5.
            canvasGroup.alpha = Mathf.Lerp(1f, 0f, elapsedTime / 0.5f);
            yield return null;
        }

        canvasGroup.alpha = 0f;
        Destroy(gameObject);
    }

    private void OnDisable()
    {
        if (needsDestroy)
        {
            Destroy(gameObject);
        }
    }
    
    private void OnEnable()
    {
        if (needsDestroy)
        {
            Destroy(gameObject);
        }
    }
}
