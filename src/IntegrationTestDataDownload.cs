/*
 * Unity integration test of the data download flow against an S3 bucket. Start builds an
 * AssetManager for a per-device test country and area, loads credentials and creates the
 * downloader, S3 helper and FPArea that all coroutines share, then runs BeginTest. BeginTest
 * clears local data and the area's server folders, uploads the baseline Images and Zips, and runs
 * the one case chosen by the test field. Each case stages local or remote files, then compares
 * DataDownloader's size report and the area's download status with expected byte counts. A failed
 * check throws ITException, which ends the coroutine before the pass is reported.
 */
#define DALVOLIX_DEV

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;

using AssemblyCSharp;

public class IntegrationTestDataDownload : MonoBehaviour
{
	/// <summary>
	/// Thrown by AssertEquals and for an unmapped test case; throwing ends the running coroutine
	/// chain before IntegrationTest.Pass.
	/// </summary>
	private class ITException : Exception
	{
		public ITException (string msg) : base (msg)
		{
		}
	}

	public enum TestCase
	{
		DownloadSizeCheck,
		UploadIdenticalZip,
		UploadIdenticalImage,
		UpgradeFrom_1_0,
		UpgradeFrom_1_0_Update,
		UpgradeFrom_1_1,
		UpgradeFrom_1_1_Update,
		UpdateTextures,
		UpdateProceduralTextures,
		UpdateModificationDate,
		FlushDownload,
		UpgradeFrom_1_2_MissingFile,
		UpgradeFrom_1_2_IncompleteFile,
		UpgradeFrom_1_2_AppVersion1_3,
		UpgradeFrom_1_2_AppVersion1_4_Freemium,
		OldZipInTemp,
		DownloadMainImage,
		UpdateMultipleImages,
	};

	private delegate IEnumerator TestFunction ();

	/// <summary>
	/// Public so it can be chosen on the component in the Unity inspector; BeginTest looks it up in
	/// its table to pick the coroutine to run.
	/// </summary>
	public TestCase test = TestCase.DownloadSizeCheck;

	AmazonS3Helper amazon;
	AssetManager assetManager;
	AmazonSettings settings;
	DataDownloader downloader;

	/// <summary>
	/// Receives the size result in CheckDownloadSize, and its DownloadStatus is what the checks
	/// compare; its state carries over between checks within one run.
	/// </summary>
	FPArea area;

	/// <summary>
	/// Relative path, so it resolves against the process's current directory; every upload and
	/// local copy starts from here.
	/// </summary>
	const string kTestDataDir = "../Tests/IntegrationTests/DataDownload/";

	// File sizes
	const int kSGradient = 7791;
	/// <summary>
	/// Byte sizes of the test data. Cases use kSZip and kSZip2 as amounts still to download and the
	/// matching Files values as disk space needed, and kSImg as the image that counts as additional
	/// size on disk.
	/// </summary>
	const int kSTexture = 7496;
	const int kSZip = 3377;
	const int kSZipFiles = 31398;
	const int kSZip2 = 347413;
	const int kSZip2Files = 642819;
	const int kSImg = 84519;

	private void Start ()
	{
		Debug.Log ("Start: " + test);

		CurrentApplicationInfo.GetGO ().applicationType = ApplicationType.IntegrationTests;

		assetManager = new AssetManager ();
		// Hashing the device identifier and formatting it as eight hex digits gives each machine
		// its own server folder, so test runs on different devices do not delete or overwrite each
		// other's uploads.
		assetManager.SelectedCountry = "TestCountry-" + SystemInfo.deviceUniqueIdentifier.GetHashCode ().ToString ("X8");
		assetManager.SelectedArea = "TestArea";

		// Setup AmazonSettings
		settings = AssetManager.LoadXmlSerializedAsset<AmazonSettings> ("Assets/_Apps/IntegrationTests/Credentials/AmazonDev.xml", LogLevel.Exception);
		// The downloader and the S3 helper share these settings, so both read and write the same
		// bucket.
		downloader = new DataDownloader(assetManager, settings);

		amazon = new AmazonS3Helper(settings);
		area = new FPArea ();

		StartCoroutine (BeginTest ());
	}

