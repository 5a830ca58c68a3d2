/*
 * Queues and runs per-area map work as coroutines: update checks, disk-space checks, map
 * downloads, main-image downloads and caller-supplied disk loads. Public methods wrap each job in
 * a Task and put it on one of two lists; Update then starts tasks on this component.
 * User-requested tasks start as soon as no running task shares their area. Background update
 * checks run one at a time, only when nothing runs and input has been idle. CompositeTask chains
 * tasks for one area and stops at the first failure.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using AssemblyCSharp;

public class ModelDataManager : MonoBehaviourSingleton<ModelDataManager>
{
	/// <summary>
	/// Headroom of 250 × 1024 × 1024 bytes; DiskSpaceChecker adds it to the required space whenever
	/// it is larger than the biggest zip.
	/// </summary>
	private const long vRamSpace = 262144000; // 250mb

	#region Task classes

	/// <summary>
	/// Base for all queued work; subclasses put their work in ExecuteInternal and set IsSuccessful
	/// themselves, which otherwise stays false.
	/// </summary>
	private abstract class Task : ITask
	{
		public enum TaskStatus
		{
			Ready,
			Executing,
			Done
		}

		public Task (FPArea area)
		{
			Area = area;
			Status = TaskStatus.Ready;
		}

		public FPArea Area { get; protected set; }

		public bool IsSameArea (FPArea area)
		{
			return this.Area.Country == area.Country && this.Area.Name == area.Name;
		}

		public TaskStatus Status { get; protected set; }

		public bool IsSuccessful { get; protected set; }

		/// <summary>
		/// Polls once per frame, so callers resume the frame after Status becomes Done, whether by
		/// Execute finishing or by ForceFailure.
		/// </summary>
		public IEnumerator WaitToComplete ()
		{
			while (Status != TaskStatus.Done)
				yield return null;
		}

		public IEnumerator Execute (UnityEngine.MonoBehaviour owner)
		{
			Status = TaskStatus.Executing;
			yield return owner.StartCoroutine (ExecuteInternal (owner));
			Status = TaskStatus.Done;
		}

		protected abstract IEnumerator ExecuteInternal (UnityEngine.MonoBehaviour owner);

		public abstract float GetProgress ();

		public abstract void Cancel ();

		/// <summary>
		/// Marks a task that never ran as finished and failed, so anyone waiting on it through
		/// WaitToComplete is released.
		/// </summary>
		public void ForceFailure ()
		{
			Status = TaskStatus.Done;
			IsSuccessful = false;
		}

		/// <summary>
		/// Relative share of a composite's progress; downloads weigh 100, everything else 1.
		/// </summary>
		public virtual float TaskWeight { get { return 1f; } }
	}

	/// <summary>
	/// Runs its children in order. All children must use the composite's area (same country and
	/// name), because the scheduler only tracks the composite's own area.
	/// </summary>
	private class CompositeTask : Task
	{
		private Task[] children;

		public CompositeTask (FPArea area, Task[] subtasks) : base(area)
		{
			children = subtasks;
			foreach (var t in children) {
				if (!t.IsSameArea (area))
					throw new ArgumentException ("All tasks must use the same area");
			}
		}

		protected override IEnumerator ExecuteInternal (UnityEngine.MonoBehaviour owner)
		{
			for (int i = 0; i < children.Length; i++) {
				var task = children [i];
				yield return owner.StartCoroutine (task.Execute (owner));
				// After the first failure the remaining children are force-failed instead of run,
				// so a failed update check or disk-space check stops the download that follows it.
				if (!task.IsSuccessful) {
					for (int j = i + 1; j < children.Length; j++) {
						children [j].ForceFailure ();
					}
					break;
				}
			}
			IsSuccessful = children.All (c => c.IsSuccessful);
		}

		public override float GetProgress ()
		{
			// Weighted average of the children. For the LoadUpdate chain (download 100, two disk
			// operations 1 each), a download at 0.5 gives (50 + 0 + 0) / 102 ≈ 0.49.
			return children.Sum (c => c.GetProgress () * c.TaskWeight) / TaskWeight;
		}

		public override void Cancel ()
		{
			foreach (var c in children)
				c.Cancel ();
		}

		public bool ContainsDownload ()
		{
			return children.Any (c => c is TaskDownload);
		}

		public override float TaskWeight
		{
			get
			{
				return children.Sum (c => c.TaskWeight);
			}
		}
	}

	private abstract class TaskDownloadBase : Task
	{
		private DataDownloader downloader;

		public TaskDownloadBase (FPArea area) : base(area)
		{
		}

		/// <summary>
		/// Created on first use with an AssetManager pointed at this task's area and reused after
		/// that.
		/// </summary>
		protected DataDownloader dataDownloader
		{
			get
			{
				if (downloader == null)
				{
					var am = new AssetManager();
					am.SetArea(Area.Country, Area.Name);
					downloader = new DataDownloader(am, CurrentApplicationInfo.GetAmazonSettings());
				}
				return downloader;
			}
		}

		public override float GetProgress ()
		{
			return dataDownloader == null ? 0 : dataDownloader.Progress;
		}

		public override void Cancel ()
		{
			if (dataDownloader != null)
				dataDownloader.CancelDownload ();
		}
	}

	private class TaskDownload : TaskDownloadBase
	{
		public TaskDownload (FPArea area) : base(area)
		{
		}

		/// <summary>
		/// Success depends only on the result passed to DownloadComplete; the exception and
		/// progress values are filled in by DownloadFiles through the CoroutineResult holders.
		/// </summary>
		protected override IEnumerator ExecuteInternal (UnityEngine.MonoBehaviour owner)
		{
			//set status and save after that only if need, because command results in UI changes
			Area.DownloadStatus = DownloadStatus.Paused;
			FPManager.Instance.Save();

			Area.DownloadStatus = DownloadStatus.Downloading;  // saving deferred until download is completed/cancelled

			bool downloadStreamingBase = Area.IsStreaming();

			var result = new CoroutineResult<DataDownloader.Result>();
			var exception = new CoroutineResult<Exception>();
			var progress = new CoroutineResult<float>();
			yield return owner.StartCoroutine (
				dataDownloader.DownloadFiles(
   				owner,
				Area.Season == MapSeason.Summer, 
				downloadStreamingBase,
				result, exception, progress
				));

			DownloadComplete (owner, progress.val, result.val, exception.val, downloadStreamingBase);
		}

		/// <summary>
		/// FP data is saved on every outcome. IsSuccessful is true only for Success, so a cancelled
		/// download counts as a failure and stops any later steps of a composite.
		/// </summary>
		private void DownloadComplete (UnityEngine.MonoBehaviour owner, float progress, DataDownloader.Result result, Exception exception, bool downloadStreamingBase)
		{
			UnityEngine.Debug.Log("DOWNLOAD COMPLETE BEING FIRED");
			if (result != DataDownloader.Result.Success && result != DataDownloader.Result.Cancelled)
				UnityEngine.Debug.LogError ("Download of files failed (" + result + "): " + exception);

			Area.OnDownloadComplete (progress, result);

			switch (result)
			{
				case DataDownloader.Result.Success:
				AdjustController.Instance.Ski_DownloadMapFinished();
				owner.StartCoroutine (FPAreaDownloadManager.SendAreaDownloadToParse (owner, FPUserManager.Instance.CurrentUser, Area, downloadStreamingBase));
				break;
			case DataDownloader.Result.Cancelled:
				MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("MapDownloadCancel", null);
				break;
			default:
					FPErrorHandler.ReportError(result, "ModelDataManager.ErrorResult", Area.Name);
					break;
			}

			FPManager.Instance.Save ();

			IsSuccessful = result == DataDownloader.Result.Success;
		}

		public override float TaskWeight { get { return 100f; } } 
	}

	/// <summary>
	/// Fetches the download size for the area's season and streaming mode and stores it on the
	/// area. saveFPData decides whether the result is saved at the end.
	/// </summary>
	private class TaskCheckForUpdates : TaskDownloadBase
	{
		private bool saveFPData;
		private bool forceUpdateCheck;

		public TaskCheckForUpdates (FPArea area, bool saveFPData_, bool forceUpdateCheck_)
			: base(area)
		{
			saveFPData = saveFPData_;
			forceUpdateCheck = forceUpdateCheck_;
		}


		protected override IEnumerator ExecuteInternal (UnityEngine.MonoBehaviour owner)
		{
			// Counted as a success without any request, for coming-soon areas and for areas
			// already checked this session unless forceUpdateCheck is set.
			if (Area.IsComingSoonArea || (Area.ActiveDownloadInfo.HadUpdateCheck && !forceUpdateCheck)) {
				IsSuccessful = true;
				yield break;
			}

			bool downloadStreamingBase = Area.IsStreaming ();
			UnityEngine.Debug.Log ("CHECKING area data for update: " + Area.Name + " (streaming: " + downloadStreamingBase + ")");

			var result = new DataDownloader.GetDownloadSizeResult();
			yield return owner.StartCoroutine (dataDownloader.GetDownloadSize (
   				owner,
 				Area.Season == MapSeason.Summer, 
				downloadStreamingBase,
				result));
			if (result.result != DataDownloader.Result.Success) {
				UnityEngine.Debug.LogWarning (
					"Failed to get download size for area " + Area.Name + ", result: " + result.result + "\n" + result.exception);
				// but still proceed to save a snapshot of whatever we could get from FP
			} else {
				Area.SetDownloadSize (downloadStreamingBase, result);
			}

			IsSuccessful = result.result == DataDownloader.Result.Success;
			if (saveFPData)
				FPManager.Instance.Save ();
		}
	}

	private class TaskDownloadMainImage : TaskDownloadBase
	{
		public TaskDownloadMainImage (FPArea area) : base(area)
		{
		}
			
		/// <summary>
		/// Success or failure is only logged and recorded; nothing is saved here.
		/// </summary>
		protected override IEnumerator ExecuteInternal (UnityEngine.MonoBehaviour owner)
		{
			var result = new CoroutineResult<DataDownloader.Result>();
			var exception = new CoroutineResult<Exception>();

			yield return owner.StartCoroutine (dataDownloader.DownloadMainImage (owner, result, exception));
			if (result.val != DataDownloader.Result.Success) {
				UnityEngine.Debug.LogWarning ("Failed to download image for " + Area.Country + "/" + Area.Name + ". Result: " + result.val + ", " + exception.val);
			}
			IsSuccessful = result.val == DataDownloader.Result.Success;

		}
	}

	public delegate IEnumerator DiskOperation(AssetManager assetManager);

	/// <summary>
	/// Runs a caller-supplied coroutine against an AssetManager copy set to this task's area, so
	/// the shared instance's selected area is not changed. It always reports success once the
	/// operation ends, and its progress jumps from 0 to 1.
	/// </summary>
	class DiskOperationTask : Task
	{
		DiskOperation operation;

		public DiskOperationTask(FPArea area, DiskOperation operation_) : base(area)
		{
			operation = operation_;
		}

		protected override IEnumerator ExecuteInternal(UnityEngine.MonoBehaviour owner)
		{
			// setting thread to a easily graspable standalone blackbox. better way would be making global settings
			// store fixed instance of the asset manager, and this one use a (deep)copy of that one
			var am = AssetManager.Instance.Copy(AssetManager.Instance.UseLocalDataInEditor);
			am.SelectedCountry = Area.Country;
			am.SelectedArea = Area.Name;

			yield return owner.StartCoroutine(operation(am));

			IsSuccessful = true;
		}

		public override float GetProgress()
		{
			return  Status == TaskStatus.Done ? 1 : 0;
		}

		public override void Cancel()
		{
		}
	}

	/// <summary>
	/// Finishes in the frame it starts, using the sizes that an earlier update check stored on the
	/// area.
	/// </summary>
	class TaskCheckDiskSpace : Task
	{
		public TaskCheckDiskSpace(FPArea area) : base(area) { }

		public override void Cancel()
		{
		}

		public override float GetProgress()
		{
			return Status == TaskStatus.Done ? 1 : 0;
		}

		protected override IEnumerator ExecuteInternal(UnityEngine.MonoBehaviour owner)
		{
			IsSuccessful = HasEnoughDiskSpace(Area.ActiveDownloadInfo.RequiredDiskSpaceForDownload, Area.ActiveDownloadInfo.BiggestZipSize);
			yield break;
		}
	}

	#endregion

	public bool CheckForUpdatesInMapScene;

	public event Action OnStreamingDataUpdates;

	/// <summary>
	/// queueCustom holds requested tasks, newest first; queueAuto holds background tasks in run
	/// order; executing holds started tasks until Update sees them Done.
	/// </summary>
	List<Task> queueCustom = new List<Task>();
	List<Task> queueAuto = new List<Task>();
	List<Task> executing = new List<Task>();
	/// <summary>
	/// Seconds since the left mouse button was last held; auto tasks wait for more than 5.
	/// </summary>
	float noInputDuration;

	public enum DownloadStatus
	{
		//Unset or unknown value; FPArea never stores it
		Invalid = 0,
		//Map is available to download, or partially downloaded and not ready to be played
		ReadyToDownload = 1,
		//map is currently downloading
		Downloading = 2,
		//Map downloading has been paused
		Paused = 3,
		//Map is completely downloaded, see below for other completion states
		Complete = 4,

		//Occurs when download is complete and previous versions server description is different than
		//latest version's server description
		NewDataAvailable = 6,

		//The latest version of the resort MUST be installed to be played.
		//A dialog explaining the reasons why must be shown to the user

		MandatoryNewDataAvailable = 7
	}

	// automatic update check ensures the list remains up-to-date with whatever user does
	public void SetAreaList(List<FPArea> areas, bool downloadMainImages)
	{
		// Old auto tasks are dropped every call, so inside the map scene or offline the auto queue
		// ends up empty.
		queueAuto.Clear();

		if (!ExecuteAutoTasks() || !ApplicationController.instance.HasInternetConnection())
			return;

		var currentSeason = CurrentApplicationInfo.DynamicInfo.CurrentSeason;

		// Areas whose download has started come first (false sorts before true), then areas of the
		// current season, then by display name.
		var filtered = areas
			.Where(area => !area.IsComingSoonArea)
			.OrderBy(area => !area.DownloadStarted())
			.ThenBy(area => area.Season != currentSeason).ThenBy(area => area.DisplayName)
			.ToList();

		// Only the last check saves, so FP data is written once after the whole batch instead of
		// after every area.
		for (int i = 0; i < filtered.Count; i++)
			queueAuto.Add(new TaskCheckForUpdates(filtered[i], i == filtered.Count - 1, false));

		if (downloadMainImages)
			foreach (var area in filtered)
				queueAuto.Add(new TaskDownloadMainImage(area));
	}


	// other tasks
	public IEnumerator CheckAreaDataForUpdates(FPArea area, bool forceUpdateCheck)
	{
		// Inserted at the front so it starts ahead of older requests; the coroutine waits until
		// the check is done.
		var t = new TaskCheckForUpdates(area, true, forceUpdateCheck);
		queueCustom.Insert(0, t);
		yield return StartCoroutine(t.WaitToComplete());
	}

	public IEnumerator CheckAreaForRealTimeUpdates()
	{
		while (true)
		{
			while (!UIMainController.instance.IsInMapScene())
				yield return null;

			// Starts at the time the scene is entered, so the first check runs right away if
			// CheckForUpdatesInMapScene is set.
			float nextCheckTime = Time.time;
			while (UIMainController.instance.IsInMapScene())
			{
				FPArea area = UIMainController.instance.chosenArea;
				bool streaming = area.IsStreaming();

				if (Time.time >= nextCheckTime && CheckForUpdatesInMapScene)
				{

					// The next check is due 60 seconds later for streaming areas and 300 seconds
					// later for others; while the flag is off, the loop just waits in 5-second
					// steps.
					float period = (streaming ? 1 : 5) * 60; //once in a minute for online streaming areas, othewise 5 mins
					nextCheckTime += period;
				}
				else
				{
					yield return new WaitForSeconds(5);
					continue;
				}

				yield return StartCoroutine(CheckAreaDataForUpdates(area, true));

				DownloadStatus newStatus = area.DownloadStatus;

				if (newStatus == DownloadStatus.MandatoryNewDataAvailable || newStatus == DownloadStatus.NewDataAvailable)
				{
					// Streaming areas keep being checked and raise OnStreamingDataUpdates; for
					// other areas checking stops until the map scene is left and entered again.
					if (streaming)
					{
						if (OnStreamingDataUpdates != null)
							OnStreamingDataUpdates();
					}
					else
						break;
				}
			}

			while (UIMainController.instance.IsInMapScene())
				yield return null;
		}
	}

	public IEnumerator DownloadMainImage(FPArea area)
	{
		var t = new TaskDownloadMainImage(area);
		queueCustom.Insert(0, t);
		yield return StartCoroutine(t.WaitToComplete());
	}

	public interface ITask
	{
		float GetProgress ();
		void Cancel ();
		IEnumerator WaitToComplete ();
		bool IsSuccessful { get; }

	}

	/// <summary>
	/// Returns false only when stored sizes exist and the disk is too small, after the popup has
	/// been shown. Without a prior update check it queues check, disk check and download as one
	/// chain and returns true; that chain can still fail later.
	/// </summary>
	public bool TryStartDownload(FPArea area, out ITask downloadTask)
	{
		downloadTask = null;

		if (area.ActiveDownloadInfo.HadUpdateCheck)
		{
			if (!HasEnoughDiskSpace(area.ActiveDownloadInfo.RequiredDiskSpaceForDownload, area.ActiveDownloadInfo.BiggestZipSize))
				return false;

			var task = new TaskDownload(area);
			queueCustom.Insert(0, task);
			downloadTask = task;
		}
		else
		{
			// check for updates first
			var composite = new CompositeTask(area, new Task[] {
				new TaskCheckForUpdates(area, true, false),
				new TaskCheckDiskSpace(area),
				new TaskDownload(area)
			});
			queueCustom.Insert(0, composite);
			downloadTask = composite;
		}
		return true;
	}

	/// <summary>
	/// Uses a fresh AssetManager for the area's paths, removes its data and temporary zip folders,
	/// resets the file cache for streaming areas, then updates and saves the area.
	/// </summary>
	public static void Delete(ref FPArea area)
	{
		var am = new AssetManager();
		am.SetArea(area.Country, area.Name);
		PathTools.DeleteDirectory(am.GetSelectedAreaRootPath());
		PathTools.DeleteDirectory(am.GetSelectedAreaTempZipsPath());
		if (area.IsStreaming())
			DownloadableFileCache.Instance.ResetCache();

		area.AfterDataDelete();
		FPManager.Instance.Save();
	}

	public void LoadMap(FPArea area, DiskOperation loadModel, DiskOperation loadContent)
	{
		var loadMap = new CompositeTask(area, new Task[]
			{
				new DiskOperationTask(area, loadModel),
				new DiskOperationTask(area, loadContent)
			});

		queueCustom.Insert(0, loadMap);
	}

	/// <summary>
	/// loadModelTask_ lets the caller wait for the model stage. If the download fails, that task is
	/// force-failed, so the wait ends with IsSuccessful false.
	/// </summary>
	public void LoadUpdate(FPArea area, DiskOperation loadModel, DiskOperation loadContent, out ITask loadModelTask_)
	{
		var loadModelTask = new DiskOperationTask(area, loadModel);
		var loadUpdate = new CompositeTask(area, new Task[]
			{
				new TaskDownload(area),
				loadModelTask,
				new DiskOperationTask(area, loadContent)
			});

		queueCustom.Insert(0, loadUpdate);
		loadModelTask_ = loadModelTask;
	}

	/// <summary>
	/// Protect agains crash
	/// </summary>
	/// <param name="requiredDiskSpaceForDownload"></param>
	/// <returns></returns>
	public static bool HasEnoughDiskSpace(long requiredDiskSpaceForDownload, long biggestZipFileSize)
	{
		long totalDiskSpaceRequired;
		
		// Shows the disk error popup with the total it computed; callers only see the boolean.
		var spaceOK = DiskSpaceChecker (
			requiredDiskSpaceForDownload, 
			biggestZipFileSize,
			out totalDiskSpaceRequired);

		if (!spaceOK)
		{
			MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.DiskErrorMessageTitle,LocalizationUtils.DiskErrorMessageText(totalDiskSpaceRequired));

			return false;
		}

		return true;
	}

	//Disk space crash protection
	private static bool DiskSpaceChecker (long requiredDiskSpaceForDownload, long biggestZipFileSize, out long totalDiskSpaceRequired)
	{
		float freeSpace = PathTools.GetFreeDiskSpace();
		UnityEngine.Debug.Log("Free space on disk: " + freeSpace);

		// For example, 500,000,000 bytes required with a 100,000,000-byte biggest zip needs more
		// than 500,000,000 + 262,144,000 = 762,144,000 bytes free.
		totalDiskSpaceRequired = requiredDiskSpaceForDownload + Math.Max(biggestZipFileSize, vRamSpace);
		return freeSpace > totalDiskSpaceRequired;
	}

	void Start()
	{
		StartCoroutine (CheckAreaForRealTimeUpdates ());
	}

	void Update()
	{
		// Finished tasks are removed first so their areas are free for queued tasks in this same
		// frame.
		executing.RemoveAll(t => t.Status == Task.TaskStatus.Done);

		// scheduling custom tasks - should be executed as-is after a small delay
		// (to let updated UI elements become visible, for example) and in parallel with auto tasks
		for (int i = 0; i < queueCustom.Count; i++)
		{
			var ct = queueCustom[i];
			// At most one task per area runs at a time; a blocked task stays queued and is checked
			// again next frame.
			if (!executing.Any(t => t.IsSameArea(ct.Area)))
			{
				ExecuteNow(ct);
				queueCustom.RemoveAt(i--);
			}
		}

		// scheduling auto tasks - these descheduled if non-auto task is queued
		if (executing.Count == 0 && queueAuto.Count > 0 && noInputDuration > 5)
		{
			ExecuteNow(queueAuto[0]);
			queueAuto.RemoveAt(0);
		}

		if (Input.GetMouseButton (0)) {

			noInputDuration = 0;
		}else{
			noInputDuration += UnityEngine.Time.deltaTime;	
		}

	}

	bool ExecuteAutoTasks()
	{
		return !UIMainController.instance.IsInMapScene();
	}
	/// <summary>
	/// Entering the map scene drops pending background checks and saves FP data; any scene change
	/// restarts the idle timer.
	/// </summary>
	void OnLevelWasLoaded(int level)
	{
		if (!ExecuteAutoTasks())
		{
			queueAuto.Clear();

			FPManager.Instance.Save();
		}

		noInputDuration = 0;
	}

	/// <summary>
	/// Runs the coroutine on this component, so destroying it stops every running task.
	/// </summary>
	void ExecuteNow(Task t)
	{
		executing.Add(t);
		StartCoroutine(t.Execute(this));
	}

	/// <summary>
	/// Looks only at running tasks; image downloads still waiting in a queue are not counted.
	/// </summary>
	public bool AnyImageDownloadTasks(FPArea area)
	{
		return executing.Any(t => t is TaskDownloadMainImage && t.IsSameArea(area));
	}

	// equivalent of manual pause button
	public void CancelDownloads()
	{
		//clean up still pending download tasks
		queueAuto.RemoveAll(t => IsDownloadTask(t));
		queueCustom.RemoveAll(t => IsDownloadTask(t));

		// Cancelled downloads leave executing at once, so new tasks for the same area may start on
		// the next Update.
		for (int i = 0; i < executing.Count; i++)
		{
			var task = executing[i];

			if (IsDownloadTask(task))
			{
				task.Cancel();
				executing.RemoveAt(i--);
			}
		}
	}

	/// <summary>
	/// Matches a bare download or any composite with a download step, such as the chains from
	/// TryStartDownload and LoadUpdate, but not LoadMap's.
	/// </summary>
	private static bool IsDownloadTask(Task t)
	{
		var composite = t as CompositeTask;
		return t is TaskDownload || (composite != null && composite.ContainsDownload());
	}

	protected override void OnDestroy()
	{
		foreach(var t in executing)
		{
			t.Cancel();
		}
	}
}
