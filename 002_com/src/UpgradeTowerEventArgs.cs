/*
 * Carries the card key and upgrade level of a tower upgrade event, plus the upgraded tower when
 * the three-argument constructor is used; otherwise UpgradedTower stays null.
 */
using System;
using com.fenbenix.td.core;

public class UpgradeTowerEventArgs : EventArgs
{

	public UpgradeTowerEventArgs(Cards key, int upgradeLevel)
	{
		this.TowerKey = key;
		this.UpgradeLevel = upgradeLevel;
	}

	public UpgradeTowerEventArgs(Cards key, int upgradeLevel, BaseTowerEntity tower)
	{
		this.TowerKey = key;
		this.UpgradeLevel = upgradeLevel;
		this.UpgradedTower = tower;
	}

	public Cards TowerKey { get; private set; }
	
	public int UpgradeLevel { get; private set; }

	public BaseTowerEntity UpgradedTower { get; private set; }
}
