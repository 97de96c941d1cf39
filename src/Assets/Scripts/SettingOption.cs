/*
 * Binds a UI control found among its children to the SettingsManager field named by settingName.
 * It checks for a slider first, then a toggle, an input field and a dropdown, and binds only the
 * first one found. Each control is loaded from the setting and shown in displayText. Every later
 * change is written back through SettingsManager, which saves it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingOption : MonoBehaviour
{
    public string settingName;
    public TMP_Text displayText;
    
    private Slider slider;
    private Toggle toggle;
    private TMP_InputField inputField;
    private TMP_Dropdown dropdown;

    private void Start()
    {
        slider = GetComponentInChildren<Slider>();
        if (slider != null)
        {
            slider.wholeNumbers = true;
            // The slider holds the setting as an int. The listener is added after the value is
            // assigned, so loading it does not write it back.
            slider.value = GetSettingValue<int>();
            slider.onValueChanged.AddListener(OnSliderValueChanged);
            UpdateDisplayText(slider.value);
            return;
        }
        
        toggle = GetComponentInChildren<Toggle>();
        if (toggle != null)
        {
            toggle.isOn = GetSettingValue<bool>();
            toggle.onValueChanged.AddListener(OnToggleValueChanged);
            // Booleans are shown as "Oui" or "Non" rather than true or false.
            UpdateDisplayText(toggle.isOn ? "Oui" : "Non");
            return;
        }
        
        inputField = GetComponentInChildren<TMP_InputField>();
        if (inputField != null)
        {
            inputField.text = GetSettingValue<string>();
            inputField.onValueChanged.AddListener(OnInputFieldValueChanged);
            UpdateDisplayText(inputField.text);
            return;
        }
        
        dropdown = GetComponentInChildren<TMP_Dropdown>();
        if (dropdown != null)
        {
            // The dropdown stores the selected index, not the option text, and shows that option's
            // text.
            dropdown.value = GetSettingValue<int>();
            dropdown.onValueChanged.AddListener(OnDropdownValueChanged);
            UpdateDisplayText(dropdown.options[dropdown.value].text);
        }
    }
    
    void OnSliderValueChanged(float value)
    {
        // The value is rounded before it is stored as an int, for example 3.6 becomes 4.
        int roundedValue = Mathf.RoundToInt(value);
        UpdateSettingValue(roundedValue);
        UpdateDisplayText(roundedValue);
    }
    
    void OnToggleValueChanged(bool value)
    {
        UpdateSettingValue(value);
        UpdateDisplayText(value ? "Oui" : "Non");
    }
    
    void OnInputFieldValueChanged(string value)
    {
        UpdateSettingValue(value);
        UpdateDisplayText(value);
    }
    
    void OnDropdownValueChanged(int value)
    {
        UpdateSettingValue(value);
        UpdateDisplayText(dropdown.options[value].text);
    }

    void UpdateDisplayText(object value)
    {
        // displayText is optional; with none set, only the setting is updated.
        if (displayText != null) displayText.text = value.ToString();
    }

    T GetSettingValue<T>()
    {
        return SettingsManager.Instance.GetSettingValue<T>(settingName); 
    }

    void UpdateSettingValue<T>(T value)
    {
        SettingsManager.Instance.UpdateSettingValue(settingName, value);
    }
}
