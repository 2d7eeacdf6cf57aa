// Stands in for Native, the game's bridge to the device's native side (billing, notifications,
// mailer, LINE, analytics): a plain device with LINE installed. Requests are logged; the billing
// stand-in answers every purchase unpaid (UiController.OnCompletePurchase with an empty product id).
using System;
using UnityEngine;

public static class Native
{
	public static void OpenURL(string url) { Debug.Log("Native.OpenURL " + url); }

	public static void TrackPageView(string path) { Debug.Log("Native.TrackPageView " + path); }

	// LINE is the one other app installed on this device (no Twitter app: its posts go to the web).
	public static bool CheckInstallPackage(string packageName) { return packageName == "jp.naver.line.android"; }

	public static void LaunchMailerInvitation(string address, string subject, string message)
	{
		Debug.Log("Native.LaunchMailerInvitation to=" + address + " subject=" + subject + " body=" + message);
	}

	public static void PostLine(string message, Action onPosted)
	{
		Debug.Log("Native.PostLine " + message);
		if (onPosted != null) Engine.Post(onPosted);
	}

	public static void ClipBoardCopy(string title, string message, string text) { Debug.Log("Native.ClipBoardCopy " + text); }

	public static void MakeLocalNotification(int id, int seconds, string subject, string message, string url)
	{
		Debug.Log("Native.MakeLocalNotification #" + id + " in " + seconds + "s: " + subject + " / " + message + " " + url);
	}

	public static void CancelLocalNotification(int id) { Debug.Log("Native.CancelLocalNotification #" + id); }

	public static void RequestPurchase(string productId)
	{
		Debug.Log("Native.RequestPurchase " + productId + " (not paid)");
		Engine.Post(() =>
		{
			var ui = GameObject.Find("UiController");
			if (ui != null) ui.SendMessage("OnCompletePurchase", string.Empty, SendMessageOptions.DontRequireReceiver);
		});
	}

	public static void RestorePurchasedItem(bool hasError) { Debug.Log("Native.RestorePurchasedItem hasError=" + hasError + " (nothing to restore)"); }

	public static void applicationQuit() { Debug.Log("Native.applicationQuit"); }
}
