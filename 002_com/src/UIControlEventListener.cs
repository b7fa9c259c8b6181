/*
 * Maps a UIControl's visible and enabled flags onto configured actions on other game objects.
 * Awake falls back to a UIControl on the same object and subscribes to it. Start replays both
 * handlers once, so the targets match the current state. Each later change runs every action
 * registered for that event, with the new flag value.
 */
using UnityEngine;

public class UIControlEventListener : MonoBehaviour
{
    [System.Serializable]
    public enum ActionTypes
    {
        ActivateGameObject,
        DeactivateGameObject,
        EnableScripts,
        DisableScripts,
        SendMessage
    }
    [System.Serializable]
    public enum Events
    {
        IsVisibleChanged,
        IsEnabledChanged
    }

    [System.Serializable]
    public class EventAction
    {
        public Events targetEvent;
        public ActionTypes actionType;
        public GameObject target;
        public string message;
    }

    /// <summary>
    /// The control that must provide events. Must not be null.
    /// </summary>
    public UIControl sender;

    /// <summary>
    /// What actions to perform.
    /// </summary>
    public EventAction[] actions;

    void Awake()
    {
        // An explicitly assigned sender wins; otherwise the control on this object is used.
        if (sender == null)
            sender = GetComponent<UIControl>();
        if (sender != null)
        {
            sender.IsEnabledChanged += HandleSenderIsEnabledChanged;
            sender.IsVisibleChanged += HandleSenderIsVisibleChanged;
        }
    }

    void Start()
    {
        HandleSenderIsEnabledChanged(sender, System.EventArgs.Empty);
        HandleSenderIsVisibleChanged(sender, System.EventArgs.Empty);
    }

    void HandleSenderIsVisibleChanged(object sender, System.EventArgs e)
    {
        // Actions without a target are skipped, and the flag is read from the field, not from the
        // event argument.
        if (actions != null && actions.Length > 0)
        {
            foreach (var action in actions)
            {
                if ((action.targetEvent == Events.IsVisibleChanged) && action.target != null)
                {
                    DoEvent(action, this.sender.IsVisible);
                }
            }
        }
    }

    void DoEvent(EventAction action, bool bValue)
    {
        switch (action.actionType)
        {
            case ActionTypes.ActivateGameObject:
                action.target.SetActiveRecursively(bValue);
                break;
            // Deactivate inverts the flag, so the target is active exactly when the flag is false.
            case ActionTypes.DeactivateGameObject:
                action.target.SetActiveRecursively(!bValue);
                break;
            case ActionTypes.EnableScripts:
            case ActionTypes.DisableScripts:
                // Covers every MonoBehaviour on the target, including this listener if the target
                // is its own object. EnableScripts turns them on when the flag is true and off
                // when it is false; DisableScripts does the reverse.
                var scripts = action.target.GetComponents<MonoBehaviour>();
                if (scripts != null)
                    foreach (var sc in scripts)
                        sc.enabled = (action.actionType == ActionTypes.EnableScripts && bValue)
                            || (action.actionType == ActionTypes.DisableScripts && !bValue);
                break;
            case ActionTypes.SendMessage:
                // Sent without arguments on every change, whatever the flag value.
                if (!string.IsNullOrEmpty(action.message))
                    action.target.SendMessage(action.message);
                break;
            default:
                break;
        }
    }

    void HandleSenderIsEnabledChanged(object sender, System.EventArgs e)
    {
        if (actions != null && actions.Length > 0)
        {
            foreach (var action in actions)
            {
                if (action.targetEvent == Events.IsEnabledChanged && action.target != null)
                {
                    DoEvent(action, this.sender.IsEnabled);
                }
            }
        }
    }

    void OnDestroy()
    {
        if (null != sender)
        {
            // Detaches both handlers, so the control keeps no reference to a destroyed listener.
            sender.IsEnabledChanged -= HandleSenderIsEnabledChanged;
            sender.IsVisibleChanged -= HandleSenderIsVisibleChanged;
        }
    }
}
