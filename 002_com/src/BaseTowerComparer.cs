/*
 * Treats two tower entities as equal whenever their towerType values match, so hash sets or
 * Distinct keep one tower per type.
 */
using System.Collections.Generic;

public class BaseTowerComparer : IEqualityComparer<BaseTowerEntity>
{
	#region Public and Override Methods

	public bool Equals(BaseTowerEntity b1, BaseTowerEntity b2)
	{
		// Neither argument is null-checked, so a null entity throws here.
		if (b1.towerType == b2.towerType)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public int GetHashCode(BaseTowerEntity bt)
	{
		// Only towerType takes part, matching Equals.
		int hCode = bt.towerType.GetHashCode();
		return hCode.GetHashCode();
	}
	#endregion
}
