// The area bucket's local server: serves data/bucket over HTTP on the settings' address (GET and HEAD, with S3's ETag).
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

namespace Host
{
	/// <summary>
	/// Stands for S3 at SampleArea.ServiceURL: a key BUCKET/PATH is the file data/bucket/BUCKET/PATH (the signed query is
	/// not checked). If the port is taken (moto's server running there), that server answers instead.
	/// </summary>
	public static class Bucket
	{
		static HttpListener listener;

		public static void Start(string folder)
		{
			listener = new HttpListener();
			listener.Prefixes.Add(SampleArea.ServiceURL + "/");
			try
			{
				listener.Start();
			}
			catch (HttpListenerException e)
			{
				Scenes.Log("bucket: " + SampleArea.ServiceURL + " is taken (" + e.Message + "); the server there answers");
				return;
			}
			Scenes.Log("bucket: serving " + folder + " at " + SampleArea.ServiceURL);
			new Thread(() => Serve(Path.GetFullPath(folder))) { IsBackground = true, Name = "Bucket" }.Start();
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
				c.Response.ContentLength64 = bytes.Length;
				c.Response.AddHeader("ETag", "\"" + Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant() + "\"");
				c.Response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(file).ToString("R"));
				try
				{
					if (c.Request.HttpMethod != "HEAD") c.Response.OutputStream.Write(bytes, 0, bytes.Length);
					c.Response.Close();
				}
				catch (Exception) { }
			}
		}
	}
}
