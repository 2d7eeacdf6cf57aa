/*
 * Stores a serializable object in PlayerPrefs. BinaryFormatter turns the object into bytes, and
 * the bytes are saved as a Base64 string because PlayerPrefs holds only strings. Deserialize
 * reverses these steps for the same key.
 */
using UnityEngine;
using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public static class SerializeHelper
{
    public static void Serialize<T>(string prefKey, T serializableObject)
    {
        var bf = new MemoryStream();
        var formatter = new BinaryFormatter();
        formatter.Serialize(bf, serializableObject);
        string jsonStr = Convert.ToBase64String(bf.ToArray());
        PlayerPrefs.SetString(prefKey, jsonStr);
    }

    public static T Deserialize<T>(string prefKey)
    {
        // When the key is absent, default(T) is returned, which is null for reference types.
        if (!PlayerPrefs.HasKey(prefKey))
        {
            return default(T);
        }

        var formatter = new BinaryFormatter();
        string base64 = PlayerPrefs.GetString(prefKey);

        var bf = new MemoryStream(Convert.FromBase64String(base64));
        var obj = (T)formatter.Deserialize(bf);
        return obj;
    }
}
