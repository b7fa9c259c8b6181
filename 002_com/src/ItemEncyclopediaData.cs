/*
 * Holds the references that link one encyclopedia entry to its data and its UI widgets; it has no
 * behaviour of its own.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;

public class ItemEncyclopediaData : MonoBehaviour
{
    public GameEntitySL gameEntitySL;
    public Hero hero;
    public ComicsData comData;
    public UICheckbox check;
    public UIButtonMessage bm;
    public UISprite iconCharacter;
    public UISprite iconLock;
}
