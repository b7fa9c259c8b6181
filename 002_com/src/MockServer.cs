using System;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using com.fenbenix.td.logic;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;

/// <summary>
/// The offline server: runs each action through the IActionProcessor that its ServerActionTypes
/// member names (TransactionInfoAttribute) and answers through Done.
/// </summary>
public class MockServer : MonoBehaviour
{
	public delegate void DoneHandler(string id, object response, Exception error);

	public static MockServer Instance { get; private set; }

	/// <summary>
	/// A profile to start from instead of TextResources/Profiles/default_profile.
	/// </summary>
	public TextAsset defaultProfile;

	/// <summary>
	/// Starts from the default profile even when a saved one exists.
	/// </summary>
	public bool ignoreSavedProfileOnStart;

	public event DoneHandler Done;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Processes the request at once: a ServerAction is used as it is, a string or bytes (zipped or
	/// not) are read as the action type's request type. A type with no processor answers a ServerActionException.
	/// </summary>
	public void StartProcessing(string id, ServerActionTypes type, object request)
	{
		object result = null;
		Exception error = null;
		try
		{
			var info = type.GetAttributeOrNull<TransactionInfoAttribute>();
			if (info == null || info.ProcessorType == null)
			{
				throw new ServerActionException(new ServerError { Id = 404, Message = "The server has no processor for " + type });
			}
			var processor = (IActionProcessor)Activator.CreateInstance(info.ProcessorType);
			result = processor.Process(ReadAction(request, info.RequestType));
		}
		catch (Exception e)
		{
			error = e;
		}

		if (Done != null)
		{
			Done(id, error == null ? result : null, error);
		}
	}

	private static ServerAction ReadAction(object request, Type requestType)
	{
		if (request is ServerAction)
		{
			return (ServerAction)request;
		}

		string text = request as string;
		if (request is byte[])
		{
			text = Encoding.UTF8.GetString((byte[])request);
			if (!NetUtility.IsJson(text) && !NetUtility.IsXml(text))
			{
				text = Encoding.UTF8.GetString(NetUtility.Zip((byte[])request, CompressionMode.Decompress));
			}
		}

		return (ServerAction)(NetUtility.IsXml(text) ? SerializeUtility.XmlStr2Obj(text, requestType) : SerializeUtility.JsonStr2Obj(text, requestType));
	}
}
