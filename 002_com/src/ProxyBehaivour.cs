using System.Reflection;
using UnityEngine;
using com.fenbenix.td.utils;

/// <summary>
/// Sits on a collider's object and hands its trigger events to another object (a shooter, an
/// affect's ability), which has OnTriggerEnter / OnTriggerExit / OnTriggerStay(Collider)
/// methods of its own. OnTriggerStay goes on only to a delegate that asks for it (triggerStay).
/// </summary>
public class ProxyBehaivour : MonoBehaviour
{
	/// <summary>
	/// The object the trigger events go to; null sends them nowhere.
	/// </summary>
	public object delagateMediator;

	public void OnTriggerEnter(Collider collider)
	{
		Forward("OnTriggerEnter", collider);
	}

	public void OnTriggerExit(Collider collider)
	{
		Forward("OnTriggerExit", collider);
	}

	public void OnTriggerStay(Collider collider)
	{
		ITriggerDelegate trigger = delagateMediator as ITriggerDelegate;
		if (null != trigger && !trigger.triggerStay)
			return;
		Forward("OnTriggerStay", collider);
	}

	private void Forward(string methodName, Collider collider)
	{
		// Unity sends trigger messages to disabled behaviours too; Affect keeps its proxy disabled
		// and only sets the delegate (InitColliderWithRadiusAndDelegate).
		if (null == delagateMediator)
			return;

		MethodInfo method = delagateMediator.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
			null, new System.Type[] { typeof(Collider) }, null);
		if (null != method)
			method.Invoke(delagateMediator, new object[] { collider });
	}
}
