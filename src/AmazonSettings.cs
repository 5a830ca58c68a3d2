/*
 * Holds S3 account settings and turns them into an AWS SDK client. GetAmazonConfig picks either
 * the region's endpoint or a custom ServiceURL, GetCredentials wraps the key pair, and
 * CreateClient combines both. Only the EUWest1 and USWest1 regions are mapped, and any other
 * Region value makes the region lookups throw ArgumentException.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using UnityEngine;

public class AmazonSettings
{

  public string AccessKey { get; set; }
  public string SecretKey { get; set; }
  public AmazonRegion Region { get; set; }
  public string Bucket { get; set; }

  public bool Accelerate { get; set; }

	/// <summary>
	/// Optional endpoint of an S3-compatible server (e.g. http://127.0.0.1:5000); when set it is
	/// used instead of the region's Amazon host, with path-style bucket addressing.
	/// </summary>
  public string ServiceURL { get; set; }

	public RegionEndpoint GetRegionEndpoint() {
		switch(Region)
		{
		case AmazonRegion.EUWest1: return RegionEndpoint.EUWest1;
		case AmazonRegion.USWest1: return RegionEndpoint.USWest1;
		default: throw new ArgumentException("Unknown region type: " + Region);
		}
	}

	/// <summary>
	/// Returns the SDK region name for the enum value; GetAmazonConfig uses it as the signing
	/// region when a custom endpoint replaces the region endpoint.
	/// </summary>
	public static string RegionToUrl (AmazonRegion region){
		switch(region)
		{
		case AmazonRegion.EUWest1: return "eu-west-1";
		case AmazonRegion.USWest1: return "us-west-1";
		default: throw new ArgumentException("Unknown region type: " + region);
		}
	}
	public AWSCredentials GetCredentials() {
		return new BasicAWSCredentials(AccessKey, SecretKey);
	}

	public AmazonS3Config GetAmazonConfig() {
      var config = new AmazonS3Config();

		// Even with a ServiceURL set, Region must be one of the two mapped values, because
		// RegionToUrl still runs to fill the authentication region.
		if (string.IsNullOrEmpty(ServiceURL)) {
			config.RegionEndpoint = GetRegionEndpoint();
		} else {
			config.ServiceURL = ServiceURL;
			config.ForcePathStyle = true;
			config.AuthenticationRegion = RegionToUrl(Region);
		}
		return config;
	}
	public AmazonS3Client CreateClient()
	{
		// Replaces the process-wide ServicePointManager callback on every call, so it governs all
		// HTTPS traffic on that web stack; a certificate passes only when there are no SSL policy
		// errors.
		ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(delegate(object aSender, X509Certificate aCertificate, X509Chain aChain, SslPolicyErrors aSslPolicyErrors)
		{
			return aSslPolicyErrors == SslPolicyErrors.None;
		});
		return new AmazonS3Client(GetCredentials(), GetAmazonConfig());
	}

	public override string ToString ()
	{
		return AccessKey + SecretKey + Region;
	}
	
	/// <summary>
	/// Two instances with the same key pair and region produce the same hash, because it is taken
	/// from the concatenated ToString text.
	/// </summary>
	public override int GetHashCode ()
	{
		return ToString().GetHashCode();
	}
}
