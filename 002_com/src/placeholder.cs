/*
 * A value type that gathers a build placeholder's parts and tracks whether its entity changed on
 * the last assignment.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;
using com.fenbenix.td.map;

public struct Placeholder
{
    private GameEntity _entity;

	public BuildPlaceholderMediator mediator;
	public ModifierComponent modifierComponent;
	public GameObject area;
	
	public Card cardItem;
	public CardCategories cardCategory;
	
	public FieldTileEntity tileMediator;
	public bool IsChangedTile;

   
    public GameEntity entity
    {
        get { return _entity; }
        // This flag is recomputed on every assignment, so assigning the same entity again sets it
        // back to false.
        set { IsChangedTile = _entity != value; _entity = value; }
    }
}
