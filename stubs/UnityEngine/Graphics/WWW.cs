// Stand-in for the Unity engine: WWW, requests over HttpClient (http, https) and file:// reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
	/// <summary>A download started by the constructor and run on a background task. A coroutine yields it
	/// until isDone. As in Unity: an HTTP error status gives error ("404 Not Found") and keeps the body;
	/// response header names are upper-case, with "STATUS" holding the status line.</summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_client = new HttpClient();

		readonly string _url;
		readonly CancellationTokenSource _cts = new CancellationTokenSource();
		volatile bool _done;
		byte[] _bytes = new byte[0];
		string _error;
		Dictionary<string, string> _headers = NewHeaders();
		long _received;
		long _expected = -1;
		string _text;
		Texture2D _texture;
		AssetBundle _bundle;
		bool _bundleTaken;

		public WWW(string url) : this(url, null, (Dictionary<string, string>)null)
		{
		}

		/// <summary>A POST when postData is given, else a GET; headers go with the request.</summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			_url = url;
			Dictionary<string, string> h = headers == null ? null : new Dictionary<string, string>(headers);
			Task.Run(() => Run(url, postData, h));
		}

		public override bool keepWaiting { get { return !_done; } }
		public string url { get { return _url; } }

		/// <summary>Null when the request succeeded (or has not finished).</summary>
		public string error { get { return _done ? _error : null; } }

		/// <summary>The body; empty until done.</summary>
		public byte[] bytes { get { return _done ? _bytes : new byte[0]; } }
		public string text
		{
			get
			{
				if (!_done)
					return string.Empty;
				if (_text == null)
					_text = Decode(_bytes);
				return _text;
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return _done ? _headers : NewHeaders(); }
		}

		/// <summary>A new texture from the downloaded PNG or JPEG (its size read from the header).</summary>
		public Texture2D texture
		{
			get
			{
				if (!_done)
					return null;
				if (_texture == null)
				{
					_texture = new Texture2D(2, 2);
					_texture.LoadImage(_bytes);
				}
				return _texture;
			}
		}

		/// <summary>The bundle of the downloaded file (see AssetBundle.Register); null on error.</summary>
		public AssetBundle assetBundle
		{
			get
			{
				if (!_done || _error != null)
					return null;
				if (!_bundleTaken)
				{
					_bundleTaken = true;
					_bundle = AssetBundle.LoadFromMemory(_bytes);
				}
				return _bundle;
			}
		}

		public void Dispose()
		{
			if (!_done)
				_cts.Cancel();
		}

		public static string EscapeURL(string s)
		{
			return EscapeURL(s, Encoding.UTF8);
		}

		/// <summary>Form encoding: spaces become '+', other reserved characters %xx.</summary>
		public static string EscapeURL(string s, Encoding e)
		{
			if (s == null)
				return null;
			return HttpUtility.UrlEncode(s, e);
		}

		// ---- the request ----

		async Task Run(string url, byte[] postData, Dictionary<string, string> headers)
		{
			byte[] body = new byte[0];
			string error = null;
			Dictionary<string, string> responseHeaders = NewHeaders();
			try
			{
				if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = FilePath(url);
					if (!File.Exists(path))
						error = "Couldn't open file " + path;
					else
						body = await ReadFile(path);
				}
				else
				{
					Uri uri;
					if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
						error = "<url> malformed";
					else
						body = await Http(uri, postData, headers, responseHeaders, e => error = e);
				}
			}
			catch (OperationCanceledException)
			{
				error = "Aborted";
			}
			catch (Exception ex)
			{
				HttpRequestException hre = ex as HttpRequestException;
				error = hre != null && hre.InnerException != null ? hre.InnerException.Message : ex.Message;
			}
			_bytes = body;
			_error = error;
			_headers = responseHeaders;
			AssetBundle.NoteSource(body, url);
			_done = true;
		}

		async Task<byte[]> Http(Uri uri, byte[] postData, Dictionary<string, string> headers, Dictionary<string, string> responseHeaders, Action<string> setError)
		{
			HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
			req.Version = new Version(1, 1);
			if (postData != null)
			{
				req.Content = new ByteArrayContent(postData);
				req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
			}
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> h in headers)
				{
					if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
					{
						if (req.Content != null)
						{
							req.Content.Headers.Remove(h.Key);
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
					else
						req.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			}
			using (HttpResponseMessage resp = await s_client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, _cts.Token))
			{
				string reason = string.IsNullOrEmpty(resp.ReasonPhrase) ? resp.StatusCode.ToString() : resp.ReasonPhrase;
				int code = (int)resp.StatusCode;
				responseHeaders["STATUS"] = "HTTP/" + resp.Version.Major + "." + resp.Version.Minor + " " + code + " " + reason;
				foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers)
					responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
				foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers)
					responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
				if (code >= 400)
					setError(code + " " + reason);
				long? len = resp.Content.Headers.ContentLength;
				if (len.HasValue)
					Interlocked.Exchange(ref _expected, len.Value);
				using (Stream s = await resp.Content.ReadAsStreamAsync(_cts.Token))
					return await Drain(s);
			}
		}

		async Task<byte[]> ReadFile(string path)
		{
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 81920, true))
			{
				Interlocked.Exchange(ref _expected, fs.Length);
				return await Drain(fs);
			}
		}

		async Task<byte[]> Drain(Stream s)
		{
			MemoryStream ms = new MemoryStream();
			byte[] buf = new byte[81920];
			int n;
			while ((n = await s.ReadAsync(buf, 0, buf.Length, _cts.Token)) > 0)
			{
				ms.Write(buf, 0, n);
				Interlocked.Add(ref _received, n);
			}
			return ms.ToArray();
		}

		/// <summary>The path after "file://", unescaped ("file:///a/b" is /a/b; "file://a/b" is the relative a/b).</summary>
		static string FilePath(string url)
		{
			string p = url.Substring("file://".Length);
			int q = p.IndexOf('?');
			if (q >= 0)
				p = p.Substring(0, q);
			p = Uri.UnescapeDataString(p);
			if (p.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase))
				p = p.Substring("localhost".Length);
			// "/C:/x" on Windows.
			if (p.Length > 2 && p[0] == '/' && p[2] == ':' && Path.DirectorySeparatorChar == '\\')
				p = p.Substring(1);
			return p;
		}

		static string Decode(byte[] b)
		{
			int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
			return Encoding.UTF8.GetString(b, skip, b.Length - skip);
		}

		static Dictionary<string, string> NewHeaders()
		{
			return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}
	}
}
