// moto's S3 server from the machine's Python on a free local port: the bucket of runs that list, delete and put objects.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace Host
{
	/// <summary>Starts `python3 -m moto.server` on 127.0.0.1 and returns once it answers; Dispose stops it.</summary>
	public sealed class Moto : IDisposable
	{
		readonly Process process;
		public readonly string Url = "http://127.0.0.1:" + Bucket.FreePort();

		public Moto()
		{
			process = Process.Start(new ProcessStartInfo("python3", "-m moto.server -H 127.0.0.1 -p " + Url.Substring(Url.LastIndexOf(':') + 1))
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			});
			process.OutputDataReceived += (s, e) => { };
			process.ErrorDataReceived += (s, e) => { };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			using (var http = new HttpClient())
			{
				for (int i = 0; ; i++)
				{
					try { http.GetAsync(Url + "/").Result.Dispose(); break; }
					catch (AggregateException) when (i < 100) { Thread.Sleep(100); }
				}
			}
		}

		public void CreateBucket(string name)
		{
			Put(name, new byte[0]);
		}

		/// <summary>Puts an object (BUCKET/KEY) or, for a bucket's name alone, makes the bucket.</summary>
		public void Put(string path, byte[] bytes)
		{
			using (var http = new HttpClient())
				http.PutAsync(Url + "/" + path, new ByteArrayContent(bytes)).Result.EnsureSuccessStatusCode();
		}

		/// <summary>Fills the server with the buckets of a folder (each subfolder a bucket, its files the objects).</summary>
		public void Fill(string folder)
		{
			foreach (string bucket in Directory.GetDirectories(folder))
			{
				CreateBucket(Path.GetFileName(bucket));
				foreach (string file in Directory.GetFiles(bucket, "*", SearchOption.AllDirectories))
					Put(Path.GetFileName(bucket) + "/" + Path.GetRelativePath(bucket, file).Replace('\\', '/'), File.ReadAllBytes(file));
			}
		}

		public void Dispose()
		{
			if (!process.HasExited) process.Kill();
			process.WaitForExit();
			process.Dispose();
		}
	}
}
