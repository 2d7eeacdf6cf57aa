// Engine stand-in for UnityEngine.Application: scene loading through Engine, paths, plain device answers.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		internal static string s_loadedLevelName = "";
		internal static int s_loadedLevel;

		public static string loadedLevelName => s_loadedLevelName;
		/// <summary>
		/// Always Android here; Unity reports the running platform.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static int loadedLevel => s_loadedLevel;
		public static bool isPlaying => true;
		/// <summary>
		/// Always Japanese here; Unity reports the device language.
		/// </summary>
		public static SystemLanguage systemLanguage => SystemLanguage.Japanese;
		public static int targetFrameRate { get; set; } = -1;

		static string DataFolder(string sub)
		{
			string root = Environment.GetEnvironmentVariable("GAME_DATA");
			if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "game-data");
			string dir = sub.Length == 0 ? root : Path.Combine(root, sub);
			Directory.CreateDirectory(dir);
			return dir;
		}
		public static string persistentDataPath => DataFolder("");
		public static string temporaryCachePath => DataFolder("cache");

		public static void LoadLevel(string name) => Engine.LoadScene(name, false);
		public static void LoadLevel(int index) => LoadLevel(SceneName(index));
		public static void LoadLevelAdditive(string name) => Engine.LoadScene(name, true);
		public static void LoadLevelAdditive(int index) => LoadLevelAdditive(SceneName(index));
		static string SceneName(int index) => Engine.SceneNames != null && index >= 0 && index < Engine.SceneNames.Length ? Engine.SceneNames[index] : index.ToString();

		/// <summary>
		/// Only logs here; Unity opens the URL.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
	}
}
