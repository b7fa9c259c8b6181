// Stand-in for the game's server (not rebuilt): an HTTP server on loopback only that hands each request (?at=<action>, the "data" form field, the query) to the answer its user supplies.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using UnityEngine;

/// <summary>
/// Listens on a loopback address; each request is answered in this object's Update (the main thread,
/// as the game's own code runs) by the answer callback, whose text is the response body. A callback
/// that throws answers 500. Stops listening when destroyed.
/// </summary>
public class LocalGameServer : MonoBehaviour
{
	public class Request
	{
		/// <summary>The action type's name, from "?at=".</summary>
		public string Action;
		/// <summary>The "data" form field.</summary>
		public string Data;
		/// <summary>Every query field (the signed worker's "hash" among them).</summary>
		public NameValueCollection Query;
	}

	public Func<Request, string> answer;

	public string Address { get; private set; }

	HttpListener listener;
	readonly ConcurrentQueue<HttpListenerContext> received = new ConcurrentQueue<HttpListenerContext>();

	/// <summary>
	/// Listens at the address (loopback only, ending with '/'); with none, at a free loopback port.
	/// </summary>
	public void Listen(string address = null)
	{
		if (address == null)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
		}
		if (!new Uri(address).IsLoopback) throw new ArgumentException("The stand-in server listens on loopback only: " + address);
		listener = new HttpListener();
		listener.Prefixes.Add(address);
		listener.Start();
		Address = address;
		HttpListener own = listener;
		new Thread(() =>
		{
			try { while (own.IsListening) received.Enqueue(own.GetContext()); }
			catch (Exception) { }
		}) { IsBackground = true }.Start();
	}

	void Update()
	{
		HttpListenerContext context;
		while (received.TryDequeue(out context)) Respond(context);
	}

	void Respond(HttpListenerContext context)
	{
		int status = 200;
		string body;
		try
		{
			string form = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			var request = new Request
			{
				Action = context.Request.QueryString["at"],
				Data = HttpUtility.ParseQueryString(form)["data"],
				Query = context.Request.QueryString,
			};
			body = answer(request);
		}
		catch (Exception e)
		{
			status = 500;
			body = e.Message;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
		context.Response.StatusCode = status;
		context.Response.ContentType = "text/plain; charset=utf-8";
		context.Response.ContentLength64 = bytes.Length;
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}

	void OnDestroy()
	{
		if (listener != null)
		{
			listener.Close();
			listener = null;
		}
	}
}
