// The area bucket's local server: serves data/bucket over HTTP on the settings' address (GET with a byte range, and HEAD, with S3's ETag).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;

namespace Host
{
	/// <summary>
	/// Stands for S3 at the settings' address (SampleArea.ServiceURL), or at a free port when that one is taken (Url; the
	/// host gives the app that address): a key BUCKET/PATH is the file data/bucket/BUCKET/PATH (the signed query is not checked).
	/// </summary>
	public static class Bucket
	{
		static HttpListener listener;

		/// <summary>The address served, null before Start.</summary>
		public static string Url;

		/// <summary>The address tried first, the settings' (the tests clear it: they take a free port).</summary>
		public static string Preferred = SampleArea.ServiceURL;

		public static void Start(string folder)
		{
			// A second start (another run in the same process) replaces the first server.
			if (listener != null) listener.Close();
			Url = null;
			foreach (string url in new[] { Preferred, "http://127.0.0.1:" + FreePort() })
			{
				if (url == null) continue;
				listener = new HttpListener();
				listener.Prefixes.Add(url + "/");
				try
				{
					listener.Start();
					Url = url;
					break;
				}
				catch (HttpListenerException e)
				{
					Scenes.Log("bucket: " + url + " is taken (" + e.Message + ")");
				}
			}
			if (Url == null) return;
			Scenes.Log("bucket: serving " + folder + " at " + Url);
			new Thread(() => Serve(Path.GetFullPath(folder))) { IsBackground = true, Name = "Bucket" }.Start();
		}

		static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		static void Serve(string folder)
		{
			while (listener.IsListening)
			{
				HttpListenerContext c;
				try { c = listener.GetContext(); }
				catch (Exception) { return; }
				string file = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/')));
				if (!file.StartsWith(folder) || !File.Exists(file))
				{
					c.Response.StatusCode = 404;
					c.Response.Close();
					continue;
				}
				byte[] bytes = File.ReadAllBytes(file);
				// A resumed download asks for the rest of the file ("bytes=N-").
				string range = c.Request.Headers["Range"];
				int offset = range != null && range.StartsWith("bytes=") ? int.Parse(range.Substring(6).Split('-')[0]) : 0;
				if (range != null) c.Response.StatusCode = 206;
				c.Response.ContentLength64 = bytes.Length - offset;
				c.Response.AddHeader("ETag", "\"" + Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant() + "\"");
				c.Response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(file).ToString("R"));
				try
				{
					if (c.Request.HttpMethod != "HEAD") c.Response.OutputStream.Write(bytes, offset, bytes.Length - offset);
					c.Response.Close();
				}
				catch (Exception) { }
			}
		}
	}
}
