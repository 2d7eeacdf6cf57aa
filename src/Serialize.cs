using UnityEngine;

/// <summary>
/// PlayerPrefsへのオブジェクト保存(SerializeHelperの形式)。Save()でディスクへ書き出す。
/// </summary>
public static class Serialize
{
	public static T Load<T>(string prefKey)
	{
		return SerializeHelper.Deserialize<T>(prefKey);
	}

	public static void Save<T>(string prefKey, T serializableObject)
	{
		SerializeHelper.Serialize<T>(prefKey, serializableObject);
	}

	/// <summary>
	/// Writes what was saved so far to disk.
	/// </summary>
	public static void Save()
	{
		PlayerPrefs.Save();
	}
}
