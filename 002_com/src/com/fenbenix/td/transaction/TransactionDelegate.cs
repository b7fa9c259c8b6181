/*
 * Signature for handlers that receive a sender object and a TransactionEventArgs.
 */
namespace com.fenbenix.td.transaction
{
	public delegate void TransactionEventHandler(object sender, TransactionEventArgs e);
}
