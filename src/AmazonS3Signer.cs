using System;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using UnityEngine;

/// <summary>
/// Presigns GET and HEAD URLs for a bucket's objects without sending any request. A signing that
/// fails is logged and gives a null URL, which the downloader takes as a connection error.
/// Used from download threads, so the client is made and replaced under a lock.
/// </summary>
public class AmazonS3Signer : TerrainFacade.AmazonS3Signer
{
	private readonly AmazonSettings settings;
	private AmazonS3Client client;
	private bool useIPv6;

	/// <summary>
	/// serviceURL is AmazonSettings.ServiceURL: an S3-compatible server used instead of Amazon's
	/// hosts (then accelerate and IPv6 do not apply).
	/// </summary>
	public AmazonS3Signer(string accessKey, string secretKey, AmazonRegion region, bool accelerate, string serviceURL = null)
	{
		settings = new AmazonSettings { AccessKey = accessKey, SecretKey = secretKey, Region = region, Accelerate = accelerate, ServiceURL = serviceURL };
	}

	/// <summary>
	/// Switches between Amazon's IPv4 and dual-stack (IPv6) hosts; the next URL is signed for the
	/// other one.
	/// </summary>
	public void ToggleIPv6()
	{
		lock (this)
		{
			useIPv6 = !useIPv6;
			client = null;
		}
	}

	public void GetPublicURLSync(string bucket, string itemName, int expiresInMin, out string url)
	{
		url = Sign(bucket, itemName, expiresInMin, HttpVerb.GET);
	}

	public void GetPublicURLsSync(string bucket, string itemName, int expiresInMin, out string urlGet, out string urlHead)
	{
		urlGet = Sign(bucket, itemName, expiresInMin, HttpVerb.GET);
		urlHead = Sign(bucket, itemName, expiresInMin, HttpVerb.HEAD);
	}

	private string Sign(string bucket, string itemName, int expiresInMin, HttpVerb verb)
	{
		try
		{
			var request = new GetPreSignedUrlRequest
			{
				BucketName = bucket,
				Key = itemName,
				Verb = verb,
				Expires = DateTime.UtcNow.AddMinutes(expiresInMin),
				// A local server is usually plain http; Amazon's hosts are https.
				Protocol = settings.ServiceURL != null && settings.ServiceURL.StartsWith("http:", StringComparison.OrdinalIgnoreCase) ? Protocol.HTTP : Protocol.HTTPS
			};
			return GetClient().GetPreSignedURL(request);
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to sign " + verb + " URL for " + bucket + "/" + itemName + ": " + e);
			return null;
		}
	}

	private AmazonS3Client GetClient()
	{
		lock (this)
		{
			if (client == null)
			{
				AmazonS3Config config = settings.GetAmazonConfig();
				if (string.IsNullOrEmpty(settings.ServiceURL))
				{
					config.UseAccelerateEndpoint = settings.Accelerate;
					config.UseDualstackEndpoint = useIPv6;
				}
				client = new AmazonS3Client(settings.GetCredentials(), config);
			}
			return client;
		}
	}
}
