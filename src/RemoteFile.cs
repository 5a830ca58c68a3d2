/*
 * Downloads one remote file to a local path, either on a worker thread or synchronously, and can
 * skip or resume the transfer. A GetFileInfoPolicy first gets the remote metadata from an HTTP
 * HEAD request or from a small XML info file. A ContinuousDownloadPolicy then compares that
 * metadata with a timestamp file saved by earlier runs to decide whether to skip, resume from an
 * offset or start over. DownloadFile streams the body and updates a shared progress value.
 * Failures are wrapped in DataDownloadException with a result code, and an AbortDownload flag
 * shared with the worker lets CancelDownload stop the transfer between blocking steps.
 */
using SimpleSQL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using UnityEngine;
using AssemblyCSharp;

public class RemoteFile
{
	/// <summary>
	/// Thrown by ThrowIfAborted; the catch blocks below pass it through unwrapped, so a cancel is
	/// not reported as a download error.
	/// </summary>
	public class AbortDownloadException : Exception {}

	public class AbortDownload
	{
		/// <summary>
		/// Volatile because CancelDownload sets it on the calling thread while the download thread
		/// reads it in ThrowIfAborted.
		/// </summary>
		private volatile bool aborted = false;

		public void Abort() { aborted = true; }
		/// <summary>
		/// Called at the start of Download and DownloadSync so that a cancel from an earlier run
		/// does not stop the next one.
		/// </summary>
		public void Reset() { aborted = false; }
		public void ThrowIfAborted() { if (aborted) throw new AbortDownloadException(); }	
	}


	/// <summary>
	/// GetFileInfoFromFilePolicy fills this by XML deserialization, and the HTTP policy fills size,
	/// date and hash from the response headers; DownloadFunc then overwrites name with the local
	/// path.
	/// </summary>
	[Serializable]
	public class MetaData
	{
        public string name;
        public DateTime modificationDate;
		public long size = 0;

		/// <summary>
		/// The HTTP header policy sets this equal to size; only the XML info file can give it a
		/// different value.
		/// </summary>
		public long unzippedSize = 0;

        [Obsolete("appVersion is obsolete. Use dataVersion instead")]
        public string appVersion;

        public string dataVersion;

		/// <summary>
		/// DownloadableZipPolicy compares this value instead of size and date when both the saved
		/// hash and the remote hash are non-empty.
		/// </summary>
		public string hash; 

		/// <summary>
		/// Uses dataVersion, and falls back to the obsolete appVersion when dataVersion is null or
		/// empty.
		/// </summary>
		public string Version { get { return string.IsNullOrEmpty(dataVersion) ? appVersion : dataVersion; } }
	}

	/// <summary>
	/// DownloadFunc sets Head when only metadata was fetched, Skipped when the policy kept the
	/// local file, ResumedDownload for a nonzero offset and FullDownload otherwise. A failed run
	/// leaves the previous value unchanged.
	/// </summary>
	public enum DownloadState
	{
		NotStarted,
		Head,
		Skipped,
		ResumedDownload,
		FullDownload
	}

    public class DataDownloadException : Exception
    {
        DataDownloader.Result errorCode;
        public DataDownloadException(string message, DataDownloader.Result errorCode_) : base(message) { ErrorCode = errorCode_; }
        /// <summary>
        /// When this wraps another DataDownloadException with ErrorGeneric, the inner code is kept.
        /// For example, a 404 that ExecuteRequest maps to ErrorMissingFile still reads
        /// ErrorMissingFile after DownloadFunc wraps it.
        /// </summary>
        public DataDownloadException(string message, DataDownloader.Result errorCode_, Exception nested) : base(message, nested) { ErrorCode = (errorCode_ == DataDownloader.Result.ErrorGeneric && nested is DataDownloadException) ? (nested as DataDownloadException).errorCode : errorCode_; }
        /// <summary>
        /// Copies the inner exception's code whatever it is.
        /// </summary>
        public DataDownloadException(string message, DataDownloadException nested) : base(message, nested) { ErrorCode = nested.errorCode; }

