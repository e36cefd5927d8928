/*
 * Gives each subclass one shared component: the first read of Instance, or a read after the
 * instance was destroyed, makes a GameObject named after T, adds T to it and keeps it across scene
 * loads.
 */
using UnityEngine;
public class SingletonBehaviour<T> : MonoBehaviour
    where T : SingletonBehaviour<T>
{
    private static T mInstance;

    /// <summary>
    /// インスタンス参照用プロパティ. 初アクセス時はGameObjectを生成する
    /// </summary>
    public static T Instance
    {
        get
        {
            if(mInstance == null)
            {
                var go = new GameObject (typeof(T).Name);
                mInstance = go.AddComponent<T> ();
                GameObject.DontDestroyOnLoad (go);
            }

            return mInstance;
        }
    }
}
