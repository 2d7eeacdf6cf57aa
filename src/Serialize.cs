/// <summary>
/// PlayerPrefsへのオブジェクト保存。SerializeHelperの形式で保存する。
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
}