        public DataDownloader.Result ErrorCode
        {
            get { return errorCode; }
            set
            {
                // Success and Cancelled are not errors; they are logged but still stored.
                if (value == DataDownloader.Result.Success || value == DataDownloader.Result.Cancelled)
                    UnityEngine.Debug.LogError("Invalid error code: " + value);
                errorCode = value;
            }
        }

        /// <summary>
        /// For an IOException, the low 16 bits of its HRESULT pick the code: 39 or 112 give
        /// ErrorDiskFull, and 32 or 33 give ErrorLockedFiles. An UnauthorizedAccessException also
        /// gives ErrorLockedFiles, and anything else stays ErrorWritingFiles.
        /// </summary>
        public static DataDownloadException BuildWritingFilesException(string message, Exception nested)
        {
            DataDownloader.Result errorCode = DataDownloader.Result.ErrorWritingFiles;
            if (nested is IOException)
            {
                long hRForException = System.Runtime.InteropServices.Marshal.GetHRForException(nested) & 0xFFFF;
                if (hRForException == 39 || hRForException == 112) errorCode = DataDownloader.Result.ErrorDiskFull;
                else if (hRForException == 32 || hRForException == 33) errorCode = DataDownloader.Result.ErrorLockedFiles;
            }
            else if (nested is UnauthorizedAccessException)
                errorCode = DataDownloader.Result.ErrorLockedFiles;
            return new DataDownloadException(message, errorCode, nested);
        }
    }

	// ---------------
	// Download policy
	// ---------------
	public interface ContinuousDownloadPolicy
	{
		/// <summary>
		/// Returning true keeps the local file. When it returns false, downloadOffset says where to
		/// resume, and 0 means start from scratch.
		/// </summary>
		bool SkipDownload(string localFile, long remoteFileSize, DateTime remoteLastModified, string remoteHash, out long downloadOffset);
		/// <summary>
		/// Called with completedDownload false before any byte is written and with true after a
		/// full download, so an interruption between the two leaves an unfinished mark.
		/// </summary>
		void SaveFileInfo(string localFile, long remoteFileSize, DateTime remoteLastModified, string remoteHash, bool completedDownload);
	}
        
	/// <summary>
	/// Never skips and records nothing, so the file it is used for is fetched from offset 0 every
	/// time.
	/// </summary>
	public class AlwaysDownloadPolicy : ContinuousDownloadPolicy
	{
		public bool SkipDownload(string localFile, long remoteFileSize, DateTime remoteLastModified, string remoteHash, out long downloadOffset)
        {
			downloadOffset = 0;
			return false;
        }

		public void SaveFileInfo(string localFile, long remoteFileSize, DateTime remoteLastModified, string remoteHash, bool completedDownload)	{ }
	}


	/// <summary>
	/// Keeps size, date, data version, hash and a completed flag as separate lines of a timestamp
	/// file, and reads them back to decide between skipping, resuming and starting over.
	/// </summary>
	public class DownloadableZipPolicy : ContinuousDownloadPolicy
	{
		private string timestampFile;
		
		public DownloadableZipPolicy(string timestampFile_)	{ timestampFile = timestampFile_; }
		
