/*
 * Ties a set of checkbox tabs to panel names in a UIPanelManager. Checking a tab requests its
 * panel; during a transition every tab is disabled and its change handler detached, the tab states
 * are set to match the new current panel, and then the tabs are re-enabled and reattached. Because
 * the handlers are detached between StartChanging and StopChanging, any IsCheckedChanged raised
 * while states are set cannot start a new request.
 */
using System;
using System.Linq;
using UnityEngine;

public class UITabControl : MonoBehaviour
{

    #region TabLink

    [Serializable]
    public class TabLink
    {
        public UIImageCheckbox checkbox;
        public string panelName;
    }

    #endregion

    public UIPanelManager panelManager;
    public TabLink[] tabs;

    #region Initaialization

    private void Awake()
    {
        if ( panelManager != null )
        {
            panelManager.CurrentPanelChanged += PanelManager_CurrentPanelChanged;
            panelManager.StartChanging += PanelManager_StartChanging;
            panelManager.StopChanging += PanelManager_StopChanging;
        }

        if ( tabs != null && tabs.Length > 0 )
        {
            foreach ( TabLink link in tabs )
            {
                // Handlers attached here are removed at the first StartChanging and re-added at
                // each StopChanging, so each checkbox keeps a single subscription.
                link.checkbox.IsCheckedChanged += Tabcheckbox_IsCheckedChanged;
            }
        }
    }

    #endregion

    #region Events handlers

    private void Tabcheckbox_IsCheckedChanged( object sender, EventArgs e )
    {
        UIImageCheckbox cb = sender as UIImageCheckbox;
        // Only a change to checked sends a request; unchecking is ignored.
        if ( cb.isChecked )
        {
            TabLink link = tabs.FirstOrDefault( t => t.checkbox == cb );
            if ( link != null )
            {
                panelManager.StartSetCurrentPanel( link.panelName );
            }
        }
    }
    private void PanelManager_StartChanging( object sender, EventArgs e )
    {
        if ( tabs != null && tabs.Length > 0 )
        {
            foreach ( TabLink link in tabs )
            {
                link.checkbox.isEnabled = false;
                link.checkbox.IsCheckedChanged -= Tabcheckbox_IsCheckedChanged;
            }
        }

    }

    private void PanelManager_CurrentPanelChanged( object sender, EventArgs e )
    {
        if ( tabs != null && tabs.Length > 0 )
        {
            foreach ( TabLink link in tabs )
            {
                // A tab is checked exactly when its panel name matches the current panel's name,
                // so with no current panel every tab is cleared.
                link.checkbox.SetState( panelManager.CurrentPanel != null &&
                    panelManager.CurrentPanel.gameObject.name == link.panelName );
            }
        }
    }

    private void PanelManager_StopChanging( object sender, EventArgs e )
    {
        if ( tabs != null && tabs.Length > 0 )
        {
            foreach ( TabLink link in tabs )
            {
                link.checkbox.isEnabled = true;
                link.checkbox.IsCheckedChanged += Tabcheckbox_IsCheckedChanged;
            }
        }
    }

    #endregion

}
