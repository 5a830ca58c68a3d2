/*
 * Downloads an area's zip packages and image files to persistent storage and extracts the zips,
 * or, with header requests alone, estimates how much a download would take. Each public entry
 * point passes one Downloader strategy to DownloadFilesCo. That coroutine runs DownloadFunc on a
 * worker thread and polls Progress every frame. When the thread ends, it hands the shared result
 * fields to the strategy's DownloadComplete. On the worker, GetFiles builds the DownloadableFile
 * list, then DownloadFiles makes a header pass and, unless head-only, a download-and-extract pass,
 * with DownloadFile retrying failures. CancelDownload can be called from the main thread at any
 * time and reaches the worker through the abort flag, a thread interrupt and each file's
 * RemoteFile.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Debug = UnityEngine.Debug;
using AssemblyCSharp;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

public class DataDownloader
{
	/// <summary>
	/// Lifetime of each signed URL. URLs are signed again on every DownloadFile attempt, so each
	/// retry gets a fresh one.
	/// </summary>
	public const int kAmazonURLExpiryInMinutes = 360;

	/// <summary>
	/// Total attempts per file in DownloadFile: the first try plus up to nine retries.
	/// </summary>
	private const int kMaxRetries = 10;
	/// <summary>
	/// Consecutive failures allowed on one zip entry before extraction gives up. A successful entry
	/// resets the count.
	/// </summary>
	private const int kMaxExtractRetries = 5;

	public enum ConnectionType
	{
		HTTP,
		Amazon,
		LocalData
	}

	/// <summary>
	/// Fixed to Amazon, so while this returns Amazon the HTTP branch of GatherAreaFileList and the
	/// raw-URL path of UpdateURLs are not taken.
	/// </summary>
	static public ConnectionType kConnectionType {get{return ConnectionType.Amazon;}}

	public enum Result
	{
		Success,
		Cancelled,
		ErrorMissingFile,
		ErrorConnection,
		ErrorInvalidZip,
		ErrorDiskFull,
		ErrorLockedFiles,
		ErrorWritingFiles,
		ErrorGeneric
	}

	public delegate void DownloadComplete (float progress, Result result, Exception exception);
	/// <summary>
	/// downloadedSummer echoes the downloadSummer flag the download was started with.
	/// </summary>
	public delegate void DownloadAreaFilesComplete (float progress, Result result, Exception exception, bool downloadedSummer);

	public string amazonBucket = string.Empty;

	public string GetArea ()
	{
		return assetManager.SelectedArea;
	}

	private AmazonS3Signer amazonS3Helper;

	private AssetManager assetManager;

	/// <summary>
	/// Written by the worker thread and by CancelDownload. The Downloader strategies read it on the
	/// main thread once the worker has ended.
	/// </summary>
	private Result resultCode;
	private Exception resultException;
	/// <summary>
	/// Highest Progress seen by the polling loop. Callbacks receive it as it stands; it is not
	/// recomputed when the thread ends.
	/// </summary>
	private float resultProgress;

	/// <summary>
	/// Set on the worker from the strategy's GetFiles and cleared after the completion callback.
	/// Progress and CancelDownload read it from the main thread in between.
	/// </summary>
	private List<DownloadableFile> files;
	/// <summary>
	/// A non-null value marks a download in progress, and DownloadFilesCo refuses a second start
	/// while it is set.
	/// </summary>
	private Thread downloadThread;
	/// <summary>
	/// Shared abort flag, checked between files, between retries and between zip entries. It is
	/// reset at the start of each download.
	/// </summary>
	private RemoteFile.AbortDownload abortDownload = new RemoteFile.AbortDownload();
	private Downloader downloader;

	/// <summary>
	/// In Amazon mode, builds the URL signer from the settings and requires a non-empty bucket,
	/// throwing ArgumentException otherwise. In other modes both stay unset.
	/// </summary>
	public DataDownloader(AssetManager assetManager_, AmazonSettings amazonSettings)
	{
		assetManager = assetManager_;
		if (DataDownloader.kConnectionType == ConnectionType.Amazon)
		{
			amazonS3Helper = new AmazonS3Signer (amazonSettings.AccessKey, amazonSettings.SecretKey, amazonSettings.Region, amazonSettings.Accelerate, amazonSettings.ServiceURL);
			amazonBucket = amazonSettings.Bucket;
			if (string.IsNullOrEmpty (amazonBucket)) 
			{
				throw new ArgumentException ("amazonBucket is empty");
			}
		}
	}

	/// <summary>
	/// Success and Cancelled have no case, so they reach the default branch, which logs an error
	/// and returns null.
	/// </summary>
	public static string ErrorToString (Result error)
	{
		switch (error) 
		{
		case Result.ErrorConnection:
			{
				return "Error Connection";
			}
		case Result.ErrorDiskFull:
			{
				return "Error Disk Full";
			}
		case Result.ErrorGeneric:
			{
				return "Error Generic";
			}
		case Result.ErrorInvalidZip:
			{
				return "Error Invalid Zip";
			}
		case Result.ErrorLockedFiles:
			{
				return "Error Locked Files";
			}
		case Result.ErrorMissingFile:
			{
				return "Error Missing File";
			}
		case Result.ErrorWritingFiles:
			{
				return "Error Writing Files";
			}
		default:
			{
				Debug.LogError("Unkwnown error type: " + error);
				return null;
			}
		}
	}

	private void SetResult(Result code, Exception exception)
	{
		resultCode = code;
		resultException = exception;
	}

	/// <summary>
	/// Weights header requests at 1%, download at 89% and extraction at 10%, with download and
	/// unzip weighted by each file's remote size. Example: files of 100 and 300 bytes, both heads
	/// done, the first fully downloaded and unzipped, the second half downloaded, give 2/2*0.01 +
	/// (100+150)/400*0.89 + 100/400*0.10 = 0.59125.
	/// </summary>
	public float Progress
	{
		get
		{
			if (files == null)
				return 0;
			long totalSize = 0;
			double headProgress = 0;
			double downloadProgress = 0;
			double unzipProgress = 0;
			for (int i = 0; i < files.Count; ++i)
			{
				DownloadableFile file = files [i];
				if (file == null)
					continue;
				// A file whose header has not returned yet weighs zero in the byte-weighted parts.
				long fileSize = (file.GetMetaData () == null) ? 0 : file.GetMetaData ().size;
				totalSize += fileSize;
				headProgress += file.GetProgressHead ();
				downloadProgress += file.GetProgressDownload () * fileSize;
				unzipProgress += file.GetProgressUnzip () * fileSize;
			}
			// Keeps the division defined before any metadata has arrived.
			totalSize = Math.Max (totalSize, 1);
			return (float)(headProgress / files.Count * 0.01 + downloadProgress / totalSize * 0.89 + unzipProgress / totalSize * 0.10);
		}
	}

	public string GetCurrentAmazonBucket()
	{
		return amazonBucket;
	}

	/// <summary>
	/// Sets the abort flag, interrupts the worker so a retry sleep ends early, and cancels any
	/// in-flight RemoteFile before recording Cancelled. When the worker unwinds, its own catch
	/// blocks record Cancelled again.
	/// </summary>
	public void CancelDownload()
	{
		abortDownload.Abort();
		if (downloadThread != null)
			downloadThread.Interrupt ();
		if (files != null)
		{
			foreach (var file in files)
				file.Cancel();
		}
		SetResult (Result.Cancelled, null);
	}

	/// <summary>
	/// Coroutine form: it waits for the download, then copies the outcome into the three holders.
	/// </summary>
	public IEnumerator DownloadFiles(MonoBehaviour parent, bool downloadSummer, bool downloadStreamingBase, CoroutineResult<Result> result, CoroutineResult<Exception> exception, CoroutineResult<float> progress)
	{
		yield return parent.StartCoroutine (DownloadFilesCo (parent, new DownloaderOfAreaFiles(downloadSummer, downloadStreamingBase, 
			delegate (float progress_, Result result_, Exception exception_, bool downloadedSummer)
			{
			result.val = result_;
			exception.val = exception_;
			progress.val = progress_;
		})));
	}

	public void DownloadFiles(MonoBehaviour parent, bool downloadSummer, bool downloadStreamingBase, DownloadAreaFilesComplete downloadCompleteCallback)
	{
		parent.StartCoroutine (DownloadFilesCo (parent, new DownloaderOfAreaFiles(downloadSummer, downloadStreamingBase, downloadCompleteCallback)));
	}

	/// <summary>
	/// Fetches the selected area's single jpg into the data folder, without sleep prevention.
	/// </summary>
	public IEnumerator DownloadMainImage(MonoBehaviour parent, CoroutineResult<Result> result, CoroutineResult<Exception> exception)
	{
		yield return parent.StartCoroutine (DownloadFilesCo (parent, new DownloaderOfMainImage(result, exception)));
	}

	/// <summary>
	/// The two-argument DownloadableFile leaves unzipPath null, so the file is stored as fetched
	/// with no extraction.
	/// </summary>
	public void DownloadAdHocFile(MonoBehaviour parent, string remotePath, string localPath, DownloadComplete downloadCompleteCallback)
	{
		parent.StartCoroutine (DownloadFilesCo (parent, new DownloaderOfAdHocFile(downloadCompleteCallback, remotePath, localPath)));
	}

	/// <summary>
	/// Keeps per-file header results as parallel lists, where index i follows the file list order.
	/// CalculateDownloadSize turns them into totals.
	/// </summary>
	public class GetDownloadSizeResult
	{
		List<long> downloadSize;
		List<long> sizeOnDisk;
		List<long> packageSizeOnDisk;
		List<bool> zipExists;
		List<RemoteFile.MetaData> metaData;
		public bool hasModifications;
		public bool forceUpdate;
		public Result result;
		public Exception exception;

		public GetDownloadSizeResult()
		{ }

		/// <summary>
		/// On any result other than Success, the lists stay empty and both flags stay false.
		/// Otherwise a file counts as modified when its header reported a positive download size,
		/// and only modified files can set forceUpdate. zipTypes must be index-aligned with files.
		/// </summary>
		public void Init(Result result_, Exception exception_, List<DownloadableFile> files, List<BigMapResources.ZipType?> zipTypes)
		{
			result = result_;
			exception = exception_;
			downloadSize = new List<long>();
			sizeOnDisk = new List<long>();
			packageSizeOnDisk = new List<long>();
			zipExists = new List<bool>();
			metaData = new List<RemoteFile.MetaData>();
			hasModifications = false;
			forceUpdate = false;
			if (result != Result.Success)
				return;
			for (int i = 0; i < files.Count; ++i)
			{
				DownloadableFile file = files [i];
				long headDownloadSize = file.GetDownloadSize ();
				bool headHasModifications = (headDownloadSize > 0);
				downloadSize.Add (headDownloadSize);
				sizeOnDisk.Add (file.GetFileCleanupSize (false));
				packageSizeOnDisk.Add (file.GetFileCleanupSize (true));
				zipExists.Add (file.IsZip() && File.Exists (file.GetFilePath ()));
				metaData.Add (file.GetMetaData ());
				if (headHasModifications)
				{
					hasModifications = true;
					forceUpdate = forceUpdate || ForceUpdate (file.HasLocalFile (), file.GetLocalFileDataVersion (), zipTypes[i]);
				}
			}
		}

		/// <summary>
		/// An image file (null zip type) never forces an update, and a zip with no local copy
		/// always does. A local data version that differs from the app's two-part version forces
		/// one, except local 1.0 or 1.1 against remote 1.2. For example, local 1.1 against remote
		/// 1.3 returns true.
		/// </summary>
		static private bool ForceUpdate(bool hasLocalFile, string localFileDataVersion, BigMapResources.ZipType? zipType)
		{
			if (!zipType.HasValue)
				return false;
			if (!hasLocalFile)
				return true;
			string remoteDataVersion = CoreAssembly.DataVersion2Part;
			if (localFileDataVersion == remoteDataVersion)
				return false;
			if ((localFileDataVersion == "1.0" || localFileDataVersion == "1.1") && remoteDataVersion == "1.2")
				return false;
			return true;
		}

		/// <summary>
		/// The on-disk totals and the zip flag count every file. The other outputs count only files
		/// with metadata and a positive download size. requiredDiskSpace is their unzipped size
		/// minus what they occupy now: a package that unzips to 500 bytes and holds 200 today needs
		/// 300. The value can be negative.
		/// </summary>
		public void CalculateDownloadSize (out long remainingDownloadSize, out long requiredDiskSpace, out long biggestZipFileSize, out long totalCurrentSizeOnDisk, out long totalCurrentPackageSizeOnDisk, out bool anyZipRemaining)
		{
			remainingDownloadSize = 0;
			biggestZipFileSize = 0;
			totalCurrentSizeOnDisk = 0;
			totalCurrentPackageSizeOnDisk = 0;
			anyZipRemaining = false;
			long unzippedSize = 0;
			long unzippedSizeOnDisk = 0;
			for (int i = 0; i < metaData.Count; ++i)
			{
				totalCurrentSizeOnDisk += sizeOnDisk [i];
				totalCurrentPackageSizeOnDisk += packageSizeOnDisk [i];
				anyZipRemaining = anyZipRemaining || zipExists [i];
				if (metaData [i] == null || downloadSize[i] <= 0)
					continue;
				remainingDownloadSize += downloadSize [i];
				unzippedSize += metaData [i].unzippedSize;
				unzippedSizeOnDisk += sizeOnDisk [i];
				biggestZipFileSize = Math.Max (biggestZipFileSize, metaData [i].size);
			}
			requiredDiskSpace = unzippedSize - unzippedSizeOnDisk;
		}
	}

	/// <summary>
	/// Runs header requests only and fills result. The files themselves are not fetched, though the
	/// image list is.
	/// </summary>
	public IEnumerator GetDownloadSize (MonoBehaviour parent, bool downloadSummer, bool downloadStreamingBase, GetDownloadSizeResult result)
	{
		yield return parent.StartCoroutine (DownloadFilesCo (parent, new DownloadSizeEstimator(downloadSummer, downloadStreamingBase, result)));
	}

	private IEnumerator DownloadFilesCo(MonoBehaviour parent, Downloader downloader_)
	{
		// One instance runs one download at a time. A second call while the thread is alive
		// returns without calling any completion callback, and the running download keeps its own.
		if (downloadThread != null)
		{
			Debug.LogError ("Can not start second download on same instance!");
			yield break;
		}
		downloader = downloader_;
		// Keeps the player running while unfocused, so the polling loop and the callback still
		// run.
		Application.runInBackground = true;

		bool useSleepTimeout = downloader.UseSleepTimeout;
		// The handle is taken only for strategies that ask for it, and it is handed back through
		// ResumeSleep after the thread ends.
		SleepTimeoutController.Handle sleepTimeout = useSleepTimeout ? SleepTimeoutController.Instance.DisableSleep () : null;

		resultProgress = 0;
		abortDownload.Reset ();

		// All network and file work runs on this thread. The coroutine only polls it once per
		// frame. A cancel's interrupt can still land while a cancelled download logs, so it is
		// caught here as a cancel too rather than left to end the process.
		downloadThread = new Thread (() => { try { DownloadFunc (); } catch (ThreadInterruptedException) { SetResult (Result.Cancelled, null); } });
		downloadThread.Start ();
		while (downloadThread != null && downloadThread.IsAlive) 
		{
			// Mathf.Max keeps the reported value from moving backwards.
			resultProgress = Mathf.Max (resultProgress, Progress);
			yield return null;
		}

		if (useSleepTimeout)
			SleepTimeoutController.Instance.ResumeSleep (ref sleepTimeout);

		// Cleared before the callback, which reads files, resultCode and resultException; files is
		// dropped only afterwards.
		downloadThread = null;
		downloader.DownloadComplete (this);
		files = null;
	}

	/// <summary>
	/// Maps each way the worker can end onto resultCode. The three cancel exceptions become
	/// Cancelled, a DataDownloadException keeps its own code, and any other exception becomes
	/// ErrorGeneric.
	/// </summary>
	private void DownloadFunc()
	{
		try 
		{
			files = downloader.GetFiles (this);
			DownloadFiles (downloader.DownloadHeadOnly());
			SetResult (Result.Success, null);
		} 
		catch (ThreadAbortException e) 
		{
			Debug.LogWarning ("Download cancelled: " + e);
			SetResult (Result.Cancelled, null);
		} 
		catch (ThreadInterruptedException e) 
		{
			Debug.LogWarning ("Download cancelled: " + e);
			SetResult (Result.Cancelled, null);
		} 
		catch (RemoteFile.AbortDownloadException e) 
		{
			Debug.LogWarning ("Download cancelled: " + e);
			SetResult (Result.Cancelled, null);
		} 
		catch (RemoteFile.DataDownloadException e)
		{
			SetResult (e.ErrorCode, e);
		} 
		catch (Exception e) 
		{
			SetResult (Result.ErrorGeneric, e);
		}
	}

	/// <summary>
	/// GetFiles and DownloadHeadOnly run on the worker thread. DownloadComplete runs on the main
	/// thread after the worker has ended.
	/// </summary>
	private interface Downloader
	{
		bool UseSleepTimeout {get;}
		List<DownloadableFile> GetFiles(DataDownloader target);
		bool DownloadHeadOnly();
		void DownloadComplete(DataDownloader target);
	}

	/// <summary>
	/// Base for strategies that report progress, code and exception through a DownloadComplete
	/// delegate. It always does a full download, never head-only.
	/// </summary>
	private abstract class DownloaderOfFiles : Downloader
	{
		public bool UseSleepTimeout { get; private set; }
		private DataDownloader.DownloadComplete downloadCompleteCallback;

		public abstract List<DataDownloader.DownloadableFile> GetFiles(DataDownloader target);

		public DownloaderOfFiles(bool useSleepTimeout, DataDownloader.DownloadComplete downloadCompleteCallback_)
		{
			downloadCompleteCallback = downloadCompleteCallback_;
			UseSleepTimeout = useSleepTimeout;
		}

		public bool DownloadHeadOnly()
		{
			return false;
		}

		public void DownloadComplete(DataDownloader target)
		{
			downloadCompleteCallback (target.resultProgress, target.resultCode, target.resultException);
		}
	}

	/// <summary>
	/// Turns the four-argument area callback into the three-argument base one by capturing
	/// downloadSummer. The zip list is fixed at construction.
	/// </summary>
	private class DownloaderOfAreaFiles : DownloaderOfFiles
	{
		private bool downloadStreamingBase;
		private List<BigMapResources.ZipType> downloadZips;

		public DownloaderOfAreaFiles(bool downloadSummer, bool downloadStreamingBase_, DataDownloader.DownloadAreaFilesComplete downloadComplete_)
			: base(true, delegate(float progress, Result result, Exception exception) { downloadComplete_(progress, result, exception, downloadSummer); })
		{
			downloadStreamingBase = downloadStreamingBase_;
			downloadZips = GatherZipList (downloadSummer);
		}

		public override List<DataDownloader.DownloadableFile> GetFiles(DataDownloader target)
		{
			// Only the size estimator needs the zip types, so they are discarded here.
			List<BigMapResources.ZipType?> _;
			return target.GatherAreaFileList (downloadZips, downloadStreamingBase, out _);
		}
	}

	/// <summary>
	/// Writes the result code and exception into the holders; progress is not reported.
	/// </summary>
	private class DownloaderOfMainImage : Downloader
	{
		private CoroutineResult<Result> result;
		private CoroutineResult<Exception> exception;

		public DownloaderOfMainImage(CoroutineResult<Result> result_, CoroutineResult<Exception> exception_)
		{
			result = result_;
			exception = exception_;
		}

		public bool UseSleepTimeout { get { return false; } }

		public List<DataDownloader.DownloadableFile> GetFiles (DataDownloader target)
		{
			// Passed as the constructor's truncate prefix, the data path decides the local name.
			// The part of the remote path after it becomes the path under the persistent data
			// folder, and with a null unzip path the image is not handled as a zip.
			string truncatePath = target.assetManager.GetSelectedAreaFTPImagesPath() + "/";
			string unzipPath = target.assetManager.GetFTPDataPath () + "/";
			return new List<DataDownloader.DownloadableFile>
			{
				new DataDownloader.DownloadableFile(target.assetManager, truncatePath + target.assetManager.SelectedArea + ".jpg", unzipPath, null, null)
			};
		}

		public bool DownloadHeadOnly ()
		{
			return false;
		}

		public void DownloadComplete (DataDownloader target)
		{
			result.val = target.resultCode;
			exception.val = target.resultException;
		}
	}

	private class DownloaderOfAdHocFile : DownloaderOfFiles
	{
		private string remotePath, localPath;

		public DownloaderOfAdHocFile(DataDownloader.DownloadComplete downloadComplete_, string remotePath_, string localPath_)
			: base(false, downloadComplete_)
		{
			remotePath = remotePath_;
			localPath = localPath_;
		}

		public override List<DataDownloader.DownloadableFile> GetFiles (DataDownloader target)
		{
			return new List<DataDownloader.DownloadableFile>
			{
				new DataDownloader.DownloadableFile(remotePath, localPath)
			};
		}
	}

	/// <summary>
	/// Head-only strategy. It keeps the zip types from GetFiles so that Init can match them against
	/// target.files, which is still set when DownloadComplete runs.
	/// </summary>
	private class DownloadSizeEstimator : Downloader
	{
		private bool downloadStreamingBase;
		private List<BigMapResources.ZipType> downloadZips;
		GetDownloadSizeResult result;

		List<BigMapResources.ZipType?> zipTypes;
		public DownloadSizeEstimator(bool downloadSummer, bool downloadStreamingBase_, GetDownloadSizeResult result_)
		{
			downloadStreamingBase = downloadStreamingBase_;
			result = result_;
			downloadZips = GatherZipList (downloadSummer);
		}

		public bool UseSleepTimeout { get { return false; } }

		public List<DataDownloader.DownloadableFile> GetFiles (DataDownloader target)
		{
			return target.GatherAreaFileList (downloadZips, downloadStreamingBase, out zipTypes);
		}


		public bool DownloadHeadOnly ()
		{
			return true;
		}

		public void DownloadComplete (DataDownloader target)
		{
			result.Init (target.resultCode, target.resultException, target.files, zipTypes);
		}
	}

	/// <summary>
	/// Returns each ZipType enum value that IsZipUsed accepts, leaving out summer-only ones when
	/// downloadSummer is false.
	/// </summary>
	static List<BigMapResources.ZipType> GatherZipList(bool downloadSummer)
	{
		List<BigMapResources.ZipType> downloadZips = new List<BigMapResources.ZipType> ();
		foreach (BigMapResources.ZipType zipType in System.Enum.GetValues(typeof(BigMapResources.ZipType)))
		{
			if (!BigMapResources.IsZipUsed (zipType))
				continue;
			if (!downloadSummer && BigMapResources.OnlySummer(zipType))
				continue;
			downloadZips.Add (zipType);
		}
		return downloadZips;
	}

	public const string kZipMetaExtension = ".zipmeta";
	/// <summary>
	/// Relative to the persistent data path, so zip archives land in a TempZips folder beside it.
	/// </summary>
	public const string kTempZipsPath = "/../TempZips/";

	/// <summary>
	/// Builds one zip entry per requested type. It then downloads the area's ImageList.txt
	/// synchronously and adds one non-zip entry per non-empty line. zipTypes grows in step and
	/// holds null for images, so index i describes origFiles[i]. This runs on the worker, so an
	/// abort during the image-list fetch or between lines ends the whole download.
	/// </summary>
	private List<DownloadableFile> GatherAreaFileList(List<BigMapResources.ZipType> downloadZips, bool downloadStreamingBase, out List<BigMapResources.ZipType?> zipTypes)
	{
		string unzipPath = assetManager.GetSelectedAreaPersistentPath () + "/";

		List<DownloadableFile> origFiles = new List<DownloadableFile> ();

		zipTypes = new List<BigMapResources.ZipType?>();
		List<string> newFiles = new List<string> ();

		string truncatePath = null;
		foreach (BigMapResources.ZipType zipType in downloadZips)
		{
			// Platform-specific zips sit in a platform subfolder. When downloadStreamingBase is
			// set and the type has one, the StreamingBase archive takes the place of the full zip.
			string platformDir = BigMapResources.IsPlatformSpecificZip(zipType) ? AssetManager.GetPlatformDir () + "/" : string.Empty;
			if (downloadStreamingBase && BigMapResources.HasStreamingBase (zipType))
				newFiles.Add (string.Format ("{0}{1}StreamingBase.zip", platformDir, zipType.ToString ()));
			else
				newFiles.Add (string.Format ("{0}{1}.zip", platformDir, zipType.ToString ()));
			zipTypes.Add(zipType);
		}

		if (kConnectionType == ConnectionType.HTTP) 
		{
			for (int i = 0; i < newFiles.Count; ++i)
				newFiles [i] = "http://downloads.example/Projects/Tests/Data/Zips/France/Chamonix/" + newFiles[i];
			truncatePath = "Data/Zips/";
		} 
		else 
		{
			string ftpPath = assetManager.GetSelectedAreaFTPZipsPath () + "/";
			for (int i = 0; i < newFiles.Count; ++i)
				newFiles [i] = ftpPath + newFiles[i];
			// The remote zips root is the truncate prefix, so each local path keeps the area and
			// platform folders below it.
			truncatePath = assetManager.GetFTPZipsPath () + "/";
		}

		origFiles = new List<DownloadableFile>();
		for (int i = 0; i < newFiles.Count; ++i)
			origFiles.Add (new DownloadableFile (assetManager, newFiles[i], truncatePath, unzipPath, zipTypes[i].ToString()));

		{
			string ftpPath = assetManager.GetSelectedAreaFTPImagesPath () + "/";
			string dataFTPPath = assetManager.GetFTPDataPath() + "/";
			DownloadableFile getImageList = new DownloadableFile (assetManager, ftpPath + "ImageList.txt", dataFTPPath, null, null);
			// Uses the same retrying DownloadFile, so the image list is fetched even during
			// head-only estimation.
			DownloadFile (getImageList, false, "download image-list");
			string[] imageList = System.IO.File.ReadAllLines(getImageList.GetFilePath());
			foreach (string image in imageList) 
			{
				abortDownload.ThrowIfAborted ();
				if (string.IsNullOrEmpty (image))
					continue;
				origFiles.Add (new DownloadableFile (assetManager, ftpPath + image, dataFTPPath, null, null));
				zipTypes.Add (null);
			}
		}

		// something is wrong!
		if (origFiles.Count != zipTypes.Count) 
		{
			Debug.LogError ("Internal errror: result.Count (" + origFiles.Count + ") doesn't match with (" + zipTypes.Count + ")");
		}
		return origFiles;
	}

	/// <summary>
	/// The first pass fetches headers for every file, so sizes and the head share of Progress are
	/// known before any body transfer. The second pass downloads each file in list order, marks its
	/// download complete, extracts it when it is a zip, then marks its unzip complete.
	/// </summary>
	private void DownloadFiles(bool headOnly)
	{
		for (int i = 0; i < files.Count; ++i)
		{
			abortDownload.ThrowIfAborted ();
			DownloadFile (files [i], true, "get-size");
		}
		if (headOnly)
			return;
		for (int i = 0; i < files.Count; ++i)
		{
			abortDownload.ThrowIfAborted ();
			DownloadableFile file = files [i];
			DownloadFile (file, false, "download");
			// Forced to 1 because the RemoteFile is dropped after DownloadSync, so its own
			// progress is no longer read.
			file.SetProgressDownload (1f);
			RemoteFile.DownloadState downloadState = file.GetDownloadState ();
			string path = file.GetFilePath ();
			// After a full download, the state must be past NotStarted and Head. Such a state is only
			// logged, and processing of the file goes on.
			if (downloadState == RemoteFile.DownloadState.NotStarted || downloadState == RemoteFile.DownloadState.Head)
			{
				Debug.LogError ("Internal error: Unexpected state: " + downloadState);
			}
			else if (file.IsZip() && File.Exists (path))
			{
				// Extraction runs only when the archive is on disk, and the archive is then
				// deleted from the temp folder.
				file.ExtractZip (abortDownload);
				File.Delete (path);
			}
			file.SetProgressUnzip (1f);
			if (files.Count > 1)
				Debug.Log ((i + 1) + " / " + files.Count + " files done. " + downloadState + " " + Path.GetFileName (path));
		}
	}

	/// <summary>
	/// Retries on any failure except cancels and DataDownloadExceptions whose code is not
	/// ErrorConnection. The delay starts at 1 s, doubles and stops growing at 32 s: 1, 2, 4, 8, 16,
	/// 32, 32, 32, 32, about 159 s over nine retries, before the tenth failure is wrapped and
	/// thrown.
	/// </summary>
	private void DownloadFile(DownloadableFile file, bool headOnly, string actionName)
	{
		int retryDelay = 1;
		int tries = 0;
		while (true)
		{
			abortDownload.ThrowIfAborted ();
			try
			{
				file.DownloadFile (amazonS3Helper, amazonBucket, headOnly);
				break;
			}
			catch(ThreadAbortException)
			{
				throw;
			}
			catch(ThreadInterruptedException)
			{
				throw;
			}
			catch(RemoteFile.AbortDownloadException)
			{
				throw;
			}
			catch (Exception e)
			{
				// Switches the signer's IP mode after every failure, including failures that are
				// not retried.
				amazonS3Helper.ToggleIPv6 ();
				bool retryConnectionError = !(e is RemoteFile.DataDownloadException) || (e as RemoteFile.DataDownloadException).ErrorCode == Result.ErrorConnection;
				if(retryConnectionError && ++tries < kMaxRetries)
				{
					Debug.LogWarning("Retrying " + actionName + " (" + tries + " tries out of " + kMaxRetries + ") after " + retryDelay + " sec. Last failure: \n" + e);
					Thread.Sleep(retryDelay*1000);
					if(retryDelay < 32)
						retryDelay *= 2;
					continue;
				}
				// The wrapper carries ErrorGeneric, so DownloadFunc reports ErrorGeneric even when
				// the inner exception had another code.
				throw new RemoteFile.DataDownloadException("Failed " + actionName + ". File: " + file.GetFilePath(), Result.ErrorGeneric, e);
			}
		}
	}

	/// <summary>
	/// Holds the state of one remote file: its local temp or final path, its unzip folder when it
	/// is a zip, and the header results of its last DownloadFile call. A non-null unzipPath alone
	/// makes it a zip.
	/// </summary>
	public class DownloadableFile
	{
		public string file;

		private string filePath;
		private string unzipPath;
		private string urlGet;
		private string urlHead;
		private long downloadSize;
		private RemoteFile.MetaData metaData;
		private bool hasLocalFile;
		private string localFileDataVersion;

		private RemoteFile remoteFile;
		/// <summary>
		/// Highest progress seen from remoteFile, kept after remoteFile is cleared.
		/// </summary>
		private float lastDownloadProgress;

		private RemoteFile.DownloadState downloadState;
		private CoroutineResult<float> unzipProgress = new CoroutineResult<float>();

		public DownloadableFile(string remotePath, string localPath)
		{
			file  = remotePath;
			filePath = localPath;
		}

		/// <summary>
		/// The local path is whatever follows the first truncatePath in file, with any query string
		/// cut off. For X/Zips/Area/P/T.zip with prefix X/Zips/ and platform dir P, localPath is
		/// Area/P/T.zip. Given an unzip path U, the file goes under TempZips and unzips into U + P/
		/// + subfolder + /. Without one, it goes straight under the persistent data path and is not
		/// a zip.
		/// </summary>
		public DownloadableFile(AssetManager assetManager, string file_, string truncatePath, string unzipPath_, string unzipSubFolder)
		{ 
			file = file_;
			string localPath = file.Substring (file.IndexOf (truncatePath) + truncatePath.Length);
			int paramsStart = localPath.IndexOf ('?');
			if (paramsStart > 0)
				localPath = localPath.Substring (0, paramsStart);

			// handle unoptimized zips
			string platformSubDir = Path.GetFileName(Path.GetDirectoryName(localPath));
			bool platformSubDirPresent = AssetManager.GetPlatformDir () == platformSubDir;
			if (unzipPath_ != null) 
			{
				filePath = assetManager.GetPersistentDataPath() + kTempZipsPath + localPath;
				unzipPath = unzipPath_ == null ? null : unzipPath_ + (platformSubDirPresent ? AssetManager.GetPlatformDir() + "/" : string.Empty) + unzipSubFolder + "/";
			}
			else 
			{
				filePath = assetManager.GetPersistentDataPath() + "/" + localPath;
			}
		}

		public string GetFilePath()
		{
			return filePath;
		}

		public string GetUnzipPath()
		{
			return unzipPath;
		}

		public bool IsZip()
		{
			return unzipPath != null;
		}

		public long GetDownloadSize()
		{
			return downloadSize;
		}

		public RemoteFile.MetaData GetMetaData()
		{
			return metaData;
		}

		public bool HasLocalFile()
		{
			return hasLocalFile;
		}

		public string GetLocalFileDataVersion()
		{
			return localFileDataVersion;
		}

		public RemoteFile.DownloadState GetDownloadState()
		{
			return downloadState;
		}

		public float GetProgressHead()
		{
			return metaData == null ? 0f : 1f;
		}

		/// <summary>
		/// Copies the field first, because the worker sets remoteFile to null while the main thread
		/// polls.
		/// </summary>
		public float GetProgressDownload()
		{
			var rf = remoteFile;
			if(rf != null)
				lastDownloadProgress = Mathf.Max (lastDownloadProgress, rf.Progress);
			return lastDownloadProgress;
		}

		public void SetProgressDownload(float value)
		{
			lastDownloadProgress = value;
		}

		public float GetProgressUnzip()
		{
			return unzipProgress.val;
		}

		public void SetProgressUnzip(float value)
		{
			unzipProgress.val = value;
		}

		public void Cancel()
		{
			if(remoteFile != null)
				remoteFile.CancelDownload ();
		}

		/// <summary>
		/// Outside Amazon mode, both URLs are the raw path. A zip takes its header from a separate
		/// .zipmeta object, while other files get get and head URLs signed together. A null URL
		/// raises ErrorConnection, so DownloadFile retries it.
		/// </summary>
		private void UpdateURLs(AmazonS3Signer amazonS3Helper, string amazonBucket)
		{
			urlHead = urlGet = file;
			if (kConnectionType == ConnectionType.Amazon) 
			{
				if (IsZip ()) 
				{
					amazonS3Helper.GetPublicURLSync (amazonBucket, file, kAmazonURLExpiryInMinutes, out urlGet);
					amazonS3Helper.GetPublicURLSync (amazonBucket, file + kZipMetaExtension, kAmazonURLExpiryInMinutes, out urlHead);
				} 
				else 
				{
					amazonS3Helper.GetPublicURLsSync (amazonBucket, file, kAmazonURLExpiryInMinutes, out urlGet, out urlHead);
				}

				if (urlGet == null || urlHead == null)
					throw new RemoteFile.DataDownloadException("Failed to get Amazon URLs for " + file, Result.ErrorConnection);
			}
		}

		/// <summary>
		/// Each call creates a fresh RemoteFile, reads the local version through the timestamp
		/// policy and runs the request synchronously. It keeps state, size and metadata, then drops
		/// the RemoteFile. The target directory is created only for full downloads.
		/// </summary>
		public void DownloadFile(AmazonS3Signer amazonS3Helper, string amazonBucket, bool headOnly)
		{
			UpdateURLs (amazonS3Helper, amazonBucket);
			if (!headOnly)
				PathTools.CreateDirectoryRecursive (Path.GetDirectoryName (filePath));
			string unzipDirName = (unzipPath == null || !IsZip()) ? null : Path.GetDirectoryName (unzipPath);
			// strip the platform dir from it, so that it can exist in parallel
			if (unzipDirName != null) 
			{
				// Replaces the last segment of the unzip folder with the zip's file name without
				// extension. A StreamingBase zip and the full zip of the same type therefore get
				// separate timestamp and meta files.
				int lastIndex = unzipDirName.LastIndexOf ("/");
				if (lastIndex > 0)
					unzipDirName = unzipDirName.Substring (0, lastIndex + 1) + Path.GetFileNameWithoutExtension (filePath);
			}
			// A zip keeps its timestamp beside that folder and gets file info from urlHead plus a
			// local .zipmeta path there. Other files keep the timestamp beside the file and read
			// info from the HTTP header.
			RemoteFile.DownloadableZipPolicy policy = IsZip() ?
				new RemoteFile.DownloadableZipPolicy (unzipDirName + ".timestamp") :
				new RemoteFile.DownloadableFilePolicy (filePath + ".timestamp");
			hasLocalFile = policy.GetLocalFileDataVersion (out localFileDataVersion);
			RemoteFile.GetFileInfoPolicy infoPolicy = 
				IsZip() ?
				(RemoteFile.GetFileInfoPolicy)new RemoteFile.GetFileInfoFromFilePolicy (urlHead, unzipDirName + kZipMetaExtension) :
				new RemoteFile.GetFileInfoFromHTTPHeaderPolicy (urlHead);
			remoteFile = new RemoteFile(urlGet, filePath, headOnly, infoPolicy, policy);
			remoteFile.DownloadSync ();
			downloadState = remoteFile.GetDownloadState ();
			downloadSize = remoteFile.GetDownloadSize ();
			metaData = remoteFile.GetMetaData ();
			remoteFile = null;
		}

		public void ExtractZip(RemoteFile.AbortDownload abortDownload)
		{
			ExtractZip (abortDownload, filePath, unzipPath, unzipProgress);
		}

		/// <summary>
		/// Empties unzipPath first, then writes entries one at a time. A failing entry is retried
		/// after 100 ms, up to five times in a row, and a success resets the count and clears the
		/// pending exception. If five failures in a row end the loop, the archive is closed and a
		/// writing-files exception is thrown. Progress is entries done over total entries: 3 of 10
		/// gives 0.3.
		/// </summary>
		public static void ExtractZip(RemoteFile.AbortDownload abortDownload, string filePath, string unzipPath, CoroutineResult<float> unzipProgress)
		{
			Debug.Log ("File downloaded. Unzipping " + filePath + " to " + unzipPath);
			PathTools.PrepareEmptyDirectory (unzipPath);
			FileStream fileStream = File.OpenRead(filePath);
			ZipFile zipFile;
			try 
			{
				zipFile = new ZipFile (fileStream);
			} 
			catch (ZipException e) 
			{
				throw new RemoteFile.DataDownloadException ("Invalid zip: " + filePath + "?", Result.ErrorInvalidZip, e);
			}

			int size = zipFile.Size;
			byte[] buffer = new byte[4096];
			string unzipRoot = Path.GetFullPath (unzipPath);
			if (!unzipRoot.EndsWith (Path.DirectorySeparatorChar.ToString ()) && !unzipRoot.EndsWith (Path.AltDirectorySeparatorChar.ToString ()))
				unzipRoot += Path.DirectorySeparatorChar;
			Exception exception = null;
			int index = 0;
			int retries = 0;
			while (index < size && retries < kMaxExtractRetries) 
			{
				abortDownload.ThrowIfAborted ();
				ZipEntry theEntry = zipFile[index];
				string fileName = theEntry.Name;
				string fullZipToPath = Path.Combine (unzipPath, fileName);
				// Any entry whose resolved path leaves the unzip root fails the whole extraction
				// with ErrorInvalidZip.
				if (!IsInsideDirectory (unzipRoot, fullZipToPath))
				{
					// Setting IsStreamOwner before Close makes the zip close the underlying
					// FileStream as well.
					zipFile.IsStreamOwner = true;
					zipFile.Close ();
					throw new RemoteFile.DataDownloadException ("Invalid zip entry: " + fileName + " in " + filePath, Result.ErrorInvalidZip);
				}
				try
				{
					// A path with an extension gets its parent folder created; a path without one
					// is created as a folder itself.
					string directoryName = Path.HasExtension(fullZipToPath) ? Path.GetDirectoryName (fullZipToPath) : fullZipToPath + "/";

					if (directoryName.Length > 0) 
						PathTools.CreateDirectoryRecursive (directoryName);
					if (theEntry.IsDirectory) 
					{
						++index;
						continue;
					}
					Stream inputStream = zipFile.GetInputStream(theEntry);
					using (FileStream streamWriter = File.Create (fullZipToPath)) 
						StreamUtils.Copy (inputStream, streamWriter, buffer);
					retries = 0;
					exception = null;
					++index;
				}
				catch(ThreadAbortException)
				{
					throw;
				}
				catch(ThreadInterruptedException)
				{
					throw;
				}
				catch(RemoteFile.AbortDownloadException)
				{
					throw;
				}
				catch (Exception e) 
				{
					++retries;
					Debug.LogWarning ("Retrying extracting files (" + retries + " tries out of " + kMaxExtractRetries + "). Last error: \n" + e);
					Thread.Sleep(100);
					exception = RemoteFile.DataDownloadException.BuildWritingFilesException("Cannot extract file: " + fileName, e);
				}
				unzipProgress.val = (float) index / size;
			}
			if (zipFile != null) 
			{
				zipFile.IsStreamOwner = true;
				zipFile.Close ();
			}
			if (exception != null)
				throw exception;
		}

		/// <summary>
		/// Ordinal prefix test against the root, which already ends in a separator. The equality
		/// checks also accept the root folder itself given without its trailing separator.
		/// </summary>
		private static bool IsInsideDirectory(string rootFullPath, string path)
		{
			string fullPath = Path.GetFullPath (path);
			if (fullPath.StartsWith (rootFullPath, StringComparison.Ordinal))
				return true;
			return string.Equals (fullPath + Path.DirectorySeparatorChar, rootFullPath, StringComparison.Ordinal)
				|| string.Equals (fullPath + Path.AltDirectorySeparatorChar, rootFullPath, StringComparison.Ordinal);
		}

		/// <summary>
		/// With extractedZipOnly false, counts the temp archive's size. For a zip, the unzipped
		/// folder's size is added either way. A non-zip with extractedZipOnly true counts 0.
		/// </summary>
		public long GetFileCleanupSize(bool extractedZipOnly)
		{
			long fileSize = extractedZipOnly || !File.Exists (filePath) ? 0 : new FileInfo (filePath).Length;
			if (IsZip ()) 
				fileSize += 
					!Directory.Exists (unzipPath) ? 0 : PathTools.DirectorySize (new DirectoryInfo (unzipPath));
			return fileSize;
		}
	}
}
