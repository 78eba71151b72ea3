/*
 * Adds press feedback to a UI element. Pointer down fires onTouchDown and a scale bounce, and
 * click fires onTouchClick, each only while the element is enabled and interactable. downPlaySound
 * chooses whether the click sound plays on down or on click. clickVoice plays on click only when
 * downPlaySound is off. Start resolves the target, defaulting to this transform, and finds its
 * Button and Toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;

[DisallowMultipleComponent]
public class UITouchScale : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
{

  public Transform target;
  /// <summary>
  /// 变化的大小
  /// </summary>
  public float changeScale = 0.14f;
  /// <summary>
  /// 动画时间
  /// </summary>
  public float during = 0.5f;
  public bool animable = true;
  public Vector3 baseScale = Vector3.one;
  /// <summary>
  /// 仅仅放大
  /// </summary>
  public bool onlyScale;
  Button m_btn;
  Toggle m_Toggle;
  /// <summary>
  /// 点击按钮的时候的声音
  /// </summary>
  public string clickSound = "UI/button_common";
  public UnityEvent onTouchDown;
  public UnityEvent onTouchClick;
  public string clickVoice;
  public bool downPlaySound;

  void Start()
  {
    if (!target)
    {
      target = transform;
    }
    m_btn = target.GetComponent<Button>();
    m_Toggle = target.GetComponent<Toggle>();
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    if (CheckEnable())
    {
      onTouchDown.Invoke();

      if (animable)
      {
        Anim();
      }

      if (downPlaySound && !string.IsNullOrEmpty(clickSound))
      {
        AudioManager.Instance.PlaySoundEffect(clickSound);
      }
    }
  }


  public void OnPointerClick(PointerEventData eventData)
  {
    if (CheckEnable())
    {

      if (!downPlaySound && !string.IsNullOrEmpty(clickSound))
      {
        AudioManager.Instance.PlaySoundEffect(clickSound);
      }
      if (!downPlaySound && !string.IsNullOrEmpty(clickVoice))
      {
        AudioManager.Instance.PlayMusic(clickVoice, 1, false, false);
      }
      onTouchClick.Invoke();
    }
  }
  /// <summary>
  /// 按钮是否可以产生动画
  /// </summary>
  /// <returns></returns>
  bool CheckEnable()
  {
    // A missing Button or Toggle does not block; only one that is present but non-interactable or
    // disabled does.
    if (!enabled) return false;
    if (m_Toggle != null)
    {
      if (!m_Toggle.IsInteractable() || !m_Toggle.enabled) return false;
    }
    if (m_btn != null)
    {
      if (!m_btn.IsInteractable() || !m_btn.enabled) return false;
    }
    return true;
  }

  public void Anim()
  {
    if (onlyScale)
    {
      Sequence s = DOTween.Sequence();
      // The target grows by changeScale as a fraction of baseScale, then returns with z forced to
      // 1.
      s.Append(target.DOScale(baseScale * (1 + changeScale), during / 2));
      s.Append(target.DOScale(new Vector3(baseScale.x, baseScale.y, 1), during / 2));
      s.Play();
    }
    else
    {
      Sequence s = DOTween.Sequence();
      // When x and y share a sign it squashes wide, then tall; otherwise both shrink, then both
      // grow. Example with base 1 and changeScale 0.14: 1.14×0.86, then 0.86×1.14, then back to
      // 1×1.
      if (baseScale.x * baseScale.y > 0)
      {
        s.Append(target.DOScale(new Vector3(baseScale.x + changeScale, baseScale.y - changeScale, 1), during / 4));
        s.Append(target.DOScale(new Vector3(baseScale.x - changeScale, baseScale.y + changeScale, 1), during / 4));
      }
      else
      {
        s.Append(target.DOScale(new Vector3(baseScale.x - changeScale, baseScale.y - changeScale, 1), during / 4));
        s.Append(target.DOScale(new Vector3(baseScale.x + changeScale, baseScale.y + changeScale, 1), during / 4));
      }
      // The phases last during/4, during/4 and during/3, so the whole bounce takes 5/6 of during.
      s.Append(target.DOScale(new Vector3(baseScale.x, baseScale.y, 1), during / 3));
      s.Play();
    }
  }
}
