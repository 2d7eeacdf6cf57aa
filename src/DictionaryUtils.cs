/*
 * Extension methods on Dictionary that look up a key and, on a miss, either insert a value built
 * from the key or return the type's default without inserting.
 */
using System;
using System.Collections.Generic;

public static class DictionaryUtils
{
    public static TValue GetValueOrAddDefault<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, Func<TKey, TValue> defaultValue)
    {
        TValue v;
        if (dict.TryGetValue(key, out v))
        {
            return v;
        }
        else
        {
            v = defaultValue(key);
            dict.Add(key, v);
            return v;
        }
    }

    public static TValue GetValueOrAddNew<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key) where TValue : new()
    {
        return dict.GetValueOrAddDefault(key, k => new TValue());
    }

    public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key)
    {
        TValue v;
        dict.TryGetValue(key,out v);
        // On a miss, v keeps default(TValue), such as 0 for int or null for a reference type.
        return v;
    }

}