        public bool SkipDownload(string localFile, long remoteFileSize, DateTime remoteLastModified, string remoteHash, out long downloadOffset)
        {
           downloadOffset = 0;

            string[] timestampContents = ReadTimestampFile();
            if (timestampContents == null)
                return false;

            // ReadTimestampFile rejects files with fewer than two lines, so these two indexes
            // always exist; a two-line file has no hash and counts as completed.
            long localSize = long.Parse(timestampContents[0]);
            DateTime localDate = DateTime.Parse(timestampContents[1]);

            string localhHash = timestampContents.Length <= 3 ? null : timestampContents[3];

            // If a file was interrupted abruptly, we need to detect that. Hence downloads will only be skipped if the completedDownload file was written in a previous download.
            bool localFileCompletedDownload = timestampContents.Length <= 4 ? true : bool.Parse(timestampContents[4]);

            // The hashes decide when both sides have one; otherwise size and date must both match.
            // For example, hashes abc and abd mean no skip even when the sizes agree.
            bool skip = string.IsNullOrEmpty(localhHash) || string.IsNullOrEmpty(remoteHash) ? localSize == remoteFileSize && localDate == remoteLastModified : localhHash == remoteHash;
            
            if (skip)
            {
                // Even when the metadata matches, the size on disk is checked. With a remote size
                // of 10,000,000 bytes and 4,000,000 on disk, the offset becomes 4,000,000 and
                // nothing is skipped; a larger local file gives offset 0.
                if (File.Exists(localFile))
                {
                    long localSizeFromDisk = new FileInfo(localFile).Length;
                    if (localSizeFromDisk != remoteFileSize)
                    {
                        if (localSizeFromDisk < remoteFileSize)
                        {
                            DateTime lastWrite = File.GetLastWriteTime(localFile);
                            Debug.Log("Local file is smaller than remote file, will resume download, size: " + localSizeFromDisk + ", date: " + lastWrite.ToString());
                            downloadOffset = localSizeFromDisk;
                        }
                        else
                        {
                            Debug.LogWarning("Local file (" + localSizeFromDisk + ") is larger than remote file (" + remoteFileSize + "), but not outdated. PANIC! Will redownload file from scratch");
                        }
                        skip = false;
                    }
                }
                else
                {
                    // With no local file, the saved completed flag alone decides, so an unfinished
                    // mark forces a download.
                    skip = localFileCompletedDownload;
                }
            }

            return skip;
		}
		
		/// <summary>
		/// The version defaults to "1.0" when the file has only two lines. Returns the completed
		/// flag, which is true when that line is absent, and returns false when there is no usable
		/// timestamp file.
		/// </summary>
		public bool GetLocalFileDataVersion(out string version)
		{
			string[] timestampContents = ReadTimestampFile();
			if (timestampContents == null)
			{
				version = null;
				return false;
			}

			version = timestampContents.Length <= 2 ? "1.0" : timestampContents[2];
			return timestampContents.Length <= 4 ? true : bool.Parse(timestampContents[4]);
		}

        public void SaveFileInfo(string localFile, long remoteFileSize, DateTime remoteLastModified, string remoteHash, bool completedDownload)
		{
            // the placement of create directory is no longer reliable due to asset copy. lets place it here at the point of writing to file.
            PathTools.CreateDirectoryRecursive(Path.GetDirectoryName(timestampFile));
			// The line order must match the indexes read by SkipDownload and
			// GetLocalFileDataVersion. The date is written in the round-trip "o" format.
			File.WriteAllText(timestampFile, remoteFileSize + "\n" + 
			                  remoteLastModified.ToString("o") + "\n" + 
			                  CoreAssembly.DataVersion2Part + "\n" + 
			                  remoteHash + "\n" +
                              completedDownload );
		}

        /// <summary>
        /// Returns null when the file is missing or has fewer than two lines, and callers then
        /// treat the local state as unknown.
        /// </summary>
        private string[] ReadTimestampFile()
        {
            if (!File.Exists(timestampFile))
                return null;
            string[] timestampContents = File.ReadAllLines(timestampFile);
            if (timestampContents.Length < 2)
            {
                UnityEngine.Debug.LogWarning("Malformed timestamp file: " + timestampFile + ". Ignoring it.");
                return null;
            }
            return timestampContents;
        }
	}
	
	/// <summary>
	/// Adds nothing to DownloadableZipPolicy, so skipping, resuming and saving behave the same.
	/// </summary>
	public class DownloadableFilePolicy : DownloadableZipPolicy
	{
		public DownloadableFilePolicy(string timestampFile_) : base(timestampFile_) { }
	}

	// --------------------
	// GetFileInfo policies
	// --------------------
	public interface GetFileInfoPolicy
	{
		MetaData GetHeadInfo(AbortDownload abortDownload);
	}
	
	/// <summary>
	/// Reads metadata from the headers of a HEAD request, without fetching the body.
	/// </summary>
	public class GetFileInfoFromHTTPHeaderPolicy : GetFileInfoPolicy
	{
		private string url;
		
