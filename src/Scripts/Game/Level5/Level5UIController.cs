/*
 * Level 5 UI. After the base intro, it slides the back button down 120 units, makes it clickable
 * and wires the back, next and reset buttons. Back and next use a handler set on this controller
 * if one exists, falling back to the level 5 game controller through Level5PageManager.Instance;
 * reset messages the current step.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Level5UIController : BaseGameUIController
{
    public override IEnumerator ShowUIAnim()
    {
        yield return new WaitForSeconds(0.1f);
        yield return StartCoroutine(base.ShowUIAnim());
        yield return btnBack.rectTransform.DOAnchorPosY(btnBack.rectTransform.anchoredPosition.y - 120f, 0.3f).
                SetEase(Ease.OutBack).WaitForCompletion();
        // The back button stays unclickable until its slide ends.
        btnBack.raycastTarget = true;

        btnBack.GetComponent<UITouchScale>().onTouchClick.AddListener(() =>
        {
            if (OnBackClick != null) OnBackClick();
            else
            {
                Level5PageManager.Instance.gameController.BackToSelectServeAndEatStep();
            }
        });

        btnNext.GetComponent<UITouchScale>().onTouchClick.AddListener(() =>
        {
            // Next, and reset when it is visible, stop taking taps at once and are hidden after
            // sliding to x 70, so they cannot be tapped again during the slide.
            btnNext.raycastTarget = false;
            btnNext.rectTransform.DOAnchorPosX(70f, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
            {
                btnNext.gameObject.SetActive(false);
            });

            if (btnReset.gameObject.activeSelf)
            {
                btnReset.raycastTarget = false;
                btnReset.rectTransform.DOAnchorPosX(70f, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    btnReset.gameObject.SetActive(false);
                });
            }

            if (OnNextClick == null)
            {
                Level5PageManager.Instance.gameController.NextStep();
            }
            else
            {
                OnNextClick();
            }
        });

        btnReset.GetComponent<UITouchScale>().onTouchClick.AddListener(() =>
        {
            // Calls ResetDecoration by name on the current step's GameObject.
            Level5PageManager.Instance.gameController.currentStep.SendMessage("ResetDecoration");
        });
    }

    protected override void OnClickSkip()
    {
        base.OnClickSkip();

        Level5PageManager.Instance.gameController.Skip();
    }
}
