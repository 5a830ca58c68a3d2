/*
 * Keeps a size-capped disk cache of streamed terrain files and downloads missing ones on
 * background threads. DownloadableFileCache, a singleton, holds one StreamingResource per file
 * path with its state, size and last request frame; it scans existing LOD and texture folders
 * once, then a per-frame coroutine deletes the least recently requested Available files while the
 * total exceeds 300 MB. FileJobPool ties caller jobs to the files they need and gets each file's
 * resource from the cache. Its DownloadFiles coroutine fetches one file at a time on a thread,
 * moving resources from Empty to Downloading to Available. A job counts as ready once all its
 * files are Available or Locked, and DownloadFiles must already be running when AddJob is called,
 * or the files are not attached.
 */
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using UnityEngine;
using AssemblyCSharp;

public class DownloadableFileCache : MonoBehaviourSingleton<DownloadableFileCache>
{
	/// <summary>
	/// Static, so it outlives ResetCache-free restarts of the checker: after the first scan, later
	/// StartCacheChecker calls only re-stamp existing entries instead of rescanning disk.
	/// </summary>
	private static bool checkedStreamingFolders = false;
	private List<StreamingResource> streamingResources;
	/// <summary>
	/// Starts true so SizeCheck does no work before StartCacheChecker; setting it true ends the
	/// SizeCheck loop on its next frame.
	/// </summary>
	private bool stopChecking = true;
	private long cacheSize;
	/// <summary>
	/// Highest frame any request has reported; SizeCheck spares files requested within
	/// cacheImmunityFrameBuffer frames of it.
	/// </summary>
	private int lastCacheFrame;

	// how far back (in frames) is allowed to delete items from the cache
	private const int cacheImmunityFrameBuffer = 10;
	/// <summary>
	/// 300 * 1024 * 1024 = 314,572,800 bytes, compared against the summed fileSize of all entries.
	/// </summary>
	private const long maxSize = 300 * 1024 * 1024;
	
	protected override void Awake()
	{
		base.Awake();
		streamingResources = new List<StreamingResource>();
	}
	
	/// <summary>
	/// Also starts SizeCheck, which runs each frame until StopCacheChecker.
	/// </summary>
	public void StartCacheChecker(IEnumerable<CountryArea> streamingAreas, CountryArea currentArea)
	{
		stopChecking = false;
		if (checkedStreamingFolders == false)
		{
			StartCoroutine(CacheCheckCo(streamingAreas, currentArea));
		}
		else 
		{
			ReorderStreamingResources(currentArea); 
		}

		StartCoroutine(SizeCheck());
	}
	
	/// <summary>
	/// CheckStreamingFolders calls into TerrainFacade.Instance, so this waits one frame at a time
	/// until it exists.
	/// </summary>
	IEnumerator CacheCheckCo(IEnumerable<CountryArea> streamingAreas, CountryArea currentArea)
	{
		while (TerrainFacade.Instance == null)
			yield return null;
		
		CheckStreamingFolders(streamingAreas, currentArea);
		checkedStreamingFolders = true;
	}
	
	public void StopCacheChecker()
	{
		stopChecking = true;
		// Drops Empty entries, such as evicted files and failed downloads, keeping Downloading,
		// Available and Locked ones.
		streamingResources = streamingResources.Where(res => res.state != StreamingResource.State.Empty).ToList();
	}
	
