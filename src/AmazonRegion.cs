/// <summary>
/// S3 region of a bucket; AmazonSettings maps each to its endpoint and URL name.
/// </summary>
public enum AmazonRegion
{
	EUWest1,
	USWest1,
}
