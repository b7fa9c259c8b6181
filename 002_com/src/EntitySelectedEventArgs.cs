/*
 * Event data for a selection, holding a card category, a card, an entity, or an entity paired with
 * either of the first two.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;

public class EntitySelectedEventArgs : EventArgs
{
	public Cards selectedType;
	public Card selectedItem;
	public GameEntity selectedEntity;
	
	/// <summary>
	/// Each constructor sets only the fields it is given, and the others keep their defaults, so
	/// handlers must check which field is set.
	/// </summary>
	public EntitySelectedEventArgs(Cards type)
	{
		selectedType = type;
	}
	
	public EntitySelectedEventArgs(Card item)
	{
		selectedItem = item;
	}
	
	public EntitySelectedEventArgs(GameEntity entity)
	{
		selectedEntity = entity;
	}
	public EntitySelectedEventArgs(Cards type, GameEntity entity)
	{
		selectedType = type;
		selectedEntity = entity;
	}
	
	public EntitySelectedEventArgs(Card item, GameEntity entity)
	{
		selectedItem = item;
		selectedEntity = entity;
	}
}
