/*
 * Dialog states CanBuy, NotEnoughMoney and CardLocked, valued 0 to 2 in declaration order.
 */
namespace com.fenbenix.td.gui
{
	public enum DialogStates
	{
		CanBuy,
		NotEnoughMoney,
		CardLocked,
	}
}
