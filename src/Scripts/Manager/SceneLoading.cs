/*
 * Keeps one persistent loader object that waits the given seconds, records the scene name and
 * loads that scene. Create replaces any earlier loader, and Remove clears the static slot, calls
 * OnRemoved and destroys the object.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoading : MonoBehaviour
{
    private static string s_SceneName = string.Empty;

    public static SceneLoading current { get; private set; }

    public static string currSceneName { get { return s_SceneName; } }

    public bool showIcon = true;
    public Action<SceneLoading> OnRemoved;

    public static SceneLoading Create(string sceneName, float time)
    {
        // Destroying the earlier loader directly skips its Remove, so that loader's OnRemoved
        // handlers are not called.
        if (current) Destroy(current.gameObject);
        var go = new GameObject("SceneLoading");
        DontDestroyOnLoad(go);
        current = go.AddComponent<SceneLoading>();
        current.StartCoroutine(current.LoadScene(sceneName, time));
        return current;
    }

    private IEnumerator LoadScene(string sceneName, float time)
    {
        yield return new WaitForSeconds(time);
        // The name is stored only after the wait, so currSceneName still reports the previous
        // scene during the delay.
        s_SceneName = sceneName;
        SceneManager.LoadScene(sceneName);
    }

    public void Remove()
    {
        if (current == this) current = null;
        if (OnRemoved != null) OnRemoved(this);
        Destroy(gameObject);
    }
}
