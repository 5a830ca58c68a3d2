using System;

/// <summary>
/// One location message; it is sent as JSON (public fields), one per publish.
/// </summary>
[Serializable]
public class MessageLocation
{
	public string parseUserId = string.Empty;
	public float latitude;
	public float longitude;

	public MessageLocation()
	{
	}

	public MessageLocation(string parseUserId, float latitude, float longitude)
	{
		this.parseUserId = parseUserId;
		this.latitude = latitude;
		this.longitude = longitude;
	}
}
