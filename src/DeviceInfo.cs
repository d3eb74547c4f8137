using UnityEngine;

/// <summary>
/// Describes the device the game runs on (for feedback mails).
/// </summary>
public static class DeviceInfo
{
	/// <summary>
	/// The device's model name.
	/// </summary>
	public static string D()
	{
		// The string comes from Unity and is returned without any formatting or fallback.
		return SystemInfo.deviceModel;
	}
}
