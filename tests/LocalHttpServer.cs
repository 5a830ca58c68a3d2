// A small HTTP/1.1 server on 127.0.0.1 for the tests: answers each request with what the test's handler returns.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Serves on a free local port until disposed. The handler gets the method, the path with its query
/// and the body, and gives back status, JSON body and extra headers. Requests are recorded.
/// </summary>
public sealed class LocalHttpServer : IDisposable
{
	public delegate int Handler(string method, string pathAndQuery, string body, out string json, IDictionary<string, string> headers);

	readonly HttpListener listener = new HttpListener();
	readonly Handler handler;
	readonly Thread thread;
	public readonly string Address;
	public readonly List<string> Requests = new List<string>();

	public LocalHttpServer(Handler handler)
	{
		this.handler = handler;
		Address = "http://127.0.0.1:" + Host.Bucket.FreePort() + "/";
		listener.Prefixes.Add(Address);
		listener.Start();
		thread = new Thread(Serve) { IsBackground = true };
		thread.Start();
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (Exception) { return; }
			string body;
			using (var reader = new System.IO.StreamReader(context.Request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			string pathAndQuery = context.Request.Url.PathAndQuery;
			lock (Requests) Requests.Add(context.Request.HttpMethod + " " + pathAndQuery);
			var headers = new Dictionary<string, string>();
			string json;
			int status = handler(context.Request.HttpMethod, pathAndQuery, body, out json, headers);
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			foreach (var h in headers) context.Response.Headers[h.Key] = h.Value;
			byte[] bytes = Encoding.UTF8.GetBytes(json ?? string.Empty);
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	public void Dispose()
	{
		listener.Close();
	}
}
