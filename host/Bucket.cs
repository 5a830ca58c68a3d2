// The area bucket's local server: serves data/bucket over HTTP on the settings' address (GET with byte ranges, HEAD, S3's ETag).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using AssemblyCSharp;

namespace Host
{
	/// <summary>
	/// Stands for S3 at the settings' address (SampleArea.ServiceURL), or at a free port when that one is taken (Url; the
	/// host gives the app that address): a key BUCKET/PATH is the file data/bucket/BUCKET/PATH (the signed query is not checked),
	/// or the sample's file that FileOf maps it to.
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

		/// <summary>A port on 127.0.0.1 that nothing listens on.</summary>
		public static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// The file of a key. data/bucket holds the sample once, under the Ski app's folder (Data/Ski/); it is served under
		/// every app type's folder (Data/TYPE/) too, and under the single-area apps' own area (TordeLor's France/Pellatia,
		/// Torlelin's USA/TorlelinClub, as their dynamic info names it).
		/// </summary>
		static string FileOf(string folder, string key)
		{
			string file = Path.GetFullPath(Path.Combine(folder, key.TrimStart('/')));
			if (File.Exists(file)) return file;
			foreach (ApplicationType app in Enum.GetValues(typeof(ApplicationType)))
				key = key.Replace("/Data/" + app + "/", "/Data/Ski/");
			var singleAreaApps = new CurrentApplicationInfo.SingleAreaApplicationDynamicInfo[] { new TordelorDynamicInfo(), new TorlelinDynamicInfo() };
			foreach (var app in singleAreaApps)
			{
				// The area's folder, and its main image (AREA.jpg).
				FPArea area = app.SetupSelectedArea(out bool alwaysCheckForUpdate);
				key = key.Replace("/" + area.Country + "/" + area.Name + "/", "/" + SampleArea.Country + "/" + SampleArea.Area + "/").Replace("/" + area.Name + ".", "/" + SampleArea.Area + ".");
			}
			return Path.GetFullPath(Path.Combine(folder, key.TrimStart('/')));
		}

		static void Serve(string folder)
		{
			while (listener.IsListening)
			{
				HttpListenerContext c;
				try { c = listener.GetContext(); }
				catch (Exception) { return; }
				string file = FileOf(folder, Uri.UnescapeDataString(c.Request.Url.AbsolutePath));
				if (!file.StartsWith(folder) || !File.Exists(file))
				{
					c.Response.StatusCode = 404;
					c.Response.Close();
					continue;
				}
				byte[] bytes = File.ReadAllBytes(file);
				long from = 0, to = bytes.Length - 1;
				// A resumed download asks for the rest of the file ("bytes=N-", or "bytes=N-M"): 206 with those bytes, as S3
				// answers; 416 past the end.
				string range = c.Request.Headers["Range"];
				if (range != null && range.StartsWith("bytes="))
				{
					string[] ends = range.Substring(6).Split('-');
					from = long.Parse(ends[0]);
					if (ends[1] != "") to = Math.Min(to, long.Parse(ends[1]));
					if (from > to)
					{
						c.Response.StatusCode = 416;
						c.Response.AddHeader("Content-Range", "bytes */" + bytes.Length);
						c.Response.Close();
						continue;
					}
					c.Response.StatusCode = 206;
					c.Response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + bytes.Length);
				}
				c.Response.ContentLength64 = to + 1 - from;
				c.Response.AddHeader("ETag", "\"" + Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant() + "\"");
				c.Response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(file).ToString("R"));
				try
				{
					if (c.Request.HttpMethod != "HEAD") c.Response.OutputStream.Write(bytes, (int)from, (int)(to + 1 - from));
					c.Response.Close();
				}
				catch (Exception) { }
			}
		}
	}
}