		public GetFileInfoFromHTTPHeaderPolicy(string remoteFileURLHead)
		{
			url = remoteFileURLHead;
		}
		
		public MetaData GetHeadInfo(AbortDownload abortDownload)
		{
			WebRequest request;
			WebResponse response = ExecuteRequest(abortDownload, url, "HEAD", 0, out request);
			MetaData metaData = new MetaData();

			HttpWebResponse webResponse = response as HttpWebResponse;

			metaData.modificationDate = webResponse.LastModified;
			// Both sizes come from Content-Length.
			metaData.size = metaData.unzippedSize = response.ContentLength;

			WebHeaderCollection header = webResponse.Headers;
			for (int i = 0; i < header.Count; ++i)
			{
				// Only the first ETag header is used, and one pair of wrapping double quotes is
				// stripped, so a quoted "abc" is stored as abc.
				if (header.GetKey(i) == "ETag")
				{
					string hash = header.Get(i);
					if (hash != null && hash.Length >= 2 && hash[0] == '\"' && hash[hash.Length - 1] == '\"')
						hash = hash.Substring(1, hash.Length - 2);
					metaData.hash = hash;
					break;
				}
			}

			response.Close();
			return metaData;
		}
	}


	/// <summary>
	/// Gets metadata by downloading a separate info file to localFile and deserializing it as XML
	/// MetaData.
	/// </summary>
	public class GetFileInfoFromFilePolicy : GetFileInfoPolicy
	{
		private string url;
		private string localFile;

		public GetFileInfoFromFilePolicy(string infoFileURL, string localFile_)
		{
			url = infoFileURL;
			localFile = localFile_;
		}
		
		public MetaData GetHeadInfo(AbortDownload abortDownload)
		{
			// A size of -1 and a throwaway progress object keep this download away from the
			// caller's progress, and the negative ratio clamps to 0. AlwaysDownloadPolicy starts
			// at offset 0 and saves nothing.
			DownloadFile(abortDownload, url, localFile, 0, new AlwaysDownloadPolicy(), -1, default(DateTime), null, new CoroutineResult<float>());

			MetaData info = AssetManager.LoadXmlSerializedAsset<MetaData>(localFile, LogLevel.Exception);
            if (info == null)
                throw new DataDownloadException("Failed to deserialize MetaData file: " + localFile, DataDownloader.Result.ErrorGeneric);
			return info;
		}
	}

	private const string kPP_FileSize = "FILE_SIZE";
	private const string kPP_FileDate = "FILE_DATE";
	
	protected string remoteFileURLGet;
	protected string localFile;
	/// <summary>
	/// Set by each DownloadFunc run from the info policy, and null until the first run gets that
	/// far.
	/// </summary>
	protected MetaData remoteFileMetaData;
	/// <summary>
	/// The bytes still to fetch: the remote size minus the resume offset, or 0 when the download is
	/// skipped.
	/// </summary>
	protected long downloadSize;
	private GetFileInfoPolicy getFileInfoPolicy;
	private ContinuousDownloadPolicy downloadPolicy;

	/// <summary>
	/// Set true at the start of each run and cleared only on success paths, so an exception or a
	/// cancel leaves it true.
	/// </summary>
	protected bool hasError = false;
	/// <summary>
	/// When true, DownloadFunc stops after the metadata and the skip decision, so downloadSize
	/// still reports what a download would transfer.
	/// </summary>
	private bool headOnly;
	
	protected Thread downloadThread;
	
	protected DownloadState downloadState = DownloadState.NotStarted;
	protected string filePath = string.Empty;
	
	/// <summary>
	/// Guards against overlapping runs; it is cleared in DownloadFunc's finally block.
	/// </summary>
	private bool downloadIsRunning = false;
    /// <summary>
    /// True only for DownloadSync, which makes DownloadFunc throw instead of logging.
    /// </summary>
    private bool rethrowExceptions = false;
	/// <summary>
	/// Written by the download thread and read through Progress; it rises from 0 towards 1 as bytes
	/// arrive.
	/// </summary>
	protected CoroutineResult<float> progress = new CoroutineResult<float>();

