/*
 * Contract for a unit of work with Do, Complete, a status handle and an Exception.
 */
using System;

namespace com.fenbenix.td.utils.multithreading
{
	public interface ITask
	{
		void Do();
		void Complete();

		ITaskStatus GetTaskStatus();

		Exception Exception{get;}
	}
}
