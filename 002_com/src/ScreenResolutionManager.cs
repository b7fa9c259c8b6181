using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Screen size and full-screen switching for the options menus. Resolutions are keyed
/// "widthxheight" (as listed in the settings popup).
/// </summary>
public class ScreenResolutionManager : MonoBehaviour
{
    public static ScreenResolutionManager Instance { get; private set; }

    private static Dictionary<string, Resolution> _supportedResolutions;

    /// <summary>
    /// The resolutions the screen offers, by key, smallest first as the screen lists them.
    /// </summary>
    public static Dictionary<string, Resolution> SupportedResolutions
    {
        get
        {
            if (_supportedResolutions == null) {
                _supportedResolutions = new Dictionary<string, Resolution>();
                foreach (Resolution res in Screen.resolutions) {
                    string key = GetKey(res.width, res.height);
                    if (!_supportedResolutions.ContainsKey(key)) {
                        _supportedResolutions.Add(key, res);
                    }
                }
            }
            return _supportedResolutions;
        }
    }

    public event EventHandler ChangedResolution;

    public Resolution CurrentResolution
    {
        get
        {
            Resolution res = new Resolution();
            res.width = Screen.width;
            res.height = Screen.height;
            return res;
        }
    }

    public string CurrentResolutionKey
    {
        get { return GetKey(Screen.width, Screen.height); }
    }

    public bool FullScreen
    {
        get { return Screen.fullScreen; }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) {
            Instance = null;
        }
    }

    /// <summary>
    /// Sets the resolution given by its key (null or an unknown key keeps the current size) and
    /// the full-screen mode, then tells the listeners.
    /// </summary>
    public void ChangeResolution(string resolutionKey, bool fullScreen)
    {
        int width = Screen.width;
        int height = Screen.height;
        Resolution res;
        if (resolutionKey != null && SupportedResolutions.TryGetValue(resolutionKey, out res)) {
            width = res.width;
            height = res.height;
        }
        Screen.SetResolution(width, height, fullScreen);
        if (ChangedResolution != null) {
            ChangedResolution(this, EventArgs.Empty);
        }
    }

    private static string GetKey(int width, int height)
    {
        return width + "x" + height;
    }
}
