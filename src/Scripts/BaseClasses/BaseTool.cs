/*
 * Gives an item an optional lock icon and handles unlocking it. Start adds the icon when lockType
 * is not None and GameManager.GetLockedById returns false for its type and id. While the icon
 * exists, CheckLockedAndShowStore opens the mini store with only the matching pack, and returns
 * true. Unlock removes the icon and, when saving, plays a sound, saves the id and shows a
 * particle.
 */
using UnityEngine;
using DG.Tweening;

public class BaseTool : MonoBehaviour
{
    public string id;
    public LockType lockType;
    public Vector2 lockOffset;
    public float lockScale = 1;

    private Transform m_LockImg;
    public Transform lockImg
    {
        get { return m_LockImg; }
    }

    void Start()
    {
        if (lockType != LockType.None && !GameManager.GetLockedById(lockType, id))
        {
            var prefab = Resources.Load<Transform>(GameManager.ROOT_PATH + "IconLockSprite");
            // If the prefab is missing, an empty object is used instead, so the item still counts
            // as locked.
            m_LockImg = prefab ? Instantiate<Transform>(prefab) : new GameObject("IconLock").transform;
            m_LockImg.SetParent(transform);
            m_LockImg.localPosition = lockOffset;
            m_LockImg.localScale = Vector3.one * lockScale;
        }
    }

    public bool CheckLockedAndShowStore(bool playAnim = false)
    {
        // Whether the lock icon exists is the only lock state this class checks.
        if (m_LockImg == null) return false;
        MiniStorePopUp win = MiniStorePopUp.Show();
        // Unlocking through the video saves, because Unlock defaults save to true.
        win.SetVideoUnlockCallback(() => { Unlock(); });
        if (lockType == LockType.Decora)
        {
            win.foodPack.gameObject.SetActive(false);
        }
        else if (lockType == LockType.Foods)
        {
            win.decorapack.gameObject.SetActive(false);
        }
        if (playAnim)
        {
            var scale = transform.localScale;
            var s = DOTween.Sequence();
            // The item squashes and springs back: a scale of (1,1,1) goes to (1.1,0.9,1) over
            // 0.15s, then back over 0.2s.
            s.Append(transform.DOScale(new Vector3(scale.x * 1.1f, scale.y * 0.9f, scale.z), 0.15f));
            s.Append(transform.DOScale(scale, 0.2f));
            s.Play();
        }
        return true;
    }

    public void Unlock(bool save = true)
    {
        if (m_LockImg)
        {
            // DestroyImmediate makes m_LockImg test false at once, so a second Unlock call does
            // nothing.
            DestroyImmediate(m_LockImg.gameObject);
            if (save)
            {
                AudioManager.Instance.PlaySoundEffect("Sounds/Magic effect");
                GameManager.SaveById(id);
                GameManager.ShowUnlockParticle(transform, 1);
            }
        }
    }
}
