using System;
using System.Collections;
using System.IO;
using System.Net.Security;
using System.Text;
using System.Threading;

namespace HTTP
{
	public class Request : BaseHTTP
	{
		public string method = "GET";
		public Uri uri;
		public Headers headers = new Headers ();
		public byte[] bytes;
		public Response response;
		/// <summary>
		/// Set when the exchange failed before a whole response was read (no connection, broken
		/// stream, malformed answer); response is then null.
		/// </summary>
		public Exception exception;

		volatile bool done;

		public Request (string method, string uri)
		{
			this.method = method;
			this.uri = new Uri (uri);
		}

		public Request (string method, string uri, byte[] bytes) : this (method, uri)
		{
			this.bytes = bytes;
		}

		public bool isDone {
			get { return done; }
		}

		/// <summary>
		/// Starts the exchange on a worker thread and waits, one frame at a time, until it is over.
		/// Meant to be yielded in a coroutine; redirects are not followed (the caller sees them).
		/// </summary>
		public IEnumerator Send ()
		{
			done = false;
			response = null;
			exception = null;

			Thread thread = new Thread (Run);
			thread.IsBackground = true;
			thread.Start ();

			while (!done) {
				yield return null;
			}
		}

		void Run ()
		{
			try {
				using (HttpConnection connection = Connect ()) {
					BinaryWriter writer = new BinaryWriter (connection.stream);
					Write (writer);
					writer.Flush ();

					Response answer = new Response ();
					answer.ReadFromStream (connection.stream, method == "HEAD");
					response = answer;
				}
			} catch (Exception e) {
				exception = e;
			} finally {
				done = true;
			}
		}

		HttpConnection Connect ()
		{
			HttpConnection connection = new HttpConnection ();
			connection.host = uri.Host;
			connection.port = uri.Port;
			connection.Connect ();

			Stream stream = connection.client.GetStream ();
			if (uri.Scheme == Uri.UriSchemeHttps) {
				SslStream ssl = new SslStream (stream, false);
				ssl.AuthenticateAsClient (uri.Host);
				stream = ssl;
			}
			connection.stream = stream;
			return connection;
		}

		/// <summary>
		/// Writes the request line, the headers (Host, Content-Length and Connection: close are
		/// added when missing) and the body.
		/// </summary>
		void Write (BinaryWriter stream)
		{
			if (!headers.Contains ("Host")) {
				headers.Set ("Host", uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port);
			}
			if (bytes != null) {
				headers.Set ("Content-Length", bytes.Length.ToString ());
			}
			if (!headers.Contains ("Connection")) {
				headers.Set ("Connection", "close");
			}

			stream.Write (Encoding.ASCII.GetBytes (method.ToUpper () + " " + uri.PathAndQuery + " HTTP/1.1\r\n"));
			headers.Write (stream);
			stream.Write (Encoding.ASCII.GetBytes ("\r\n"));
			if (bytes != null) {
				stream.Write (bytes);
			}
		}
	}
}
