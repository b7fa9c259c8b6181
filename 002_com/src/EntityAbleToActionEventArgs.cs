/*
 * Event data holding one flag that says whether an entity can act.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;

public class EntityAbleToActionEventArgs : EventArgs
{
	public bool isAble;
	
	public EntityAbleToActionEventArgs(bool able)
	{
		isAble = able;
	}
}