	private IEnumerator BeginTest ()
	{
		// Clean up from the previous runs
		PathTools.DeleteDirectory (assetManager.GetPersistentDataPath ());
		// Path.GetFullPath resolves the "..", giving the TempZips folder beside the persistent
		// data folder; clearing it stops temp zips from an earlier run from changing size results.
		PathTools.DeleteDirectory (Path.GetFullPath (assetManager.GetPersistentDataPath () + "/../TempZips/"));

		// Server deletes must finish before the uploads below, or the fresh baseline could be
		// removed.
		yield return StartCoroutine (DeleteFiles (assetManager.GetSelectedAreaFTPImagesPath ()));
		yield return StartCoroutine (DeleteFiles (assetManager.GetSelectedAreaFTPZipsPath ()));

		// Upload the "Images" and "Zips" folders to the server paths of the selected area.
		yield return StartCoroutine (UploadImages ("Images"));
		// After this the server holds exactly the baseline images and zips that the expected sizes
		// in every case assume.
		yield return StartCoroutine (UploadZips ("Zips"));

		// Table of all tests

		Dictionary<TestCase, TestFunction> tests =
			new Dictionary<TestCase, TestFunction> {
				{ TestCase.DownloadSizeCheck,				TestCase_DownloadSizeCheck				},
				{ TestCase.UploadIdenticalZip,				TestCase_UploadIdenticalZip				},
				{ TestCase.UploadIdenticalImage,			TestCase_UploadIdenticalImage			},
				{ TestCase.UpgradeFrom_1_0,					TestCase_UpgradeFrom_1_0				},
				{ TestCase.UpgradeFrom_1_0_Update,			TestCase_UpgradeFrom_1_0_Update			},
				{ TestCase.UpgradeFrom_1_1,					TestCase_UpgradeFrom_1_1				},
				{ TestCase.UpgradeFrom_1_1_Update,			TestCase_UpgradeFrom_1_1_Update			},
				{ TestCase.UpdateTextures,					TestCase_UpdateTextures					},
				{ TestCase.UpdateProceduralTextures,		TestCase_UpdateProceduralTextures		},
				{ TestCase.UpdateModificationDate,			TestCase_UpdateModificationDate			},
				{ TestCase.FlushDownload,					TestCase_FlushDownload					},
				{ TestCase.UpgradeFrom_1_2_MissingFile,		TestCase_UpgradeFrom_1_2_MissingFile	},
				{ TestCase.UpgradeFrom_1_2_IncompleteFile,	TestCase_UpgradeFrom_1_2_IncompleteFile	},
				{ TestCase.UpgradeFrom_1_2_AppVersion1_3,	TestCase_UpgradeFrom_1_2_AppVersion1_3	},
				{ TestCase.UpgradeFrom_1_2_AppVersion1_4_Freemium,	TestCase_UpgradeFrom_1_2_AppVersion1_4_Freemium	},
				{ TestCase.OldZipInTemp,					TestCase_OldZipInTemp					},
				{ TestCase.DownloadMainImage,				TestCase_DownloadMainImage				},
				{ TestCase.UpdateMultipleImages,			TestCase_UpdateMultipleImages			},
			};

		TestFunction fun;

		// An enum value missing from the table throws ITException instead of silently passing.
		if (tests.TryGetValue (test, out fun))
		{
			yield return StartCoroutine (fun ());
		}
		else
		{
			throw new ITException ("Unknown test type: " + test);
		}

		// Reached only if the chosen case finished without throwing.
		IntegrationTest.Pass (gameObject);
	}

