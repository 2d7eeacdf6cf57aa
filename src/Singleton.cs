/*
 * Gives each MonoBehaviour subclass T one shared scene instance, reached through I. Its Init hook
 * runs once, when that instance is first registered.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T instance;

    public static T GetInstance()
    {
        return I;
    }

    public static T I
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }
            // With no instance registered, the scene is searched. If no T is found, null is
            // returned and the search runs again on the next call.
            instance = (T)FindObjectOfType(typeof(T));
            if (instance == null)
            {
                return null;
            }
            instance.Init();
            return instance;
        }
    }

    protected virtual void Awake()
    {
        if (instance == null)
        {
            instance = this as T;
            instance.Init();
        }
    }

    static string s = "a";

    static T createInstance()
    {
        T t = null;
        lock (s)
        {
            if (instance != null)
            {
                return instance;
            }
            t = (T)FindObjectOfType(typeof(T));
            t.Init();
        }
        instance = t;
        return instance;
    }

    protected virtual void Init()
    {
    }

    void OnApplicationQuit()
    {
        instance = null;
    }
}
