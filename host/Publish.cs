// The digitiser's batch publish (--publish): the editor's batch job, started once the map is open, against a local bucket.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Amazon.S3.Model;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Runs ObjectDigitiser.SaveDataToDiskAndUploadToAmazonInBatchMode as Unity's batch mode runs an editor job
	/// (Application.isEditor and isBatchMode): once the map is open it logs in to Atlas with the --publish account on
	/// the staging servers (--atlas), loads the map's objects from Atlas, saves them to disk and web JSON, fetches the
	/// info pages and uploads the zips; an error logged meanwhile is the job's error, which stops it between steps.
	/// The upload lists, deletes and puts objects, so the bucket of such a run is moto's S3 server (the machine's
	/// Python) filled from data/bucket. The run logs what the bucket holds under the area's source path afterwards
	/// (Uploaded) and quits, as a batch run does.
	/// </summary>
	public class Publish
	{
		/// <summary>The keys and sizes under the area's source path once the job has run.</summary>
		public static readonly List<string> Uploaded = new List<string>();
		static Publish s_Current;

		readonly string email, password;
		readonly string url;
		Moto moto;
		bool started;

		public static void Start(Options options)
		{
			options.Digitiser = true;
			Application.isEditor = Application.isBatchMode = true;
			if (s_Current != null) s_Current.Stop();
			Uploaded.Clear();
			s_Current = new Publish(options);
			Engine.FrameEnded += s_Current.Act;
		}

		Publish(Options options)
		{
			int colon = options.Publish.IndexOf(':');
			email = options.Publish.Substring(0, colon);
			password = options.Publish.Substring(colon + 1);
			moto = new Moto();
			url = moto.Url;
			AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
			string folder = Path.Combine(options.DataFolder, "bucket");
			moto.Fill(folder);
			Bucket.Url = url;
			Scenes.Log("publish: the bucket is moto's S3 server at " + url + ", filled from " + folder);
		}

		/// <summary>After each frame: starts the job on the digitiser once the map and its UI are loaded.</summary>
		void Act()
		{
			// A later start in the same process (a test's) serves another bucket: this run is over.
			if (Bucket.Url != url) Stop();
			if (started || Bucket.Url != url) return;
			var digitiser = ObjectDigitiser.Instance;
			if (digitiser == null || FMMapUIController.instance == null || SceneLoader.Instance.IsLaunchingScenes()) return;
			started = true;
			digitiser.StartCoroutine(Run(digitiser));
		}

		IEnumerator Run(ObjectDigitiser digitiser)
		{
			var success = new CoroutineResult<bool>();
			var error = new CoroutineResult<string>();
			Application.LogCallback log = (text, stack, type) =>
			{
				if ((type == LogType.Error || type == LogType.Exception) && error.val == null) error.val = text;
			};
			Application.logMessageReceived += log;
			Scenes.Log("publish: batch job started as " + email);
			yield return digitiser.StartCoroutine(digitiser.SaveDataToDiskAndUploadToAmazonInBatchMode(false, email, password, true, true, success, error));
			Application.logMessageReceived -= log;

			var settings = CurrentApplicationInfo.GetAmazonSettings();
			var listed = settings.CreateClient().ListObjectsV2Async(new ListObjectsV2Request
			{
				BucketName = settings.Bucket,
				Prefix = AssetManager.Instance.GetSelectedAreaFTPSourcePath(),
			}).Result;
			foreach (var o in listed.S3Objects ?? new List<S3Object>())
			{
				Uploaded.Add(o.Key + " (" + o.Size + " bytes)");
				Scenes.Log("publish: uploaded " + settings.Bucket + "/" + o.Key + " (" + o.Size + " bytes)");
			}
			Scenes.Log("publish: " + (success.val && error.val == null ? "done" : "failed: " + (error.val ?? "the upload failed")));
			Stop();
			Application.Quit();
		}

		void Stop()
		{
			Engine.FrameEnded -= Act;
			if (moto != null) moto.Dispose();
			moto = null;
		}
	}
}