	// this method relies on that terrain manager will load the LODs under the same countryarea folder, which are
	// going to be needed later if user would end up going to this country area.
	// this means that we just need to look up the highest LOD and its textures and downloads files from those
	// folders instead of storing actual filenames 
	void CheckStreamingFolders(IEnumerable<CountryArea> streamingAreas, CountryArea currentArea)
	{
		foreach (var area in streamingAreas)
		{
			// last frame access is the current frame for the current area and -1 for the others
			int frame = (currentArea.Area == area.Area && currentArea.Country == area.Country) ? Time.frameCount : -1;

			var assetManager = TerrainFacade.Instance.GetAssetManager(area);
			var bmSettings = assetManager.GetBigMapSettings();
			
			// Scans heightmap levels from the highest down to 2, in both variants of the path;
			// levels 0 and 1 are not scanned.
			for (var meshLevel = bmSettings.GetMeshLevelCount() - 1; meshLevel >= 2; meshLevel--)
			{
				AddDirectory(assetManager.GetHeightmapLODPath(false, meshLevel), frame);
				AddDirectory(assetManager.GetHeightmapLODPath(true, meshLevel), frame);
			}

			foreach (var textureFolder in (TerrainFacade.AssetManager.TexturesFolder[]) System.Enum.GetValues(typeof(TerrainFacade.AssetManager.TexturesFolder)))
			{
				var texSettings = bmSettings.GetSettings(textureFolder);
				// The level runs from -(mipmapCount-1) to lodCount-1; with mipmapCount 3 and
				// lodCount 2 the argument pairs are (0,2), (0,1), (0,0), (1,0).
				for (var textureLevel = -texSettings.mipmapCount + 1; textureLevel < texSettings.lodCount; textureLevel++)
				{
					AddDirectory(assetManager.GetTextureLODPath(textureFolder, Mathf.Max(0, textureLevel), Mathf.Max(0, -textureLevel)), frame);
				}
			}
		}
	}

	// This method gets called if we've already checked all the folders. Other areas might have been installed earlier
	// and also installed map items are getting reordered so that the most recently used ones are those that should
	// be deleted last.
	void ReorderStreamingResources(CountryArea countryArea)
	{
		foreach (var res in streamingResources)
		{
			// Matches by substring of the area's ToString() in the path; all other entries get -1
			// so they are evicted first.
			if (res.fileName.Contains(countryArea.ToString()))
				res.lastRequestFrame = Time.frameCount;
			else
				res.lastRequestFrame = -1;
		}
	}