	private AbortDownload abortDownload = new AbortDownload();


	public RemoteFile(string _remoteFileURL, string _localFile, bool headOnly_, GetFileInfoPolicy getFileInfoPolicy_, ContinuousDownloadPolicy downloadPolicy_)
	{
		this.remoteFileURLGet = _remoteFileURL;
		this.localFile = _localFile;
		this.getFileInfoPolicy = getFileInfoPolicy_;
		this.downloadPolicy = downloadPolicy_;
		this.headOnly = headOnly_;
	}
	
	public MetaData GetMetaData() { return remoteFileMetaData; }
	public long GetDownloadSize() { return downloadSize; }
	public float Progress { get { return progress.val; } }
	public string GetSavedFilename() { return localFile; }
	public bool HasError() { return hasError; }
	public DownloadState GetDownloadState() { return downloadState; }
	
	/// <summary>
	/// Accepts a server certificate only when no SSL policy errors were reported.
	/// </summary>
	private static bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }
	 
    // throws WebException A Domain Name System (DNS) error occurred.
    // throws WebException An internal error only detectable by looking at WebException.Status or HttpStatusCode
	private static WebResponse ExecuteRequest(AbortDownload abortDownload, string url, string method, int contentOffset, out WebRequest request)
	{
		WebResponse response = null;
		request = null;

		// certificate validation
		System.Net.Security.RemoteCertificateValidationCallback previousCallback = System.Net.ServicePointManager.ServerCertificateValidationCallback;
        // The process-wide callback is replaced only for this request and restored in finally, so
        // any callback set elsewhere comes back afterwards.
        System.Net.ServicePointManager.ServerCertificateValidationCallback = (System.Net.Security.RemoteCertificateValidationCallback)CertificateValidationCallback;
        
		try 
		{
			HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
			// Both timeouts are in milliseconds, so 100,000 is 100 seconds for getting the
			// response and for each stream read or write.
			httpRequest.ReadWriteTimeout = 100000;
			httpRequest.Proxy = null;
			// A Range header is sent only when resuming; offset 0 asks for the whole file.
			if (contentOffset > 0)
				httpRequest.AddRange(contentOffset);
			
			request = httpRequest;
			request.Timeout = 100000;
			request.Method = method;
			
			// The flag is checked on both sides of the blocking GetResponse, because it cannot
			// interrupt that call.
			abortDownload.ThrowIfAborted();
			response = request.GetResponse();
			abortDownload.ThrowIfAborted();
		}	
		catch (ThreadAbortException) { throw; } 
		catch (ThreadInterruptedException) { throw; } 
        catch (AbortDownloadException) { throw; }
        catch (Exception e)
        {
            // Failures default to ErrorConnection, and only an HTTP 404 becomes ErrorMissingFile.
            // Cancel-related exceptions are rethrown unwrapped above.
            DataDownloader.Result errorCode = DataDownloader.Result.ErrorConnection;
            WebException we = e as WebException;
            if (we != null && we.Status == WebExceptionStatus.ProtocolError)
            {
                HttpWebResponse errorResponse = we.Response as HttpWebResponse;
                if (errorResponse != null && errorResponse.StatusCode == HttpStatusCode.NotFound)
                    errorCode = DataDownloader.Result.ErrorMissingFile;
            }
            throw new DataDownloadException("Failed to execute request (method: " + method + ", URL: " + url + ")", errorCode, e);
		}
		finally 
		{
			System.Net.ServicePointManager.ServerCertificateValidationCallback = previousCallback;
		}
	
		return response;
	}
	
	
	/// <summary>
	/// Runs DownloadFunc on a new thread and yields each frame until that thread ends. Errors are
	/// logged, not thrown, so callers check HasError and GetDownloadState afterwards. If a run is
	/// already active, it waits for that run to end and then starts a new one.
	/// </summary>
	public IEnumerator Download()
	{
		if (downloadIsRunning)
		{
			Debug.LogError ("Download is already running");
			while (downloadIsRunning)
				yield return null;
		}
		
		abortDownload.Reset();
        rethrowExceptions = false;

        downloadThread = new Thread(DownloadFunc);
		downloadThread.Start();

		while (downloadThread.IsAlive)
		{
			yield return null;
		}
        // Cleared so that CancelDownload no longer interrupts a thread that has ended.
        downloadThread = null;
	}
	
	/// <summary>
	/// Runs on the calling thread and polls every 100 ms while another run is active. Errors reach
	/// the caller as DataDownloadException, and cancel exceptions are rethrown as they are.
	/// </summary>
	public void DownloadSync()
	{
		if (downloadIsRunning)
		{
			Debug.LogError("Download is already running");
			while (downloadIsRunning)
				Thread.Sleep(100);
		}
		
		abortDownload.Reset();
        rethrowExceptions = true;

        DownloadFunc();
	}
	
	/// <summary>
	/// The abort flag is seen at the next check in ExecuteRequest or in the read loop. Interrupting
	/// the worker ends a blocked wait, sleep or join with ThreadInterruptedException. DownloadSync
	/// has no worker thread, so only the flag applies there.
	/// </summary>
	public void CancelDownload()
	{
		abortDownload.Abort();
		if (downloadThread != null)
			downloadThread.Interrupt();
	}

    private static Stream CreateOutStream(string fileName, long downloadOffset)
    {
        Stream writeStream = null;

        try
        {
            // A resume appends after the existing bytes, and otherwise Create truncates the file.
            // FileShare.ReadWrite lets other handles open the file while it is being written.
            writeStream = new FileStream(fileName, downloadOffset > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
        }
        catch (ThreadAbortException) { throw; }
        catch (ThreadInterruptedException) { throw; }
        catch (AbortDownloadException) { throw; }
        catch (Exception e)
        {
            throw DataDownloadException.BuildWritingFilesException("Failed to open file " + fileName, e);
        }

        return writeStream;
    }

	// throws DataDownloadException
	private void DownloadFunc()
	{
        // Both flags are set before anything that can throw, so every failure path leaves hasError
        // true and the finally block clears downloadIsRunning.
        downloadIsRunning = true;
        hasError = true;
		progress.val = 0;

        try
        {
            remoteFileMetaData = getFileInfoPolicy.GetHeadInfo(abortDownload);
			remoteFileMetaData.name = localFile;

            long downloadOffset;
            bool skipDownload = downloadPolicy.SkipDownload(localFile, remoteFileMetaData.size, remoteFileMetaData.modificationDate, remoteFileMetaData.hash, out downloadOffset);
            // For example, a remote size of 10,000,000 resumed at 4,000,000 gives 6,000,000.
            downloadSize = skipDownload ? 0 : remoteFileMetaData.size - downloadOffset;

            // Returns after the skip decision but before any file is touched.
            if (headOnly)
            {
                hasError = false;
                downloadState = DownloadState.Head;
                return;
            }

            if (skipDownload)
            {
                hasError = false;
                downloadState = DownloadState.Skipped;
                return;
            }

            downloadState = (downloadOffset == 0) ? DownloadState.FullDownload : DownloadState.ResumedDownload;

            // A full download removes the old file first. A failed delete is only logged, and the
            // later open with FileMode.Create still truncates the file if it can be opened.
            if (downloadState != DownloadState.ResumedDownload && File.Exists(localFile))
            {
                try
                {
                    File.Delete(localFile);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("Cannot delete local file: " + e);
                }
            }
           
            // Throws on any failure, so the completed mark below is written only after the whole
            // body has been received and its length checked.
            DownloadFile(abortDownload, remoteFileURLGet, localFile, (int)downloadOffset, downloadPolicy, remoteFileMetaData.size, remoteFileMetaData.modificationDate, remoteFileMetaData.hash, progress);
           
            try
            {
                // A failure to record completion is only logged, and the run still counts as a
                // success.
                downloadPolicy.SaveFileInfo(localFile, remoteFileMetaData.size, remoteFileMetaData.modificationDate, remoteFileMetaData.hash, true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("Failed to save file info (2): " + e);
            }
             
            hasError = false;
		}
		catch (ThreadAbortException) { throw; }
        catch (ThreadInterruptedException) { if (rethrowExceptions) throw; }
        catch (AbortDownloadException) { if (rethrowExceptions) throw; }
        catch (Exception e)
        {
            if (rethrowExceptions)
                throw new DataDownloadException("Failed to download " + localFile, DataDownloader.Result.ErrorGeneric, e);
            else
                // log the error
                Debug.LogError ("Failed to download " + localFile + ": " + e);
		}
		finally
		{
			downloadIsRunning = false;
		}
	}

    // throws DataDownloadException
    // throws AbortDownloadException
    private static void DownloadFile(AbortDownload abortDownload, string url, string localFile, int downloadOffset, ContinuousDownloadPolicy downloadPolicy, long remoteFileSize, DateTime remoteLastModified, string remoteHash, CoroutineResult<float> progress)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(localFile));

        WebRequest request;
        using (WebResponse response = ExecuteRequest(abortDownload, url, "GET", downloadOffset, out request))
        {
            // A server that ignores the range sends the whole file, so the file is written from the start.
            HttpWebResponse httpResponse = response as HttpWebResponse;
            if (downloadOffset > 0 && httpResponse != null && httpResponse.StatusCode != HttpStatusCode.PartialContent)
                downloadOffset = 0;
            using (Stream readStream = response.GetResponseStream())
            {
                using (Stream writeStream = CreateOutStream(localFile, downloadOffset))
                {
                    try
                    {
                        // The unfinished mark is written once the file is open and before the
                        // first byte, so an interrupted transfer can be recognised on the next
                        // run.
                        downloadPolicy.SaveFileInfo(localFile, remoteFileSize, remoteLastModified, remoteHash, false);
                    }
                    catch (ThreadAbortException) { throw; }
                    catch (ThreadInterruptedException) { throw; }
                    catch (AbortDownloadException) { throw; }
                    catch (Exception e)
                    {
                        throw DataDownloadException.BuildWritingFilesException("Failed to save file info", e);
                    }

                    // Counting starts at the offset, so both the progress and the final length
                    // check cover the whole file.
                    long downloadedSize = downloadOffset;
                    int buffLen = 0;
                    // One buffer of 1,024,000 bytes is reused for every read.
                    byte[] buff = new byte[1024000];

                    while (true)
                    {
                        // Checked once per buffer, so a cancel takes effect no later than after
                        // the read in progress.
                        abortDownload.ThrowIfAborted();

                        try
                        {
                            if ((buffLen = readStream.Read(buff, 0, 1024000)) <= 0)
                                break;
                        }
                        catch (ThreadAbortException) { throw; }
                        catch (ThreadInterruptedException) { throw; }
                        catch (AbortDownloadException) { throw; }
                        catch (Exception e)
                        {
                            // A failed read counts as a connection error, while a failed write
                            // below goes through BuildWritingFilesException.
                            throw new DataDownloadException("Failed to download file " + localFile, DataDownloader.Result.ErrorConnection, e);
                        }

                        try
                        {
                            writeStream.Write(buff, 0, buffLen);
                        }
                        catch (ThreadAbortException) { throw; }
                        catch (ThreadInterruptedException) { throw; }
                        catch (AbortDownloadException) { throw; }
                        catch (Exception e)
                        {
                            throw DataDownloadException.BuildWritingFilesException("Failed to write file " + localFile, e);
                        }

                        downloadedSize += buffLen;

                        // Clamped to the range 0 to 1, so 6,000,000 of 10,000,000 bytes gives 0.6.
                        progress.val = Mathf.Clamp01((float)downloadedSize / (float)remoteFileSize);
                    }

                    // Verify that the download was OK.
                    if (response.ContentLength >= 0 && downloadedSize != response.ContentLength + downloadOffset)
                        throw new DataDownloadException("File (" + localFile + ") was not fully downloaded.  RemoteSize: " + remoteFileSize + ", ContentLength: " + response.ContentLength + ", downloaded bytes: " + downloadedSize + ", download offset: " + downloadOffset + ", last buffer size: " + buffLen, DataDownloader.Result.ErrorConnection);
                }
            }
        }
    }
}
