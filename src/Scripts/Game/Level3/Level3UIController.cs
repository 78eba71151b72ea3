/*
 * Plays the Level 3 UI entrance after the base animation, then wires the buttons: back and next
 * use an assigned callback when set and otherwise the shared game controller, reset asks the
 * current step to reset its decoration, and skip forwards to the controller.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class Level3UIController : BaseGameUIController {
	public override IEnumerator ShowUIAnim () {
		yield return new WaitForSeconds (0.1f);
		yield return StartCoroutine (base.ShowUIAnim ());
		// Back slides 120 units down; touches are enabled only after the slide completes.
		yield return btnBack.rectTransform.DOAnchorPosY (btnBack.rectTransform.anchoredPosition.y - 120, 0.3f).SetEase (Ease.OutBack).WaitForCompletion ();
		btnBack.raycastTarget = true;
		btnBack.GetComponent<UITouchScale> ().onTouchClick.AddListener (() => {
			if (OnBackClick != null)
				OnBackClick ();
			else
				Level3PageManager.Instance.gameController.BackToSelectServeAndEatStep ();
		});
		btnNext.GetComponent<UITouchScale> ().onTouchClick.AddListener (() => {
			// Touches are disabled first so further taps are ignored while the button slides out.
			btnNext.raycastTarget = false;
			btnNext.rectTransform.DOAnchorPosX (70, 0.5f).SetEase (Ease.InBack).OnComplete (() => {
				btnNext.gameObject.SetActive (false);
			});
			if (btnReset.gameObject.activeSelf) {
				btnReset.raycastTarget = false;
				btnReset.rectTransform.DOAnchorPosX (70, 0.5f).SetEase (Ease.InBack).OnComplete (() => {
					btnReset.gameObject.SetActive (false);
				});
			}
			if (OnNextClick == null)
				Level3PageManager.Instance.gameController.NextStep ();
			else
				OnNextClick ();
		});
		btnReset.GetComponent<UITouchScale> ().onTouchClick.AddListener (() => {
			// SendMessage calls ResetDecoration on the current step's components; Unity logs an
			// error if none has it.
			Level3PageManager.Instance.gameController.currentStep.SendMessage ("ResetDecoration");
		});
	}
	protected override void OnClickSkip ()
	{
		base.OnClickSkip ();
		Level3PageManager.Instance.gameController.Skip ();
	}
}
