// Stands in for NetworkNative, the game's bridge to the device's network / store / Google Play
// side: a plain device on Wi-Fi with no Google Play Games sign-in; the device id is made once and
// kept in PlayerPrefs; store and achievement requests are logged.
using System;
using UnityEngine;

public static class NetworkNative
{
	const string DeviceIdKey = "NetworkNative.uniqueDeviceId";
	const string VersionName = "1.0.0";
	static string s_SidToken;

	public static string getUniqueDeviceId()
	{
		var id = PlayerPrefs.GetString(DeviceIdKey, string.Empty);
		if (string.IsNullOrEmpty(id))
		{
			id = Guid.NewGuid().ToString("N");
			PlayerPrefs.SetString(DeviceIdKey, id);
			PlayerPrefs.Save();
		}
		return id;
	}

	public static string getNativeVersionName() { return VersionName; }

	public static string getDefaultUserAgent() { return "Mozilla/5.0 (Linux; Android; stand-in device) AppleWebKit/537.36 (KHTML, like Gecko) Version/" + VersionName; }

	public static bool isWifiConnected() { return true; }

	public static void setHost() { Debug.Log("NetworkNative.setHost"); }

	public static void setSidToken(string token) { s_SidToken = token; }

	public static void goReview() { Debug.Log("NetworkNative.goReview"); }

	public static void goGooglePlayMyself() { Debug.Log("NetworkNative.goGooglePlayMyself"); }

	public static void goGooglePlayGamesSignIn() { Debug.Log("NetworkNative.goGooglePlayGamesSignIn"); }

	public static bool isAchievementServicesConnected() { return false; }

	public static void showAchievementsList() { Debug.Log("NetworkNative.showAchievementsList"); }

	public static void unlockAchievement(object achievement) { Debug.Log("NetworkNative.unlockAchievement " + achievement); }
}
