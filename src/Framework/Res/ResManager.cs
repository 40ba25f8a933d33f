/*
 * Loads a resource synchronously and hands it to the callback before LoadAsync returns. A missing
 * resource reaches the callback as null.
 */
using UnityEngine;
using UnityEngine.Events;

public class ResManager
{
    private static ResManager instance;
    public static ResManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ResManager();
            }
            return instance;
        }
    }

    public void LoadAsync<T>(string path, UnityAction<T> callback) where T : Object
    {
        T res = Resources.Load<T>(path);
        if (callback != null)
        {
            callback(res);
        }
    }
}