	private IEnumerator DeleteFiles (string serverPath)
	{
		CoroutineResult<bool> success = new CoroutineResult<bool> ();
		// The helper runs as its own coroutine and reports through success, so the value is read
		// only after the yield returns.
		yield return StartCoroutine (amazon.DeleteFiles (this, settings.Bucket, serverPath, success));
		AssertEquals ("DeleteFiles (" + serverPath + ") Success", true, success.val);
	}

	// Uploads all files in the specified folder to the zips folder of the selected area
	private IEnumerator UploadZips (string folder)
	{
		yield return StartCoroutine (UploadFiles (kTestDataDir + folder + "/", assetManager.GetSelectedAreaFTPZipsPath () + "/"));
	}

	// Uploads all files in the specified folder to the images folder of the selected area
	private IEnumerator UploadImages (string folder)
	{
		yield return StartCoroutine (UploadFiles (kTestDataDir + folder + "/", assetManager.GetSelectedAreaFTPImagesPath () + "/"));
	}

	// Wrapper for DataDownloader.GetDownloadSize
	private IEnumerator CheckDownloadSize (string name, int expectedRemainingDownloadSize, int expectedRequiredDiskSpace, int expectedTotalCurrentPackageSizeOnDisk, int expectedAdditionalSizeOnDisk, bool expectedForceUpdate, ModelDataManager.DownloadStatus expectedDownloadStatus)
	{
		DataDownloader.GetDownloadSizeResult result = new DataDownloader.GetDownloadSizeResult ();

		// Passed to both GetDownloadSize and SetDownloadSize so the query and the area use the
		// same mode.
		const bool downloadStreamingBase = false;

		yield return StartCoroutine (downloader.GetDownloadSize (this, false, downloadStreamingBase, result));

		AssertEquals (name + " exception: ", null, result.exception);
		AssertEquals (name + " success: ", DataDownloader.Result.Success, result.result);

		// Calculate the download size using the same routine as ModelDownload. This is a bit naughty but prevents copy+paste errors.
		long remainingDownloadSize;
		long requiredDiskSpace;
		long biggestZipFileSize;
		long totalCurrentSizeOnDisk;
		long totalCurrentPackageSizeOnDisk;
		bool anyZipRemaining; // Unused
		result.CalculateDownloadSize (out remainingDownloadSize, out requiredDiskSpace, out biggestZipFileSize, out totalCurrentSizeOnDisk, out totalCurrentPackageSizeOnDisk, out anyZipRemaining);

		// Updates area from the same result, so the DownloadStatus check below reflects this
		// query.
		area.SetDownloadSize (downloadStreamingBase, result);

		AssertEquals (name + " remainingDownloadSize: ", expectedRemainingDownloadSize, remainingDownloadSize);
		AssertEquals (name + " requiredDiskSpace: ", expectedRequiredDiskSpace, requiredDiskSpace);
		AssertEquals (name + " totalCurrentPackageSizeOnDisk: ", expectedTotalCurrentPackageSizeOnDisk, totalCurrentPackageSizeOnDisk);
		// The expected total on disk is the package size plus the extra amount, e.g. 251184 +
		// kSImg (84519) = 335703 after the first full download.
		AssertEquals (name + " totalCurrentSizeOnDisk: ", expectedTotalCurrentPackageSizeOnDisk + expectedAdditionalSizeOnDisk, totalCurrentSizeOnDisk);
		AssertEquals (name + " forceUpdate: ", expectedForceUpdate, result.forceUpdate);
		AssertEquals (name + " area.DownloadStatus: ", expectedDownloadStatus, area.DownloadStatus);
	}

