/*
 * An empty MonoBehaviour on a GameObject kept across scene loads; AudioManager runs its coroutines
 * on it.
 */
using UnityEngine;

internal class HiddenRunner : MonoBehaviour
{
    internal static HiddenRunner Create(string name)
    {
        var go = new GameObject(name);
        DontDestroyOnLoad(go);
        return go.AddComponent<HiddenRunner>();
    }
}
