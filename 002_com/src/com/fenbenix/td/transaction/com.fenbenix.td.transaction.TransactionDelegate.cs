namespace com.fenbenix.td.transaction
{
	/// <summary>
	/// Invoked with the transaction that raised the event.
	/// </summary>
	public delegate void  TransactionDelegate(ITransaction sender);
	public delegate void TransactionEventHandler(object sender, TransactionEventArgs e);
}