	// Wrapper for CheckDownloadSize with download in the middle
	private IEnumerator CheckDownloadSize (string name, int expectedRemainingDownloadSizeP1, int expectedRequiredDiskSpaceP1, int expectedTotalCurrentPackageSizeOnDiskP1, int expectedAdditionalSizeOnDiskP1, bool expectedForceUpdateP1, ModelDataManager.DownloadStatus expectedDownloadStatusP1, int expectedRemainingDownloadSizeP2, int expectedRequiredDiskSpaceP2, int expectedTotalCurrentPackageSizeOnDiskP2, int expectedAdditionalSizeOnDiskP2, ModelDataManager.DownloadStatus expectedDownloadStatusP2)
	{
		yield return StartCoroutine (CheckDownloadSize (name + " (before)", expectedRemainingDownloadSizeP1, expectedRequiredDiskSpaceP1, expectedTotalCurrentPackageSizeOnDiskP1, expectedAdditionalSizeOnDiskP1, expectedForceUpdateP1, expectedDownloadStatusP1));
		yield return StartCoroutine (DownloadFiles ());
		// The second check always expects forceUpdate false, since a successful download should
		// leave nothing mandatory pending.
		yield return StartCoroutine (CheckDownloadSize (name + " (after)", expectedRemainingDownloadSizeP2, expectedRequiredDiskSpaceP2, expectedTotalCurrentPackageSizeOnDiskP2, expectedAdditionalSizeOnDiskP2, false, expectedDownloadStatusP2));
	}

	private IEnumerator DownloadFiles ()
	{
		CoroutineResult<DataDownloader.Result> result = new CoroutineResult<DataDownloader.Result> ();
		CoroutineResult<Exception> exception = new CoroutineResult<Exception> ();
		CoroutineResult<float> progress = new CoroutineResult<float> ();
	
		const bool downloadStreamingBase = false;

		// Reports through three holders; progress is created only because the call needs it and is
		// never checked.
		yield return StartCoroutine (downloader.DownloadFiles (this, false, downloadStreamingBase, result, exception, progress));

		AssertEquals ("DownloadFiles exception", null, exception.val);
		AssertEquals ("DownloadFiles success", DataDownloader.Result.Success, result.val);
	}

	private IEnumerator UploadFiles (string srcDir, string amazonDir)
	{
		CoroutineResult<bool> success = new CoroutineResult<bool> ();
		yield return StartCoroutine (amazon.UploadFiles (this, srcDir, settings.Bucket, amazonDir, success));
		AssertEquals ("UploadFiles (" + srcDir + ")", true, success.val);
	}

	// Helper function: Asserts if the specified values are not equal
	private void AssertEquals<T> (string name, T x, T y)
	{
		// T is inferred from both arguments, so an int expected value against a long result
		// compares as long. EqualityComparer handles null, which lets the exception checks pass
		// null as the expected value.
		if (! EqualityComparer<T>.Default.Equals (x, y))
		{
			throw new ITException (name + ": Values are not equal: " + x + " != " + y);
		}
	}

	// Copy a directory of zips to the "local" directory (where the app stores zips). Folder specifies a subdirectory under LocalPackages.
	private void CopyLocalZips (string folder)
	{
		CopyLocalFiles (kTestDataDir + "LocalPackages/" + folder, assetManager.GetSelectedAreaPersistentPath ());
	}

	// As above, mapping to the "images" directory
	private void CopyLocalImages (string folder)
	{
		// The false argument to GetSelectedAreaImagePath is passed through unchanged.
		CopyLocalFiles (kTestDataDir + "LocalImages/" + folder, assetManager.GetSelectedAreaImagePath (false));
	}

	private void CopyLocalTemp (string folder)
	{
		CopyLocalFiles (kTestDataDir + "LocalTemp/" + folder, assetManager.GetSelectedAreaTempZipsPath ());
	}

	// Copy a directory of files to the destination directory
	private void CopyLocalFiles (string src, string dst)
	{
		// The destination is created first so the recursive copy has somewhere to write on a
		// freshly wiped device.
		PathTools.CreateDirectoryRecursive (dst);
		PathTools.CopyFilesRecursively (src, dst);
	}

