/*
 * Keeps the latest instance reachable through Instance and alive across scene loads, so coroutines
 * such as Discord's can run on it.
 */
using UnityEngine;

public class ErrorData : MonoBehaviour
{
    public static ErrorData Instance;

    [HideInInspector] public string networkError;
    [HideInInspector] public string[] errorMessages;

    private void Awake()
    {
        Instance = this;
        
        DontDestroyOnLoad(gameObject);
    }
}
