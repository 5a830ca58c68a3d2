using System;
using System.IO;
using System.Text;

namespace HTTP
{
	public class Response : BaseHTTP
	{
		public string protocol;
		public int status;
		public string message;
		public Headers headers = new Headers ();
		public byte[] bytes;

		public Response ()
		{
		}

		/// <summary>
		/// The body decoded as UTF-8; null when there is no body.
		/// </summary>
		public string Text {
			get {
				return bytes == null ? null : Encoding.UTF8.GetString (bytes);
			}
		}

		/// <summary>
		/// Reads one response: a chunked body, a body of Content-Length bytes, or everything up to
		/// the end of the stream. HEAD answers and 1xx/204/304 statuses have no body.
		/// </summary>
		public void ReadFromStream (Stream stream, bool isHead)
		{
			string line = ReadLine (stream);
			if (line == null) {
				throw new HTTPException ("Connection closed before a status line");
			}
			string[] parts = line.Split (new char[] {' '}, 3);
			if (parts.Length < 2 || !parts[0].StartsWith ("HTTP/") || !int.TryParse (parts[1], out status)) {
				throw new HTTPException ("Bad status line: " + line);
			}
			protocol = parts[0];
			message = parts.Length > 2 ? parts[2] : string.Empty;

			while (true) {
				line = ReadLine (stream);
				if (string.IsNullOrEmpty (line)) {
					break;
				}
				int colon = line.IndexOf (':');
				if (colon > 0) {
					headers.Add (line.Substring (0, colon).Trim (), line.Substring (colon + 1).Trim ());
				}
			}

			if (isHead || status / 100 == 1 || status == 204 || status == 304) {
				bytes = new byte[0];
				return;
			}

			MemoryStream body = new MemoryStream ();
			if (headers.Get ("Transfer-Encoding").ToLower ().Contains ("chunked")) {
				while (true) {
					line = ReadLine (stream);
					if (line == null) {
						throw new HTTPException ("Connection closed inside a chunked body");
					}
					int semicolon = line.IndexOf (';');
					int size = Convert.ToInt32 ((semicolon >= 0 ? line.Substring (0, semicolon) : line).Trim (), 16);
					if (size == 0) {
						// Trailer lines up to the blank line that ends the message.
						while (!string.IsNullOrEmpty (ReadLine (stream))) {
						}
						break;
					}
					Copy (stream, body, size);
					ReadLine (stream);
				}
			} else if (headers.Contains ("Content-Length")) {
				Copy (stream, body, int.Parse (headers.Get ("Content-Length")));
			} else {
				stream.CopyTo (body);
			}
			bytes = body.ToArray ();
		}

		static void Copy (Stream from, Stream to, int count)
		{
			byte[] buffer = new byte[8192];
			while (count > 0) {
				int read = from.Read (buffer, 0, Math.Min (buffer.Length, count));
				if (read <= 0) {
					throw new HTTPException ("Connection closed " + count + " bytes before the end of the body");
				}
				to.Write (buffer, 0, read);
				count -= read;
			}
		}

		/// <summary>
		/// One line without its CR LF, or null at the end of the stream.
		/// </summary>
		static string ReadLine (Stream stream)
		{
			StringBuilder line = new StringBuilder ();
			while (true) {
				int b = stream.ReadByte ();
				if (b < 0) {
					return line.Length == 0 ? null : line.ToString ();
				}
				if (b == '\n') {
					return line.ToString ().TrimEnd ('\r');
				}
				line.Append ((char)b);
			}
		}
	}
}