	private IEnumerator TestCase_DownloadSizeCheck ()
	{
		// Before any download 111535 bytes remain and 335703 bytes of disk are needed, which
		// equals the 251184 package bytes plus the 84519-byte image found on disk afterwards.
		yield return StartCoroutine (CheckDownloadSize ("Initial", 111535, 335703, 0, 0, true, ModelDataManager.DownloadStatus.ReadyToDownload, 0, 0, 251184, kSImg, ModelDataManager.DownloadStatus.Complete));
		yield return StartCoroutine (UploadZips ("UpdateMapObjects"));
		// After UpdateMapObjects is uploaded, kSZip2 must be fetched and 611421 bytes are needed,
		// so the package grows from 251184 to 862605 bytes.
		yield return StartCoroutine (CheckDownloadSize ("Update", kSZip2, 611421, 251184, kSImg, false, ModelDataManager.DownloadStatus.NewDataAvailable, 0, 0, 862605, kSImg, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_UploadIdenticalZip ()
	{
		// Uploading identical data afterwards must leave the status Complete with nothing left to
		// download.
		yield return StartCoroutine (DownloadFiles ());
		yield return StartCoroutine (CheckDownloadSize ("Initial", 0, 0, 251184, kSImg, false, ModelDataManager.DownloadStatus.Complete));
		yield return StartCoroutine (UploadZips ("Zips"));
		yield return StartCoroutine (CheckDownloadSize ("Update", 0, 0, 251184, kSImg, false, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_UploadIdenticalImage ()
	{
		yield return StartCoroutine (DownloadFiles ());
		yield return StartCoroutine (CheckDownloadSize ("Initial", 0, 0, 251184, kSImg, false, ModelDataManager.DownloadStatus.Complete));
		yield return StartCoroutine (UploadImages ("Images"));
		yield return StartCoroutine (CheckDownloadSize ("Update", 0, 0, 251184, kSImg, false, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_UpgradeFrom_1_0 ()
	{
		CopyLocalImages ("1.0");
		CopyLocalZips ("1.0");
		// With the local 1.0 data (46685 package bytes) the required space is 204499, which is
		// what it takes to reach 251184; the status is Paused instead of ReadyToDownload.
		yield return StartCoroutine (CheckDownloadSize ("Initial", 111535, 204499, 46685, kSImg, false, ModelDataManager.DownloadStatus.Paused, 0, 0, 251184, kSImg, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_UpgradeFrom_1_0_Update ()
	{
		CopyLocalImages ("1.0");
		CopyLocalZips ("1.0");
		yield return StartCoroutine (UploadZips ("UpdateMapObjects"));
		// Same starting point plus the server update: 46685 + 815920 = 862605, matching the full
		// updated package.
		yield return StartCoroutine (CheckDownloadSize ("Initial", 455571, 815920, 46685, kSImg, false, ModelDataManager.DownloadStatus.Paused, 0, 0, 862605, kSImg, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_UpgradeFrom_1_1 ()
	{
		CopyLocalImages ("1.1");
		CopyLocalZips ("1.1");
		// With 1.1 data only the image (kSImg) is left to download and no package space is needed,
		// so the package size stays 46685.
		yield return StartCoroutine (CheckDownloadSize ("Initial", kSImg, 0, 46685, kSImg, false, ModelDataManager.DownloadStatus.Paused, 0, 0, 46685, kSImg, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_UpgradeFrom_1_1_Update ()
	{
		CopyLocalImages ("1.1");
		CopyLocalZips ("1.1");
		yield return StartCoroutine (UploadZips ("UpdateMapObjects"));
		// Here the needed space is kSZip2Files: 46685 + 642819 = 689504 after the download.
		yield return StartCoroutine (CheckDownloadSize ("Initial", 431932, kSZip2Files, 46685, kSImg, false, ModelDataManager.DownloadStatus.Paused, 0, 0, 689504, kSImg, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_UpdateTextures ()
	{
		yield return StartCoroutine (DownloadFiles ());
		yield return StartCoroutine (CheckDownloadSize ("Initial", 0, 0, 251184, kSImg, false, ModelDataManager.DownloadStatus.Complete));
		yield return StartCoroutine (UploadZips ("UpdateTextures"));
		// Only the before check runs; the expected values match TestCase_DownloadSizeCheck's
		// Update step.
		yield return StartCoroutine (CheckDownloadSize ("Update", kSZip2, 611421, 251184, kSImg, false, ModelDataManager.DownloadStatus.NewDataAvailable));
	}

	private IEnumerator TestCase_UpdateProceduralTextures ()
	{
		yield return StartCoroutine (DownloadFiles ());
		yield return StartCoroutine (CheckDownloadSize ("Initial", 0, 0, 251184, kSImg, false, ModelDataManager.DownloadStatus.Complete));
		yield return StartCoroutine (UploadZips ("UpdateProceduralTextures"));
		// This upload and the modification-date one below must not count as new data, so both stay
		// Complete with 0 to download.
		yield return StartCoroutine (CheckDownloadSize ("Update", 0, 0, 251184, kSImg, false, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_UpdateModificationDate ()
	{
		yield return StartCoroutine (DownloadFiles ());
		yield return StartCoroutine (CheckDownloadSize ("Initial", 0, 0, 251184, kSImg, false, ModelDataManager.DownloadStatus.Complete));
		yield return StartCoroutine (UploadZips ("UpdateModificationDate"));
		yield return StartCoroutine (CheckDownloadSize ("Update", 0, 0, 251184, kSImg, false, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_FlushDownload ()
	{
		AmazonS3Helper amazonS3Helper = new AmazonS3Helper(settings);

		string fileName = BigMapResources.ZipType.Heightmaps + ".zip.zipmeta";
		string amazonPath = assetManager.GetSelectedAreaFTPZipsPath() + "/" + fileName;

		string getUrl;
		// Gets a URL to fetch the zipmeta of the Heightmaps zip over HTTP, skipping the S3
		// helper's upload and download coroutines.
		amazonS3Helper.GetPublicURL (settings.Bucket, amazonPath, 1, out getUrl);

		string localFilePath = assetManager.GetPersistentDataPath() + "/" + fileName;
		Debug.Log (localFilePath);

		// Repeat 100 times.
		for (int i = 0; i < 100; i++)
		{
			// 391 is the actual length of the remote file. Outputs are saved to a different location than normal.
			string saveToPath = PathTools.GetFilePathWithoutExtension (localFilePath) + "_" + i + ".zipmeta";

			// Each iteration writes to its own numbered file, and a file left from an earlier run
			// is removed first so the size check sees only this iteration's output.
			if (File.Exists (saveToPath))
			{
				File.Delete (saveToPath);
			}
			RemoteFile.GetFileInfoFromFilePolicy policy = new RemoteFile.GetFileInfoFromFilePolicy (getUrl, saveToPath);
			policy.GetHeadInfo (new RemoteFile.AbortDownload ());
			// 391L keeps T as long to match FileInfo.Length; each of the 100 head requests must
			// leave the complete file on disk.
			AssertEquals ("File size", 391L, new FileInfo (saveToPath).Length);
		}

		// Makes the method an iterator so it fits the TestFunction table; all the work above runs
		// synchronously.
		yield return null;
	}

	private IEnumerator TestCase_UpgradeFrom_1_2_MissingFile ()
	{
		CopyLocalImages ("1.2");
		CopyLocalZips ("1.2_MissingFile");
		// The three 1.2 cases share one expectation: kSZip is downloaded, forceUpdate is true, and
		// the package doubles from 31398 to 62796 bytes.
		yield return StartCoroutine (CheckDownloadSize ("Initial", kSZip, kSZipFiles, kSZipFiles, kSImg, true, ModelDataManager.DownloadStatus.MandatoryNewDataAvailable, 0, 0, 62796, kSImg, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_UpgradeFrom_1_2_AppVersion1_4_Freemium ()
	{
		CopyLocalImages ("1.2");
		CopyLocalZips ("1.2_AppVersion1.4_Freemium");
		yield return StartCoroutine (CheckDownloadSize ("Initial", kSZip, kSZipFiles, kSZipFiles, kSImg, true, ModelDataManager.DownloadStatus.MandatoryNewDataAvailable, 0, 0, 62796, kSImg, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_UpgradeFrom_1_2_IncompleteFile ()
	{
		CopyLocalImages ("1.2");
		CopyLocalZips ("1.2_IncompleteFile");
		yield return StartCoroutine (CheckDownloadSize ("Initial", kSZip, kSZipFiles, kSZipFiles, kSImg, true, ModelDataManager.DownloadStatus.MandatoryNewDataAvailable, 0, 0, 62796, kSImg, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_UpgradeFrom_1_2_AppVersion1_3 ()
	{
		CopyLocalImages ("1.2");
		CopyLocalZips ("1.2_AppVersion1.3");
		yield return StartCoroutine (UploadZips ("UpdateMapObjects"));
		// Unlike the other 1.2 cases this one is not forced: 31398 + 642819 = 674217 after
		// downloading kSZip2.
		yield return StartCoroutine (CheckDownloadSize ("Initial", kSZip2, kSZip2Files, kSZipFiles, kSImg, false, ModelDataManager.DownloadStatus.Paused, 0, 0, 674217, kSImg, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_OldZipInTemp ()
	{
		CopyLocalTemp ("MapObjects");
		// A 3902-byte zip staged in the temp folder counts as extra size on disk and lowers the
		// needed space from 335703 to 331801.
		yield return StartCoroutine (CheckDownloadSize ("Initial", 111535, 331801, 0, 3902, true, ModelDataManager.DownloadStatus.ReadyToDownload, 0, 0, 251184, kSImg, ModelDataManager.DownloadStatus.Complete));
	}

	private IEnumerator TestCase_DownloadMainImage ()
	{
		yield return StartCoroutine (CheckDownloadSize ("Initial", 111535, 335703, 0, 0, true, ModelDataManager.DownloadStatus.ReadyToDownload));

		CoroutineResult<DataDownloader.Result> result = new CoroutineResult<DataDownloader.Result> ();
		CoroutineResult<Exception> exception = new CoroutineResult<Exception> ();

		yield return StartCoroutine (downloader.DownloadMainImage (this, result, exception));

		AssertEquals ("Result", DataDownloader.Result.Success, result.val);
		// Fetching only the main image takes kSImg off both figures: 111535 − 84519 = 27016 left
		// to download, and 335703 − 84519 = 251184 needed, while the status stays ReadyToDownload.
		yield return StartCoroutine (CheckDownloadSize ("After main image", 27016, 251184, 0, kSImg, true, ModelDataManager.DownloadStatus.ReadyToDownload));
	}

	private IEnumerator TestCase_UpdateMultipleImages ()
	{
		yield return StartCoroutine (DownloadFiles ());
		// Setting the status by hand before the check means the NewDataAvailable expected below
		// has to come from the newly uploaded images.
		area.DownloadStatus = ModelDataManager.DownloadStatus.Complete;
		yield return StartCoroutine (UploadImages ("ImagesMultiple"));
		// The 15287 bytes of new images are both the download and the disk needed, and afterwards
		// they are the additional size on disk.
		yield return StartCoroutine (CheckDownloadSize ("Initial", 15287, 15287, 251184, 0, false, ModelDataManager.DownloadStatus.NewDataAvailable, 0, 0, 251184, 15287, ModelDataManager.DownloadStatus.Complete));
	}
}
