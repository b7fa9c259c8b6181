using System;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.core;

/// <summary>
/// Named events between objects that don't know each other (entity events from the game data,
/// camera shake, full screen): handlers register under an event name, and each invoke calls
/// them with the sender and a GlobalEventsArgs.
/// </summary>
public class GlobalEventManager : BaseMediator
{
	private static GlobalEventManager s_Instance;

	private Dictionary<string, EventHandler> _handlers = new Dictionary<string, EventHandler>();

	public static GlobalEventManager Instance
	{
		get { return s_Instance; }
	}

	public override void Awake()
	{
		base.Awake();
		s_Instance = this;
	}

	public void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}

	public void AddEventHandler(string eventName, EventHandler handler)
	{
		EventHandler handlers;
		_handlers.TryGetValue(eventName, out handlers);
		_handlers[eventName] = handlers + handler;
	}

	public void RemoveEventHandler(string eventName, EventHandler handler)
	{
		EventHandler handlers;
		if (_handlers.TryGetValue(eventName, out handlers))
			_handlers[eventName] = handlers - handler;
	}

	/// <summary>
	/// Does nothing when no handler waits for the event.
	/// </summary>
	public void InvokeEventHandlers(string eventName, object sender, GlobalEventsArgs args)
	{
		if (string.IsNullOrEmpty(eventName))
			return;

		EventHandler handlers;
		if (_handlers.TryGetValue(eventName, out handlers) && null != handlers)
			handlers(sender, args);
	}
}
