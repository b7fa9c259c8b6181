/*
 * Shows the two given cards in its own info cards when it starts. When OnEndAnimation is called,
 * it destroys its GameObject and raises EventEndAnimation.
 */
using System;
using UnityEngine;
using com.fenbenix.td.model;

public class EvolvAnimController : BaseMediator
{
    public Card cardItem1;
    public Card cardItem2;

    public InfoCardController infoCardSlot1;
    public InfoCardController infoCardSlot2;

    public event EventHandler EventEndAnimation;

    public override void Start()
    {
        base.Start();
        infoCardSlot1.hideOnStart = false;
        infoCardSlot2.hideOnStart = false;

        // Slots that already show a card are left as they are.
        if(infoCardSlot1.CurrentCard == null)
            infoCardSlot1.Show(cardItem1, InfoCardController.InfoCardModes.ControlMode);
        if(infoCardSlot2.CurrentCard == null)
            infoCardSlot2.Show(cardItem2, InfoCardController.InfoCardModes.ControlMode);
    }

    public void OnEndAnimation()
    {
        // Unity's Destroy takes effect at the end of the frame, so the event raised after it still
        // reaches its listeners.
        Destroy(gameObject);

        if(EventEndAnimation != null)
        {
            EventEndAnimation(this, EventArgs.Empty);
        }
    }
}
