using System;
using UnityEngine;
using com.fenbenix.td.transaction;

/// <summary>
/// Recovers from errors the game cannot go on after: Reload starts the game over from the profile
/// (an empty profile, the profile loaded again, then the menu), after a new login when asked.
/// IsAuthError tells a transaction refused for its credentials (HTTP 401 / 403) from other errors.
/// Created on first use and kept across scenes.
/// </summary>
public class ErrorManager : MonoBehaviour
{
    private static ErrorManager _instance;

    public static ErrorManager Instance
    {
        get
        {
            if (null == _instance)
            {
                _instance = FindObjectOfType(typeof(ErrorManager)) as ErrorManager;
                if (null == _instance)
                {
                    GameObject go = new GameObject("ErrorManager");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<ErrorManager>();
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        if (null == _instance)
            _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }

    /// <summary>
    /// True when the transaction failed because the server refused its session or token.
    /// </summary>
    public static bool IsAuthError(ITransaction transaction)
    {
        if (null == transaction || null == transaction.Error)
            return false;

        ConnectionException connectionError = transaction.Error as ConnectionException;
        if (null == connectionError || string.IsNullOrEmpty(connectionError.Message))
            return false;

        string message = connectionError.Message.TrimStart();
        return message.StartsWith("401") || message.StartsWith("403");
    }

    /// <summary>
    /// With relogin set a new session is opened first (after a profile reset); then the profile is
    /// built empty, loaded again and the menu is shown.
    /// </summary>
    public void Reload(bool relogin)
    {
        if (null == ProfileManager.Instance)
            return;

        if (relogin)
            ProfileManager.Instance.Relogin().Done += Relogin_Done;
        else
            ReloadProfile();
    }

    private void Relogin_Done(ITransaction sender)
    {
        if (null != sender.Error)
        {
            Debug.LogError("ErrorManager: relogin failed: " + sender.Error.Message);
            return;
        }

        ReloadProfile();
    }

    private void ReloadProfile()
    {
        ProfileManager.Instance.SetupEmptyProfile();
        ProfileManager.Instance.LoadProfile().Done += LoadProfile_Done;
    }

    private void LoadProfile_Done(ITransaction sender)
    {
        if (null != sender.Error)
        {
            Debug.LogError("ErrorManager: profile reload failed: " + sender.Error.Message);
            return;
        }

        if (null != LevelManager.Instance)
            LevelManager.Instance.BackToMenu();
    }
}