	/// <summary>
	/// Scans recursively; a missing directory only logs a warning and adds nothing.
	/// </summary>
	void AddDirectory(string directory, int requestedFrame)
	{
		if (Directory.Exists(directory))
		{
			foreach (var filePath in Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories))
			{
				AddExistingFile(filePath, requestedFrame);
			}
		}
		else
			Debug.LogWarning("Streaming directory doesn't exist: " + directory);

	}

	/// <summary>
	/// Registers a file already on disk as Available with its current length; a missing file
	/// throws, after lastCacheFrame has been raised.
	/// </summary>
	public void AddExistingFile(string filePath, int requestedFrame)
	{
		lastCacheFrame = Mathf.Max(lastCacheFrame, requestedFrame);
			
		var tmpRes = new StreamingResource(filePath, StreamingResource.State.Available);
		tmpRes.lastRequestFrame = requestedFrame;
		var fInfo = new FileInfo(filePath);
		if (fInfo.Exists == false)
			throw new System.Exception("Adding file that doesn't exist");
				
		tmpRes.fileSize = fInfo.Length;
		streamingResources.Add(tmpRes);
	}

	/// <summary>
	/// The new entry is Empty with size 0, so SizeCheck ignores it and the downloader treats it as
	/// needing a fetch.
	/// </summary>
	StreamingResource AddMissingFile(string filePath, int requestedFrame)
	{
		var newRes = new StreamingResource(filePath, StreamingResource.State.Empty);
		streamingResources.Add(newRes);
		return newRes;
	}

	/// <summary>
	/// Looks up by exact path and creates an Empty entry for unknown paths; stamping the request
	/// frame pushes the file back in the eviction order.
	/// </summary>
	public StreamingResource GetCachedResource(string filePath, int requestedFrame)
	{
		lastCacheFrame = Mathf.Max(lastCacheFrame, requestedFrame);
		
		var res = streamingResources.FirstOrDefault(res1 => res1.fileName == filePath) ?? AddMissingFile(filePath, requestedFrame);
		res.lastRequestFrame = requestedFrame;
		return res;
	}


	/// <summary>
	/// Locking takes an Available file out of eviction, since SizeCheck only deletes Available
	/// entries; any other state logs an error and stays unchanged.
	/// </summary>
	public void UseFile(string filePath)
	{
		var res = streamingResources.FirstOrDefault(res1 => res1.fileName == filePath);
		if (res == null)
		{
			Debug.LogError("Trying to use a file, which is not in the cache");
			return;
		}

		if (res.state != StreamingResource.State.Available)
		{
			Debug.LogError("Trying to use a file, which is not in an available state");
			return;
		}

		res.state = StreamingResource.State.Locked;
	}

	/// <summary>
	/// Returns a Locked file to Available, making it evictable again.
	/// </summary>
	public void ReleaseFile(string filePath)
	{
		var res = streamingResources.FirstOrDefault(res1 => res1.fileName == filePath);
		if (res == null)
		{
			Debug.LogError("Trying to release a file, which is not in the cache");
			return;
		}

		if (res.state != StreamingResource.State.Locked)
		{
			Debug.LogError("Trying to release a file, which is not in a locked state");
			return;
		}

		res.state = StreamingResource.State.Available;
	}

	/// <summary>
	/// Each frame the list is sorted by lastRequestFrame only when over the limit, so the first
	/// Available entry is the oldest one. If that entry is within the immunity buffer (e.g.
	/// lastCacheFrame 1000 spares frames 990 and up), no older Available one exists and the loop
	/// stops.
	/// </summary>
	IEnumerator SizeCheck()
	{
		while (stopChecking == false)
		{
			var deletes = 0;
			cacheSize = streamingResources.Sum(res => res.fileSize);
			
			if (cacheSize > maxSize)
			{
				streamingResources.Sort((res1, res2) => res1.lastRequestFrame.CompareTo(res2.lastRequestFrame));
			}

			while (cacheSize > maxSize)
			{
				// first item should be the least recently used one
				var res = streamingResources.FirstOrDefault(res1 => res1.state == StreamingResource.State.Available);
				if (res == null ||
					res.lastRequestFrame >= lastCacheFrame - cacheImmunityFrameBuffer) break;
				File.Delete(res.fileName);
				cacheSize -= res.fileSize;
				// Zeroing the size removes it from the next Sum; Empty makes GetCachedResource
				// callers download it again.
				res.fileSize = 0;
				res.state = StreamingResource.State.Empty;

				// In some isolated circumstance in big maps all the items from cache could get deleted.
				// To stop this from happening, break if deletes will get too high.
				if (deletes++ > 5) break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Forgets all entries and the scan flag without touching disk, so the next StartCacheChecker
	/// rescans the folders.
	/// </summary>
	public void ResetCache()
	{
		streamingResources.Clear();
		checkedStreamingFolders = false;
	}
}

/// <summary>
/// Shared by reference between the cache and FileJobPool, which changes its state and size as
/// downloads finish.
/// </summary>
public class StreamingResource
{
	public enum State
	{
		Empty,
		Downloading,
		Available,
		Locked	// required to lock item so that two threads wouldn't end up erasing/downloading same file
				// Since the nature of the multidownloading doesn't out that causing issues, using locked
				// is really just for sanity's sake.
	};
	public readonly string fileName;
	public int lastRequestFrame;
	public long fileSize;
	public State state;

	public StreamingResource(string fileName, State initialState)
	{
		this.fileName = fileName;
		state = initialState;
	}
}


////////////////////////threaded downloading

public class FileJobPool<Job> where Job : class
{
	class FileJob<T>
	{
		public T outsideJob;
		public List<FileDownloadJob> downloadJobs = new List<FileDownloadJob>();

		public bool HasFiles
		{
			get
			{
				// A job with no files is ready at once.
				return downloadJobs.Count == 0 || downloadJobs.All(dj => dj.resource.state == StreamingResource.State.Available || dj.resource.state == StreamingResource.State.Locked);
			}
		}
	}
	private class Helper
	{
		/// <summary>
		/// Signed URLs stay valid for 10 minutes from when AmazonFile is called.
		/// </summary>
		private const int kAmazonURLExpiryInMinutes = 10;
		private string amazonBucket;
		private TerrainFacade.AmazonS3Signer amazonS3Signer;

		public Helper()
		{
			// Runs from FileJobPool's field initializer, so TerrainFacade.Instance must exist when
			// the pool is constructed.
			this.amazonS3Signer = TerrainFacade.Instance.GetAmazonS3Signer(out this.amazonBucket);
		}

		public string AmazonFile(string fileName)
		{
			string url;
			this.amazonS3Signer.GetPublicURLSync(this.amazonBucket, fileName, kAmazonURLExpiryInMinutes, out url);

			return url;
		}

		public void ToggleIPv6()
		{
			this.amazonS3Signer.ToggleIPv6();
		}
	}
	
	public class AbortDownloadException : System.Exception
	{
		public override string Message
		{
			get { return "Aborted download"; }
		}
	}
	
	public class AbortDownload
	{
		/// <summary>
		/// Written by the main thread in Close and read by the download thread, hence volatile.
		/// </summary>
		volatile bool aborted;
		
		public void Abort()
		{
			aborted = true;
		}
		
		public void Reset()
		{
			aborted = false;
		}
		
		public void ThrowIfAborted()
		{
			if (aborted)
				throw new AbortDownloadException();
		}
	}

	private class FileDownloadJob
	{
		public StreamingResource resource;
		public string filePath;
		public AbortDownload abortDownload = new AbortDownload();
		public System.Exception exception;
		
		/// <summary>
		/// Runs on a worker thread, so every failure is stored in exception for the main-thread
		/// coroutine instead of being thrown. The abort flag is checked after each read of up to
		/// 512 KiB, so an abort takes effect after the current read returns.
		/// </summary>
		public void Download(string url)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Timeout = 20 * 1000;
			request.KeepAlive = true;
			request.Method = "GET";
			request.Proxy = null;
			
			try
			{
				// FileMode.Create truncates any partial file left by an earlier attempt.
				PathTools.CreateDirectoryRecursive(Path.GetDirectoryName(resource.fileName));

				using (WebResponse response = GetResponse(request))
				{
                    using (Stream tStream = response.GetResponseStream())
                    {
                        using (FileStream tFile = new FileStream(resource.fileName, FileMode.Create))
                        {
							byte[] dataBuffer = new byte[1024 * 512];
							tStream.ReadTimeout = 1000 * 5;
							int len;
							while ((len = tStream.Read(dataBuffer, 0, 1024 * 512)) > 0)
							{
								abortDownload.ThrowIfAborted();
								tFile.Write(dataBuffer, 0, len);
							}
                        }
                    }
				}
			}
			catch (System.Exception e)
			{
				this.exception = e;
				// The exception is stored for the coroutine on the main thread, which polls it
				// once the thread has ended.
			}
		}
		
		/// <summary>
		/// Gives the abort flag a chance both before and after the blocking request, whose timeout
		/// is 20 seconds.
		/// </summary>
		WebResponse GetResponse(WebRequest request)
		{
			WebResponse response = null;
			try
			{
				abortDownload.ThrowIfAborted();
				response = request.GetResponse();
				abortDownload.ThrowIfAborted();
			}
			catch (System.Exception e)
			{
				this.exception = e;
				throw this.exception;
			}
			return response;
		}
	}
	/// <summary>
	/// DownloadFiles serves the first unready job in list order; PopJob removes from the end.
	/// </summary>
	private List<FileJob<Job>> fileJobs;
	/// <summary>
	/// The one download whose thread is running; null when idle. AddJob reuses it for the same
	/// path, and Close waits for it to clear.
	/// </summary>
	private FileDownloadJob threadedJob;

	private bool stop = false;
	
	Helper helper = new Helper();
	/// <summary>
	/// Set while the public single-file DownloadFile waits, making DownloadFiles hold off before
	/// starting its next file.
	/// </summary>
	private bool downloadingSingleFile;
	private bool running;
	
	/// <summary>
	/// Consecutive failed downloads, not counting aborts; reset to 0 by any success.
	/// </summary>
	private int retries;

	public FileJobPool()
	{
		fileJobs = new List<FileJob<Job>>();
	}
	public IEnumerable<Job> ReadyJobs
	{
		get
		{
			return fileJobs.Where(fj => fj.HasFiles).Select(fj => fj.outsideJob);
		}		
	}

	public IEnumerable<Job> AllJobs
	{
		get
		{
			return fileJobs.Select(fj => fj.outsideJob);
		}
	}

	public void RemoveJob(Job job)
	{
		fileJobs.RemoveAll(fj => fj.outsideJob == job);
	}

	/// <summary>
	/// Removes and returns the last job; on an empty pool the index is -1 and the indexer throws.
	/// </summary>
	public Job PopJob()
	{
		var lastJob = fileJobs.Count - 1;
		var result = fileJobs[lastJob].outsideJob;
		fileJobs.RemoveAt(lastJob);
		return result;
	}

	public int Count { get { return fileJobs.Count; }}

	public void AddJobWithoutFile(Job job)
	{
		var newJob = new FileJob<Job>();
		newJob.outsideJob = job;
		fileJobs.Add(newJob);
	}
	
	/// <summary>
	/// May be called repeatedly for one job to add files. A path already attached to any job is
	/// shared, a path on the running thread attaches that job, and otherwise the cache resource is
	/// wrapped; if it is already Available, nothing is downloaded.
	/// </summary>
	public void AddJob(Job job, string savePath, string filePath)
	{
		if (!running)
		{
			Debug.LogError("Adding a downloadable job when the download pool wasn't initiated");
			AddJobWithoutFile(job);
			return;
		}
		
		
		var fileJob = fileJobs.FirstOrDefault(fj => fj.outsideJob == job);
		if (fileJob == null)
		{
			fileJob = new FileJob<Job>();
			fileJob.outsideJob = job;
			fileJobs.Add(fileJob);
		}

		// do nothing if the file is started or completed. However, extend its lifespan in cache
		var sameJob = fileJobs.SelectMany(fj => fj.downloadJobs).FirstOrDefault(dj => dj.resource.fileName == savePath);
		if (sameJob != null)
		{
			Debug.LogError("Common downloads for different jobs are not expected");
			fileJob.downloadJobs.Add(sameJob);
			sameJob.resource.lastRequestFrame = Time.frameCount;
			return;
		}

		if (threadedJob != null && threadedJob.resource.fileName == savePath)
		{
			fileJob.downloadJobs.Add(threadedJob);
			threadedJob.resource.lastRequestFrame = Time.frameCount;
			return;
		}
		
		var cacheResource = DownloadableFileCache.Instance.GetCachedResource(savePath, Time.frameCount);
			
		var downloadJob = new FileDownloadJob();
		downloadJob.resource = cacheResource;
		downloadJob.filePath = filePath;

		fileJob.downloadJobs.Add(downloadJob);
	}

	public void Clear()
	{
		fileJobs.Clear();
	}

	/// <summary>
	/// Sets running, which AddJob requires, then waits each frame until some job is unready or
	/// Close sets stop. Failed files are left Empty, so their job stays unready and is picked up
	/// again on the next pass, which is how retries happen.
	/// </summary>
	public IEnumerator DownloadFiles(MonoBehaviour owner)
	{
		Debug.Log("DownloadableFilePool: Start download loop");
		running = true;
		while (true)
		{
			while (stop == false && fileJobs.Where(fj => fj.HasFiles == false).Count() == 0)
			{
				yield return null;
			}

			if (stop)
				yield break;

			var fileJob = fileJobs.First(fj => fj.HasFiles == false);
			foreach (var downloadJob in fileJob.downloadJobs)
			{
				if (downloadJob.resource.state == StreamingResource.State.Available || downloadJob.resource.state == StreamingResource.State.Locked)
					continue;

				if (downloadJob.resource.state == StreamingResource.State.Downloading)
				{
					// A resource already Downloading, for example by the single-file path, is
					// treated as an error and ends this coroutine.
					throw new System.Exception("Encountered downloading resource");
				}
				else
				{
					downloadJob.resource.state = StreamingResource.State.Downloading;

					// this shouldn't happen since the priority is set
					while (downloadingSingleFile)
						yield return null;

					yield return owner.StartCoroutine(DownloadFile(downloadJob));

					if (downloadJob.exception != null)
					{
						// Every failure flips the signer's IPv6 setting and deletes the partial
						// file before the resource goes back to Empty.
						helper.ToggleIPv6();
						File.Delete(downloadJob.resource.fileName);
						downloadJob.resource.state = StreamingResource.State.Empty;
						Debug.LogWarning("Failed to download: " + downloadJob.filePath + " because of exception: " + downloadJob.exception.Message);
						if (downloadJob.exception is AbortDownloadException)
							continue;
						
						retries += 1;
						downloadJob.exception = null;
					}
					else
					{
						var info = new FileInfo(downloadJob.resource.fileName);
						downloadJob.resource.fileSize = info.Length;
						downloadJob.resource.state = StreamingResource.State.Available;
						retries = 0;
					}
				}
			}

			if (retries > 0)
			{
				// The delay is applied once per pass over a job; for example retries 3 waits 1
				// second and retries 7 waits 25.
				var delay = RetryDelay(retries);
				yield return new WaitForSeconds(delay);
			}
		}
	}

	IEnumerator DownloadFile(FileDownloadJob job)
	{
		// Allows a single download thread across both DownloadFile overloads.
		if (threadedJob != null)
		{
			throw new System.Exception("Threaded job is already set!");
		}
		
		threadedJob = job;
				
		// The URL is signed on the main thread before the worker thread starts.
		var url = helper.AmazonFile(job.filePath);
		Thread task = new Thread(() => job.Download(url));
		
		task.Start();
		
		while (task.IsAlive)
		{
			yield return null;
		}
		
		// Cleared only after the thread has ended, so waiters on threadedJob also wait for the
		// file to be closed.
		threadedJob = null;
	}

	/// <summary>
	/// Lets a caller fetch one file ahead of queued jobs. An Available file returns at once; after
	/// waiting for the running thread, only an Empty resource is downloaded, and any other state
	/// logs an error.
	/// </summary>
	public IEnumerator DownloadFile(MonoBehaviour owner, string savePath, string filePath)
	{
		StreamingResource resource = DownloadableFileCache.Instance.GetCachedResource(savePath, Time.frameCount);
		// not going to finish job immediately because it could have been added by other thread just before
		// start of this code. Instead just return without downloading

		if (resource.state == StreamingResource.State.Available)
			yield break;
		
		downloadingSingleFile = true;
		while (threadedJob != null)
		{
			yield return null;
		}

		if (resource.state != StreamingResource.State.Empty)
		{
			Debug.LogError("File is not empty");
			downloadingSingleFile = false;
			yield break;
		}

		Debug.Log("Downloading single file: " + savePath);
		var downloadJob = new FileDownloadJob();
		downloadJob.resource = resource;
		downloadJob.filePath = filePath;
		resource.state = StreamingResource.State.Downloading;
		
		yield return owner.StartCoroutine(DownloadFile(downloadJob));

		// A failed transfer leaves the resource Empty so it can be requested again.
		if (downloadJob.exception != null)
		{
			if (File.Exists(resource.fileName))
				File.Delete(resource.fileName);
			resource.state = StreamingResource.State.Empty;
			Debug.LogWarning("Failed to download: " + filePath + " because of exception: " + downloadJob.exception.Message);
			downloadingSingleFile = false;
			yield break;
		}

		// Marked Available and sized once the transfer has completed.
		resource.state = StreamingResource.State.Available;
		
		// The size is read after the file is closed, so the next SizeCheck counts it.
		var info = new FileInfo(resource.fileName);
		resource.fileSize = info.Length;

		downloadingSingleFile = false;
	}

	/// <summary>
	/// Does nothing if DownloadFiles never started. Otherwise it stops the loop, aborts the running
	/// thread, waits until threadedJob clears, and then drops all jobs.
	/// </summary>
	public IEnumerator Close()
	{
		if (!running)
			yield break;

		Debug.Log("Close dl pool");
		stop = true;
		running = false;
		
		if (threadedJob != null)
		{
			threadedJob.abortDownload.Abort();
		}
		while (threadedJob != null)
			yield return null;
		Clear();
		yield break;
	}
	
	
	private float RetryDelay(int retry)
	{
		if (retry == 8)
			return 20;
		
		// 0, 1 or 2 -> 0s
		// 3         -> 1s
		// 4         -> 4s
		// 5         -> 9s
		// 6         -> 16s
		// 8         -> 20s (special case)
		// else      -> 25s

		var time = Mathf.Min(Mathf.Max(retry - 2, 0), 5);
		return time*time;
	}
}
