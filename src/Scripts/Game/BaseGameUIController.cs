/*
 * Manages the in-game button bar. Awake parks the back, next, reset and skip buttons away from
 * their layout positions and hides them, and the Show/Hide methods slide them in or out with
 * DOTween. Each button ignores raycasts while it slides in, so it can be clicked only once its
 * tween completes. The back and home buttons share a slot: one slides out before the other slides
 * in. The home button returns to the select page and asks for confirmation unless a scene lock
 * exists.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

public class BaseGameUIController : MonoBehaviour
{
    public System.Action OnBackClick;
    public System.Action OnNextClick;

    public RectTransform miniMoreGame;
    public Image whiteBlock;
    public Image btnBack;
    public Image btnNext;
    public Image btnReset;
    public Image btnHome;
    public Image btnSkip;
    public ProgressBar proBar;

    protected virtual void Awake()
    {
        // Offsets are relative to the layout positions: back moves up 120, while next and reset
        // move right 140 (subtracting Vector2.left adds to x).
        btnBack.rectTransform.anchoredPosition += Vector2.up * 120;
        btnNext.rectTransform.anchoredPosition -= Vector2.left * 140;
        btnReset.rectTransform.anchoredPosition -= Vector2.left * 140;
        if (btnSkip)
        {
            btnSkip.rectTransform.SetAnchoredPosX(120);
        }

        btnNext.gameObject.SetActive(false);
        btnReset.gameObject.SetActive(false);
        btnBack.gameObject.SetActive(false);
        whiteBlock.gameObject.SetActive(false);
        // With no ScenLockedController present the player confirms through the START_OVER popup;
        // with a lock shown the select page loads directly.
        btnHome.GetComponent<UITouchScale>().onTouchClick.AddListener(delegate ()
        {
            if (ScenLockedController.Instance == null)
            {
                GameTipPopUp.ShowGameTip(GameTipPopUp.START_OVER, true, delegate (bool flag)
                {
                    if (flag)
                    {
                        SceneLoading.Create("CCATS1072_SelectPage", 0.6f);
                    }
                });
            }
            else
            {
                SceneLoading.Create("CCATS1072_SelectPage", 0.6f);
            }
        });
    }

    /// <summary>
    /// Slides miniMoreGame to the home button's x and, one second later, brings the skip button in
    /// to -120; the skip listener is added only here, and only when miniMoreGame is assigned.
    /// </summary>
    public virtual IEnumerator ShowUIAnim()
    {
        if (miniMoreGame)
        {
            miniMoreGame.DOAnchorPosX(btnHome.rectTransform.anchoredPosition.x, 0.5f).SetEase(Ease.OutBack);
            if (btnSkip)
            {
                btnSkip.rectTransform.DOAnchorPosX(-120, 0.5f).SetDelay(1).SetEase(Ease.OutCubic);
                btnSkip.GetComponent<UITouchScale>().onTouchClick.AddListener(OnClickSkip);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Subclasses can override this; the base version hides the skip button and the progress bar.
    /// </summary>
    protected virtual void OnClickSkip()
    {
        HideSkipButton();
        proBar.Hide();
    }

    public void HideSkipButton()
    {
        if (btnSkip)
        {
            // Removing the listener stops repeated skip clicks while the button slides back to
            // 120, the x that Awake parked it at.
            btnSkip.GetComponent<UITouchScale>().onTouchClick.RemoveListener(OnClickSkip);

            btnSkip.rectTransform.DOAnchorPosX(120, 0.5f).SetEase(Ease.InBack).OnComplete(delegate () {
                btnSkip.gameObject.SetActive(false);
            });
        }
    }

    public void ShowNextButton(float delay = 0)
    {
        // Guarded by activeSelf: a call while the button is visible, or still sliding out, starts
        // no tween.
        if (!btnNext.gameObject.activeSelf)
        {
            btnNext.gameObject.SetActive(true);
            btnNext.raycastTarget = false;
            btnNext.rectTransform.DOAnchorPosX(-63, 0.7f).SetDelay(delay).SetEase(Ease.OutBack).OnComplete(delegate ()
            {
                btnNext.raycastTarget = true;
            });
        }
    }

    public void HideNextButton(float delay = 0)
    {
        if (btnNext.gameObject.activeSelf)
        {
            btnNext.raycastTarget = false;
            btnNext.rectTransform.DOAnchorPosX(70, 0.6f).SetDelay(delay).SetEase(Ease.InBack).OnComplete(delegate ()
            {
                btnNext.gameObject.SetActive(false);
            });
        }
    }

    public void ShowBackButton(float delay = 0)
    {
        // Home has no active check: each call slides it to -70 and, once it is hidden, brings back
        // in to 63 unless back is already active.
        btnHome.raycastTarget = false;
        btnHome.rectTransform.DOAnchorPosX(-70, 0.6f).SetDelay(delay).SetEase(Ease.InBack).OnComplete(delegate ()
        {
            btnHome.gameObject.SetActive(false);
            if (!btnBack.gameObject.activeSelf)
            {
                btnBack.gameObject.SetActive(true);
                btnBack.raycastTarget = false;
                btnBack.rectTransform.DOAnchorPosX(63, 0.7f).SetEase(Ease.OutBack).OnComplete(delegate ()
                {
                    btnBack.raycastTarget = true;
                });
            }
        });
    }

    public void HideBackButton(float delay = 0)
    {
        if (btnBack.gameObject.activeSelf)
        {
            btnBack.raycastTarget = false;
            btnBack.rectTransform.DOAnchorPosX(-70, 0.6f).SetDelay(delay).SetEase(Ease.InBack).OnComplete(delegate ()
            {
                btnBack.gameObject.SetActive(false);
                btnHome.gameObject.SetActive(true);
                btnHome.raycastTarget = false;
                btnHome.rectTransform.DOAnchorPosX(63, 0.7f).SetEase(Ease.OutBack).OnComplete(delegate ()
                {
                    btnHome.raycastTarget = true;
                });
            });
        }
    }

    public void ShowResetButton(float delay =0)
    {
        if (!btnReset.gameObject.activeSelf)
        {
            btnReset.gameObject.SetActive(true);
            btnReset.raycastTarget = false;
            btnReset.rectTransform.DOAnchorPosX(-63, 0.7f).SetDelay(delay).SetEase(Ease.OutBack).OnComplete(delegate ()
            {
                btnReset.raycastTarget = true;
            });
        }
    }

    public ScenLockedController ShowSceneLock(string unlockId)
    {
        // Loads the SceneLocked prefab from Resources and parents it under this controller as the
        // first sibling, so it draws beneath the other UI children; local position and scale are
        // reset after SetParent, which keeps the world transform.
        var scenLock = Instantiate(Resources.Load<ScenLockedController>("CCATS1072/SceneLocked"));
        scenLock.unlockId = unlockId;
        scenLock.transform.SetParent(transform);
        scenLock.transform.SetSiblingIndex(0);
        scenLock.transform.localPosition = Vector3.zero;
        scenLock.transform.localScale = Vector3.one;
        return scenLock;
    }
}
