/*
 * Plays a frame sequence on the sibling DynamicAsset by assigning each entry of path to its url
 * every `during` seconds, then either loops or stops and fires onComplete at the end.
 */
using UnityEngine;

public class DynamicAssetAnim : MonoBehaviour
{
    public float during = 0.5f;
    public bool isLoop=true;
    public bool isAutoPlay=true;
    public System.Action onComplete;

    public string[] path;

    private DynamicAsset m_da;
    private float m_time;
    private int m_index;

    private bool m_IsPlaying;
    private bool m_IsLoadingAsset;

    /// <summary>
    /// The onInited listener clears the loading flag, so Update's timer pauses until each frame's
    /// asset is ready.
    /// </summary>
    void Start()
    {
        if (isAutoPlay)
        {
            m_IsPlaying = true;
        }

        m_da = GetComponent<DynamicAsset>();

        m_da.onInited.AddListener(delegate ()
        {
            m_IsLoadingAsset = false;
        });
    }

    /// <summary>
    /// Play does not load path[0]; the first switch happens after `during` and goes to path[1].
    /// </summary>
    public void Play()
    {
        Stop();
        m_IsPlaying = true;
        m_IsLoadingAsset = false;
    }

    public void Stop()
    {
        m_IsPlaying = false;
        m_index = 0;
        m_time = 0;
        m_IsLoadingAsset = false;
    }

    public void Clear()
    {
        if (m_da)
        {
            m_da.url = string.Empty;
        }
        m_IsLoadingAsset = false;
    }

    void Update()
    {
        if (!m_IsPlaying) return;
        if (m_IsLoadingAsset) return;

        m_time += Time.deltaTime;

        // Example: with three paths and during 0.5, frames 1 and 2 follow 0.5 s after each load;
        // index 3 wraps to 0 and reloads path[0] when looping, otherwise playback stops and
        // onComplete fires.
        if (m_time > during)
        {
            m_index++;

            if (m_index >= path.Length)
            {
                m_index = 0;
                if (isLoop)
                {
                    m_index = 0;
                    m_IsLoadingAsset = true;
                    m_da.url = path[m_index];
                    m_time = 0;
                }
                else
                {
                    m_IsPlaying = false;
                    if (onComplete !=null)
                        onComplete();
                }
            }
            else
            {
                m_IsLoadingAsset = true;
                m_da.url = path[m_index];
                m_time = 0;
            }
        }
    }
}
