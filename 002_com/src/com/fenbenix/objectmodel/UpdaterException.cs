/*
 * Wraps a failure during an update with the failing node's name and data, keeping the original as
 * the inner exception.
 */
using System;

namespace com.fenbenix.objectmodel
{
	public class UpdaterException : Exception
	{
		public UpdaterException(DifferenceTreeNode node, Exception inner) 
			: base(string.Format("Updater failed on node: {0} {1}", node.Name, node.Data), inner)
		{
		}
	}
}
