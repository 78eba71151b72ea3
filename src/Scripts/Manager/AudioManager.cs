/*
 * A singleton that plays clips loaded from Resources under searchPath. It uses AudioSources on one
 * hidden GameObject that survives scene loads and is created lazily by CheckRoot. One-shot effects
 * share m_Effect, and delayed effects wait in coroutines on the HiddenRunner. PlayMusic keeps one
 * AudioSource per path, and PlayBgMusic uses m_Bg. StopAll cancels pending effects, stops and
 * removes the music sources, and can also stop the background music.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager
{
    public static readonly AudioManager Instance = new AudioManager();

    public string searchPath = GameManager.ROOT_PATH;

    private GameObject m_Root;
    private HiddenRunner m_Runner;
    private AudioSource m_Effect;
    private AudioSource m_Bg;
    private readonly Dictionary<string, AudioSource> m_Music = new Dictionary<string, AudioSource>();

    private AudioManager() { }

    private void CheckRoot()
    {
        // The root is rebuilt when it is missing or destroyed. m_Music is cleared because its
        // sources belonged to the old root.
        if (m_Root) return;
        m_Music.Clear();
        m_Runner = HiddenRunner.Create("AudioManager");
        m_Root = m_Runner.gameObject;
        m_Effect = m_Root.AddComponent<AudioSource>();
        m_Bg = m_Root.AddComponent<AudioSource>();
    }

    private AudioClip LoadClip(string path)
    {
        // A null or empty path gives a null clip, and the play methods then do nothing.
        return string.IsNullOrEmpty(path) ? null : Resources.Load<AudioClip>(searchPath + path);
    }

    public void PlaySoundEffect(string path, float volume = 1f, float delay = 0f)
    {
        PlaySoundEffect(LoadClip(path), volume, delay);
    }

    public void PlaySoundEffect(AudioClip clip, float volume, float delay)
    {
        if (!clip) return;
        CheckRoot();
        // A delayed effect runs as a coroutine on the runner, so StopAll cancels any that are
        // still waiting.
        if (delay > 0) m_Runner.StartCoroutine(PlayLater(clip, volume, delay));
        else m_Effect.PlayOneShot(clip, volume);
    }

    private IEnumerator PlayLater(AudioClip clip, float volume, float delay)
    {
        yield return new WaitForSeconds(delay);
        // The clip is checked again because it may have been destroyed during the wait.
        if (clip) m_Effect.PlayOneShot(clip, volume);
    }

    public void PlayMusic(string path, float volume = 1f, bool loop = false, bool restart = false)
    {
        var clip = LoadClip(path);
        if (!clip) return;
        CheckRoot();
        AudioSource source;
        // A source whose component was destroyed is replaced with a new one on the root.
        if (!m_Music.TryGetValue(path, out source) || !source)
        {
            source = m_Root.AddComponent<AudioSource>();
            m_Music[path] = source;
        }
        source.volume = volume;
        source.loop = loop;
        // Volume and loop are always updated, but if the same clip is already playing it continues
        // unless restart is set.
        if (source.isPlaying && source.clip == clip && !restart) return;
        source.clip = clip;
        source.Play();
    }

    public void PlayBgMusic(AudioClip clip, bool loop)
    {
        if (!clip) return;
        CheckRoot();
        m_Bg.loop = loop;
        // If the same clip is already playing it keeps going, and only loop is updated.
        if (m_Bg.isPlaying && m_Bg.clip == clip) return;
        m_Bg.clip = clip;
        m_Bg.Play();
    }

    public void StopMusicByPath(string path)
    {
        AudioSource source;
        // The null check matters because Dictionary lookups throw on a null key.
        if (path == null || !m_Music.TryGetValue(path, out source)) return;
        m_Music.Remove(path);
        if (source)
        {
            source.Stop();
            // Only the AudioSource component is destroyed, not the root it sits on.
            Object.Destroy(source);
        }
    }

    public void StopAll(bool stopBgMusic)
    {
        // Nothing has been created yet, so there is nothing to stop.
        if (!m_Root) return;
        m_Runner.StopAllCoroutines();
        m_Effect.Stop();
        // The keys are copied first because StopMusicByPath removes entries, and changing a
        // Dictionary while looping over it throws.
        foreach (var path in new List<string>(m_Music.Keys)) StopMusicByPath(path);
        if (stopBgMusic) m_Bg.Stop();
    }
}
