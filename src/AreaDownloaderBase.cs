/*
 * Abstract base for area downloader components. It holds switches kept across runs and the
 * per-area Result type that coroutines fill in. persistenDataPath is stored in PlayerPrefs, and
 * the other switches in UserSettings with false defaults.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using Parse;
using Fabric;
using AssemblyCSharp;

public abstract class AreaDownloaderBase : MonoBehaviour
{
	public static Action<int> exitAction;
	
	const string kPP_closeUnity = "AreaDownloaderBase.closeUnity";
	const string kPP_onlyDownload = "AreaDownloaderBase.onlyDownload";
	const string kPP_persistenDataPath = "AreaDownloaderBase.persistenDataPath";
	const string kPP_isStreaming = "AreaDownloaderBase.isStreaming";
	const string kPP_useExitCallback = "AreaDownloaderBase.useExitCallback";
	
	public static bool closeUnity
	{
		get { return UserSettings.LoadBool(kPP_closeUnity, false); }
		set { UserSettings.SaveBool(kPP_closeUnity, value); }
	}
	
	public static bool onlyDownload
	{
		get { return UserSettings.LoadBool(kPP_onlyDownload, false); }
		set { UserSettings.SaveBool(kPP_onlyDownload, value); }
	}

	public static string persistenDataPath
	{
		get { return PlayerPrefs.GetString(kPP_persistenDataPath, string.Empty); }
		set { PlayerPrefs.SetString(kPP_persistenDataPath, value); }
	}
	
	public static bool isStreaming
	{
		get { return UserSettings.LoadBool(kPP_isStreaming, false); }
		set { UserSettings.SaveBool(kPP_isStreaming, value); }
	}

	public static bool UseExitCallback
	{
		get { return UserSettings.LoadBool(kPP_useExitCallback, false); }
		set { UserSettings.SaveBool(kPP_useExitCallback, value); }
	}

	/// <summary>
	/// Clears three switches; isStreaming and UseExitCallback keep their stored values.
	/// </summary>
	protected static void ResetSettings()
	{
		closeUnity = false;
		onlyDownload = false;
		persistenDataPath = string.Empty;
	}

	public class Result
	{
		/// <summary>
		/// Declaration order matters: results are sorted by these values, with Timeout first and
		/// Success last. New results start as Unknown.
		/// </summary>
		public enum Status
		{
			Timeout,
			Unknown,
			Failed,
			Success
		}

		public FPArea area;

		// instance of this class is intended to be shared between
		// coroutines so leave fields public for simplicity
		public Result.Status downloadStatus = Result.Status.Unknown;
		public DataDownloader.Result downloadResult;
		public System.Exception downloadException = null;
		public Result.Status launchStatus = Result.Status.Unknown;

		public string publishError;

		/// <summary>
		/// Collects errors raised during launch. Any entry makes a full-load test fail even when
		/// launchStatus is Success.
		/// </summary>
		public List<string> lauchErrors = new List<string>();

		/// <summary>
		/// True only for Success; Timeout, Unknown and Failed all count as not downloaded.
		/// </summary>
		public bool downloaded
		{
			get { return this.downloadStatus == Status.Success; }
		}

		public bool launched
		{
			get { return this.launchStatus == Status.Success; }
		}
	}
}
