/*
 * Drives a four-star bar from a 0–1 progress value, where each star covers one quarter and fills
 * by a short tween while stars above it are zeroed. Show resets the fills and slides the bar in.
 * Hide slides it out and then deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ProgressBar : MonoBehaviour
{
  public Image star1;
  public Image star2;
  public Image star3;
  public Image star4;



  void Start()
  {
    Reset();
  }

  /// <summary>
  /// Running fill tweens are killed first so none writes a stale amount after the zeroing.
  /// </summary>
  public void Reset()
  {
    star1.DOKill();
    star2.DOKill();
    star3.DOKill();
    star4.DOKill();
    star1.fillAmount = 0;
    star2.fillAmount = 0;
    star3.fillAmount = 0;
    star4.fillAmount = 0;
  }

  //progress：0-1
  public void SetProgress(float progress)
  {
    progress = Mathf.Clamp01(progress);
    // Example: progress 0.8 picks star4 and fills it to (0.8-0.75)/0.25 = 0.2. Lower stars keep
    // their current fill.
    if (progress > 0.75f) {
      // The sound plays only when this star starts from empty, so repeated updates inside one
      // quarter stay silent.
      if (star4.fillAmount == 0) {
        AudioManager.Instance.PlaySoundEffect("Sounds/Magic effect");
      }
      star4.DOFillAmount((progress - 0.75f) / 0.25f, 0.1f);
    } else if (progress > 0.50f) {
      if (star3.fillAmount == 0) {
        AudioManager.Instance.PlaySoundEffect("Sounds/Magic effect");
      }
      star3.DOFillAmount((progress - 0.5f) / 0.25f, 0.1f);
      star4.fillAmount = 0;
    } else if (progress > 0.25f) {
      if (star2.fillAmount == 0) {
        AudioManager.Instance.PlaySoundEffect("Sounds/Magic effect");
      }
      star2.DOFillAmount((progress - 0.25f) / 0.25f, 0.1f);
      star3.fillAmount = 0;
      star4.fillAmount = 0;
    } else {
      star1.DOFillAmount(progress / 0.25f, 0.1f);
      star2.fillAmount = 0;
      star3.fillAmount = 0;
      star4.fillAmount = 0;
    }
  }

  public void Show()
  {
    gameObject.SetActive(true);
    Reset();
    transform.DOKill();
    (transform as RectTransform).DOAnchorPosY(-133, 0.7f, false).SetEase(Ease.OutCubic);
  }

  public void Hide()
  {
    AudioManager.Instance.PlaySoundEffect("Sounds/Magic effect");
    transform.DOKill();
    (transform as RectTransform).DOAnchorPosY(133, 0.7f, false).SetEase(Ease.InCubic).OnComplete(() => {
      gameObject.SetActive(false);
    });
  }
}
