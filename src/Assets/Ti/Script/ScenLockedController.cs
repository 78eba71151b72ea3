/*
 * Shows a locked-scene overlay: it fades in a dark mask, pops in a lock button that then keeps
 * pulsing, and opens the mini store popup with a video-unlock callback. Tapping the button opens
 * that popup again. The lock goes away in one of two ways: a completed video unlock, which saves
 * unlockId first, or an "unlock_foods" message. Both paths end in Remove. Remove stops the pulse,
 * shrinks the button and fades the mask. Only after that fade does it invoke removed and destroy
 * the overlay.
 */
using System;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;

//场景没解锁正方形遮罩循环闪的亮光，点它弹解锁界面
public class ScenLockedController : MonoBehaviour
{
  Tween m_yoyoTween;
  public Image mask;
  public Transform lockBtn;
  [HideInInspector]
  public string unlockId;

  Vector3 m_LockSc;

  public static ScenLockedController Instance = null;

  public Action removed;

  /// <summary>
  /// Start runs as a coroutine. The "unlock_foods" listener is added only after the whole intro, so
  /// that message does not reach this instance before then.
  /// </summary>
  IEnumerator Start ()
  {
    (transform as RectTransform).offsetMin = new Vector2(0, 0);
    (transform as RectTransform).offsetMax = new Vector2(0, 0);

    Instance = this;

    // The authored scale is captured before it is zeroed, so the pop-in returns to it. The pulse
    // runs from it up to 1.1 times it, e.g. 1 to 1.1.
    m_LockSc = lockBtn.localScale;

    mask.color = new Color(0, 0, 0, 0);
    lockBtn.localScale = Vector3.zero;
    lockBtn.GetComponent<Button>().enabled = false;
    yield return mask.DOFade(0.7f, 0.25f).WaitForCompletion();
    yield return lockBtn.DOScale(m_LockSc, 0.5f).SetEase(Ease.OutCubic).WaitForCompletion();
    m_yoyoTween = lockBtn.transform.DOScale(m_LockSc * 1.1f, 1f).SetLoops(-1, LoopType.Yoyo);
    yield return new WaitForSeconds(0.25f);
    ShowVideoAlert();
    lockBtn.GetComponent<Button>().enabled = true;
    Messenger.AddListener("unlock_foods", Remove);
  }

  private void ShowVideoAlert()
  {
    MiniStorePopUp miniStorePopUp = MiniStorePopUp.Show();
    miniStorePopUp.decorapack.gameObject.SetActive(false);
    miniStorePopUp.showContent = true;
    miniStorePopUp.SetVideoUnlockCallback(OnUnlock);
  }
  private void OnUnlock()
  {
    GameManager.SaveById(unlockId);
    Messenger.RemoveListener("unlock_foods", Remove);
    Remove();
  }
  public void OnClickLock()
  {
    // m_yoyoTween is non-null only from the end of the intro until Remove, so taps during either
    // animation are ignored.
    if(enabled && m_yoyoTween != null)
    {
      AudioManager.Instance.PlaySoundEffect("UI/button_common");
      ShowVideoAlert();
    }
  }

  public void Remove()
  {
    AudioManager.Instance.PlaySoundEffect("Sounds/Magic effect");
    Messenger.RemoveListener("unlock_foods", Remove);
    enabled = false;
    m_yoyoTween.Kill();
    m_yoyoTween = null;
    lockBtn.GetComponent<Button>().interactable = false;
    lockBtn.DOScale(0, 0.4f).SetEase(Ease.InCubic);
    // Instance is cleared only here, after the 0.3 s delay and 0.25 s fade.
    mask.DOFade(0, 0.25f).SetDelay(0.3f).OnComplete(() => {
      if(removed!=null)
      {
        removed();
      }
      Destroy(gameObject);
      Instance = null;
    });
  }
}
