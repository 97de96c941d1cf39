/*
 * Keeps the launcher's settings in SettingsData and saves them as indented JSON in settings.json,
 * under a darklauncher folder in persistentDataPath. Awake loads the file, or writes the defaults
 * when it is missing. Start then copies the values into four widgets. Values are read and written
 * by field name through reflection. Each update is saved at once, then sent to the
 * OnSettingChanged event and then to the callbacks registered for that name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class SettingsData
{
    /// <summary>
    /// Range only limits the Inspector slider. Values from JSON or UpdateSettingValue are not
    /// clamped.
    /// </summary>
    [Range(3, 5)] public int gamesPerRow = 3;
    /// <summary>
    /// Holds a dropdown index, as SettingOption and Start both use it.
    /// </summary>
    public int afterGameStart = 1;
    public bool aestheticEnabled = false;
    public bool highResolutionEnabled = false;
}

public class SettingsManager : MonoBehaviour
{
    public static SettingsManager Instance;
    public SettingsData settings = new SettingsData();
    
    [Header("References")]
    public Slider gamesPerRowSlider;
    public TMP_Dropdown afterGameStart;
    public Toggle aestheticEnabledToggle;
    public Toggle highResolutionEnabledToggle;
    
    private readonly Dictionary<string, List<Action<object>>> settingChangeCallbacks = new Dictionary<string, List<Action<object>>>();

    public delegate void SettingChangedEventHandler(string settingName, object newValue);
    public event SettingChangedEventHandler OnSettingChanged;
    
    private string settingsDirectoryPath;

    void Awake()
    {
        Instance = this;
        
        settingsDirectoryPath = Path.Combine(Application.persistentDataPath, "darklauncher");
        LoadSettings();
    }

    private void Start()
    {
        gamesPerRowSlider.value = settings.gamesPerRow;
        afterGameStart.value = settings.afterGameStart;
        aestheticEnabledToggle.isOn = settings.aestheticEnabled;
        highResolutionEnabledToggle.isOn = settings.highResolutionEnabled;
    }

    /// <summary>
    /// JSON that exists but is missing fields leaves those fields at their SettingsData defaults.
    /// </summary>
    void LoadSettings()
    {
        string path = Path.Combine(settingsDirectoryPath, "settings.json");
        if (File.Exists(path))
        {
            string json = File.ReadAllText(path);
            settings = JsonUtility.FromJson<SettingsData>(json);
        }
        else
        {
            settings = new SettingsData();
            SaveSettings();
        }
    }

    void SaveSettings()
    {
        if (!Directory.Exists(settingsDirectoryPath))
        {
            Directory.CreateDirectory(settingsDirectoryPath);
        }
        
        string path = Path.Combine(settingsDirectoryPath, "settings.json");
        string json = JsonUtility.ToJson(settings, true);
        File.WriteAllText(path, json);
    }

    public T GetSettingValue<T>(string settingName)
    {
        // Only a public field whose name matches exactly, with the same case, is found.
        FieldInfo field = typeof(SettingsData).GetField(settingName);
        if (field != null)
        {
            object value = field.GetValue(settings);
            // The boxed value must already be of type T. For example,
            // GetSettingValue<int>("aestheticEnabled") finds a bool, logs a mismatch and returns
            // 0.
            if (value is T typedValue)
            {
                return typedValue;
            }
            Debug.LogError($"Type mismatch for setting '{settingName}'. Expected {typeof(T)}, but got {value.GetType()}.");
            return default;
        }
        Debug.LogError($"The setting '{settingName}' does not exist.");
        return default;
    }

    public void UpdateSettingValue<T>(string settingName, T value)
    {
        FieldInfo field = typeof(SettingsData).GetField(settingName);
        
        if (field != null)
        {
            // FieldInfo.SetValue throws if the value cannot be assigned to the field's type, for
            // example a float given for gamesPerRow.
            field.SetValue(settings, value);
            SaveSettings();
            
            // The file is saved before any listener runs, so a listener that reads the setting or
            // the file sees the new value.
            OnSettingChanged?.Invoke(settingName, value);
            
            if (settingChangeCallbacks.TryGetValue(settingName, out var callbacks))
            {
                foreach (var callback in callbacks)
                {
                    callback.Invoke(value);
                }
            }
        }
        else
        {
            Debug.LogError($"Le paramètre '{settingName}' n'existe pas.");
        }
    }
    
    public void SubscribeToSettingChange(string settingName, Action<object> callback)
    {
        // The list is created the first time a name is subscribed to. The same callback can be
        // added twice, and there is no way to remove one.
        if (!settingChangeCallbacks.ContainsKey(settingName))
        {
            settingChangeCallbacks[settingName] = new List<Action<object>>();
        }
        settingChangeCallbacks[settingName].Add(callback);
    }

}
