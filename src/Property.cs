/*
 * Holds global build and runtime switches as static fields. The static constructor runs init once
 * before first use. When release is true, init replaces the development defaults: it sets the save
 * version, takes the language from the device, turns analytics on and debug flags off, switches to
 * the production API URL, and sets the bundle identifier when enBinary is set.
 */
using UnityEngine;
using Tallafen;

public static class Property {
	public static string BundleIdentifier = "com.example.cardgame";
	public static bool enBinary = true;
	public static string enIdentifier = "com.example.cardgame";

	/** 開発用APIURL. */
	public static string DEVELOPMENT_API_URL = "http://stg-api.game.example/";
	/** 本番用APIURL. */
	public static string PRODUCTION_API_URL = "http://stg-api.game.example/";

	public static string SAVE_VERSION = "10011";
	public static bool release = true;

	public static SystemLanguage language = SystemLanguage.Japanese;

	public static SystemLanguage targetLanguage = SystemLanguage.Japanese;

	public static int LanguageIndex = 0;

	/** Analytics機能のON/OFF */
	public static bool analytics = false;

	public static bool debugMax = false;
	public static bool debugLog = true;

	public static Vector3 screen = new Vector3( 480f, 800f, 0f );

	public static string ApiUrl = DEVELOPMENT_API_URL;

	static Property()
	{
		init();
	}
	
	public static string SaveVersion()
	{
		// Appends an underscore, so in a release build the result after init is "9999_".
		return SAVE_VERSION + "_";
	}
	
	public static void init()
	{
		if( release )
		{
			SAVE_VERSION = "9999";

			language = Application.systemLanguage;
			LanguageIndex = 0;

			analytics = true;
			debugMax = false;
			debugLog = false;

			ApiUrl = PRODUCTION_API_URL;
			if (enBinary) {
				BundleIdentifier = enIdentifier;
			}
		}
	}
}
