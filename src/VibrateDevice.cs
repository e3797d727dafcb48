/*
 * Keeps the vibration preference in PlayerPrefs and in a static flag shared by every instance.
 * _Vibrate only checks the flag and the component's state, then logs a message.
 */
using UnityEngine;
using UnityEngine.UI;

public class VibrateDevice : MonoBehaviour
{
    private const string PREF_KEY = "AllowVibrations";
    public static bool DisableVibrations;
    public Toggle VibrateToggle;

    private void Awake()
    {
        // A missing key defaults to 1, so vibrations start allowed.
        var allow = PlayerPrefs.GetInt(PREF_KEY, 1) == 1;

        // The toggle is optional. The stored value still sets the flag without it.
        if (VibrateToggle) VibrateToggle.isOn = allow;
        DisableVibrations = !allow;
    }

    public void _AllowVibrations(bool state)
    {
        DisableVibrations = !state;
        PlayerPrefs.SetInt(PREF_KEY, state ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void _Vibrate(float durationInSeconds)
    {
        if (!isActiveAndEnabled) return;
        if (DisableVibrations) return;

        Debug.Log("Vibration not supported on this platform.");
    }
}
