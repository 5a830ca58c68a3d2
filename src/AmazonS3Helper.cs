using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using UnityEngine;

/// <summary>
/// Works on the bucket the settings name (or the server of their ServiceURL). The coroutines run
/// the requests in the background, wait frame by frame, and report through success.
/// </summary>
public class AmazonS3Helper
{
	/// <summary>
	/// S3 deletes at most this many keys per request.
	/// </summary>
	private const int kMaxDeleteBatch = 1000;

	private readonly AmazonSettings settings;
	private readonly AmazonS3Signer signer;
	private AmazonS3Client client;

	public AmazonS3Helper(AmazonSettings settings)
	{
		this.settings = settings;
		signer = new AmazonS3Signer(settings.AccessKey, settings.SecretKey, settings.Region, settings.Accelerate, settings.ServiceURL);
	}

	private AmazonS3Client Client
	{
		get
		{
			if (client == null)
			{
				client = settings.CreateClient();
			}
			return client;
		}
	}

	public void GetPublicURL(string bucket, string itemName, int expiresInMin, out string url)
	{
		signer.GetPublicURLSync(bucket, itemName, expiresInMin, out url);
	}

	public void GetPublicURLs(string bucket, string itemName, int expiresInMin, out string urlGet, out string urlHead)
	{
		signer.GetPublicURLsSync(bucket, itemName, expiresInMin, out urlGet, out urlHead);
	}

	/// <summary>
	/// Deletes every object whose key starts with serverPath, so "a/Content" takes "a/Content.zip"
	/// and "a/Content/..." with it. Nothing to delete counts as success.
	/// </summary>
	public IEnumerator DeleteFiles(MonoBehaviour owner, string bucket, string serverPath, CoroutineResult<bool> success)
	{
		var keys = new List<KeyVersion>();
		var listRequest = new ListObjectsV2Request { BucketName = bucket, Prefix = serverPath };
		while (true)
		{
			Task<ListObjectsV2Response> list = Client.ListObjectsV2Async(listRequest);
			yield return owner.StartCoroutine(WaitFor(list, "List " + bucket + "/" + serverPath, success));
			if (!success.val) yield break;

			if (list.Result.S3Objects != null)
			{
				foreach (S3Object obj in list.Result.S3Objects)
				{
					keys.Add(new KeyVersion { Key = obj.Key });
				}
			}
			if (list.Result.IsTruncated != true) break;
			listRequest.ContinuationToken = list.Result.NextContinuationToken;
		}

		for (int i = 0; i < keys.Count; i += kMaxDeleteBatch)
		{
			var deleteRequest = new DeleteObjectsRequest { BucketName = bucket, Objects = keys.GetRange(i, Math.Min(kMaxDeleteBatch, keys.Count - i)) };
			Task<DeleteObjectsResponse> delete = Client.DeleteObjectsAsync(deleteRequest);
			yield return owner.StartCoroutine(WaitFor(delete, "Delete " + bucket + "/" + serverPath, success));
			if (!success.val) yield break;
		}
		Debug.Log("Deleted " + keys.Count + " objects under " + bucket + "/" + serverPath);
	}

	/// <summary>
	/// Uploads every file under srcDir (subfolders too) to serverDir plus its relative path; stops
	/// at the first failure.
	/// </summary>
	public IEnumerator UploadFiles(MonoBehaviour owner, string srcDir, string bucket, string serverDir, CoroutineResult<bool> success)
	{
		if (!Directory.Exists(srcDir))
		{
			Debug.LogError("Upload folder doesn't exist: " + srcDir);
			success.val = false;
			yield break;
		}

		success.val = true;
		string root = Path.GetFullPath(srcDir);
		foreach (string filePath in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
		{
			string key = serverDir + Path.GetRelativePath(root, filePath).Replace('\\', '/');
			yield return owner.StartCoroutine(UploadFileCo(owner, filePath, bucket, key, success));
			if (!success.val) yield break;
		}
	}

	public IEnumerator UploadFileCo(MonoBehaviour owner, string filePath, string bucket, string key, CoroutineResult<bool> success)
	{
		Task<PutObjectResponse> put = Client.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = key, FilePath = filePath });
		yield return owner.StartCoroutine(WaitFor(put, "Upload " + filePath + " to " + bucket + "/" + key, success));
	}

	private static IEnumerator WaitFor(Task task, string action, CoroutineResult<bool> success)
	{
		while (!task.IsCompleted)
		{
			yield return null;
		}

		success.val = task.Status == TaskStatus.RanToCompletion;
		if (!success.val)
		{
			Debug.LogError(action + " failed: " + task.Exception);
		}
	}
}
