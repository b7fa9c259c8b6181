/*
 * Two small data types for the session deck: UIAtlasObject is a serializable pair of card category
 * and UI atlas, and DeckCardEventArgs carries the card button, the event kind and, for drops, the
 * target object.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;

[Serializable]
public class UIAtlasObject
{
    public CardCategories category;
    public UIAtlas atlas;
}

public class DeckCardEventArgs : System.EventArgs
{
    public DeckCardEventArgs(SessionDeckCardUIButton sourceCard, DeckCardEvents evt)
    {
        SourceCard = sourceCard;
        CardEvent = evt;
    }

    /// <summary>
    /// DropDestinationObject stays null when the two-argument constructor is used.
    /// </summary>
    public DeckCardEventArgs(SessionDeckCardUIButton sourceCard, DeckCardEvents evt, GameObject dropDestination)
    {
        SourceCard = sourceCard;
        CardEvent = evt;
        DropDestinationObject = dropDestination;
    }

    public SessionDeckCardUIButton SourceCard { get; private set; }
    public DeckCardEvents CardEvent { get; private set; }
    public GameObject DropDestinationObject { get; private set; }
}
