/*
 * Opens the fuse or evolution sub-panel with a card. If the forge panel is not current, it stores
 * the card, starts activating the panel and, on EventActivated, calls itself again with the stored
 * card and unsubscribes. When the panel is current, it fills the sub-controller's slot and makes
 * that sub-panel current if needed.
 */
using UnityEngine;

using com.fenbenix.td.model;

public class ForgePanelController : MonoBehaviour
{
    public FuseController fuseController;
    public EvolutionController evolController;

    private UIPanelController _panel;

    private Card _card;

    private void Awake()
    {
        _panel = GetComponent<UIPanelController>();
    }

    public void ShowFuse(Card card)
    {
        // _card is reset on every call and kept only while waiting for the panel to activate.
        _card = null;

        if(!_panel.IsCurrent)
        {
            _card = card;
            _panel.EventActivated += ShowFuseOnActivated;
            _panel.StartSetCurrent();
        }
        else
        {
            fuseController.FillCardSlot(card);
            UIPanelController fusePanel = fuseController.GetComponent<UIPanelController>();
            if(!fusePanel.IsCurrent)
            {
                fusePanel.StartSetCurrent();
            }
        }
    }
    
    private void ShowFuseOnActivated(object sender, System.EventArgs e)
    {
        ShowFuse(_card);
        _panel.EventActivated -= ShowFuseOnActivated;
    }

    public void ShowEvol(Card card)
    {
        _card = null;

        if(!_panel.IsCurrent)
        {
            _card = card;
            _panel.EventActivated += ShowEvolOnActivated;
            _panel.StartSetCurrent();
        }
        else
        {
            evolController.FillCardSlot(card);
            UIPanelController evolPanel = evolController.GetComponent<UIPanelController>();
            if(!evolPanel.IsCurrent)
            {
                evolPanel.StartSetCurrent();
            }
        }
    }

    private void ShowEvolOnActivated(object sender, System.EventArgs e)
    {
        ShowEvol(_card);
        _panel.EventActivated -= ShowEvolOnActivated;
    }
}
