/*
 * A BaseMediator subclass that adds only an empty constructor.
 */
using UnityEngine;
using JsonFx.Json;

public class WebKitController : BaseMediator
{
	public WebKitController ()
	{
		
	}
}
