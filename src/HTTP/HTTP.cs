/*
 * Provides an HTTP error type, a multi-valued header collection and a bare TCP connection holder.
 * Headers maps each name to a list of values. Every lookup and setter goes through GetAll, so
 * names match case-insensitively. Write emits each value as a "name: value" line ended by CR LF
 * into a BinaryWriter. HttpConnection needs host and port assigned before Connect opens its
 * TcpClient.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace HTTP
{
	public class HTTPException : Exception
	{
		public HTTPException (string message) : 
			base (message)
		{
		}
	}

	public class BaseHTTP
	{   
		public BaseHTTP ()
		{
		}
	}

	public class Headers
	{          
		static byte[] EOL = new byte[] {13,10};

		Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>();

		public Headers ()
		{
		}

		public void Add (string name, string value)
		{
			GetAll (name).Add (value);
		}

		public string Get (string name)
		{
			List<string> values = GetAll (name);     

			if (values.Count == 0) {
				return string.Empty;
			} else {
				return values[0];
			}
		}

		public bool Contains (string name)
		{
			List<string> values = GetAll (name);

			return values.Count > 0;
		}

		/// <summary>
		/// Finds the list by a linear scan of lowercased keys, so "Content-Type" and "content-type"
		/// share one list. On a miss it stores and returns a new empty list, so even Get or
		/// Contains on an absent name leaves an empty entry; Write skips that entry because it has
		/// no values.
		/// </summary>
		public List<string> GetAll (string name)
		{
			// We should do case insensitive search
			foreach (string key in headers.Keys) {
				if (name.ToLower () == key.ToLower ()) {
					return headers [key];
				}
			}

			List<string> values = new List<string> ();            
			headers.Add (name, values);         
			return values;
		}

		public void Set (string name, string value)
		{
			List<string> values = GetAll (name);
			// Replaces the values in the existing list, so the key keeps the spelling it was first
			// added with.
			values.Clear ();         
			values.Add (value);
		}

		public void Pop (string name)
		{
			foreach (string key in headers.Keys) {
				if (name.ToLower () == key.ToLower ()) {
					// Returning right after Remove keeps the foreach from going on over the
					// changed key collection.
					headers.Remove (key);
					return;
				}
			}
		}

		public void Write (BinaryWriter stream)
		{
			foreach (string key in headers.Keys) {
				foreach (string value in headers[key]) {
					stream.Write (Encoding.UTF8.GetBytes (key + ": " + value));
					stream.Write (EOL);
				}
			}
		}

		public List<string> Keys
		{
			get {
				return headers.Keys.ToList ();
			}
		}

		public void Clear ()
		{
			headers.Clear ();
		}

		public override string ToString ()
		{
			string res = "[Headers";

			foreach (string key in Keys) {
				res += " " + key + ":" + string.Join (", ", GetAll (key).ToArray ());
			}

			res += "]";
			return res;
		}
	}

	public class HttpConnection : IDisposable
	{
		public string host;
		public int port;
		public TcpClient client;
		public Stream stream;

		public HttpConnection ()
		{            
		}
		

		public void Connect ()
		{
			client = new TcpClient ();
			client.Connect (host, port);
		}
		
		public void Dispose ()
		{
			stream.Dispose ();
		}
	}
}
