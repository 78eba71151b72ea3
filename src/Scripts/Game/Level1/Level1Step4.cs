/*
 * Runs a rolling step. The dough slides in and settles, flour particles play, and then a stick
 * tool slides in with a drag-path tip and a progress bar. OnStickMove raises the progress on each
 * call, wobbles the dough and swaps the dough and flour images across six stages. At the threshold
 * it shrinks the dough, hides the flour, flies the stick away and calls Complete.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class Level1Step4 : BaseStep
{
	[Space]
	public SpriteDrag stickDragTool;
	public PathCollect stickTipPath;
	public DynamicAsset dough;
	public DynamicAsset flour;
	public ParticleSystem completeParticle;

	/// <summary>
	/// Grows by 0.0015 per OnStickMove call, about 660 calls to reach 0.99; m_mixTime makes the
	/// finish run only once.
	/// </summary>
	private float m_MixPro;
	private int m_mixTime;

	public override void Init(System.Action onInited)
	{
		DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);
		stickDragTool.GetComponent<SpriteDragTool>().tips = gameController.dragTip;
		stickDragTool.enabled = false;
		// The dough starts enlarged by 1.2 and lowered 0.5; ShowAnim later scales it back to 1 and
		// raises it 0.5 to restore it.
		dough.transform.localScale = Vector3.one * 1.2f;
		dough.transform.localPosition -= Vector3.up * 0.5f;
	}

	public override void Show()
	{
		StartCoroutine (ShowAnim ());
	}

	IEnumerator ShowAnim()
	{
		dough.gameObject.SetActive (true);
		// Each yield waits for its tween, so the slide, the settle and the flour particles run in
		// order.
		yield return dough.transform.DOLocalMoveX (0f, 0.7f).SetEase (Ease.OutCubic).SetDelay (0.1f).WaitForCompletion ();
		dough.transform.DOScale (Vector3.one, 0.2f).SetEase (Ease.InCubic);
		yield return dough.transform.DOLocalMoveY(dough.transform.localPosition.y + 0.5f, 0.2f).SetEase (Ease.InCubic).WaitForCompletion ();
		flour.GetComponentInChildren<ParticleSystem> ().Play ();
		yield return new WaitForSeconds (0.5f);
		stickDragTool.gameObject.SetActive (true);
		AudioManager.Instance.PlaySoundEffect ("Sounds/Tools slide in and out", 1, 0.1f);
		// Dragging, the collider and the progress bar only come on once the stick has arrived.
		stickDragTool.transform.DOLocalMoveX (0, 0.7f).SetEase (Ease.OutCubic).SetDelay (0.1f).OnComplete (() => {
			gameController.ShowDragTip (stickTipPath.worldPath);
			stickDragTool.enabled = true;
			stickDragTool.GetComponent<Collider2D>().enabled = true;
			stickDragTool.transform.DOScale (stickDragTool.transform.localScale * 1.1f, 0.7f).SetEase (Ease.InOutSine).SetLoops (-1, LoopType.Yoyo);
			uiController.proBar.Show ();
		});
	}

	public override void Complete ()
	{
		if (completeParticle) {
			completeParticle.Play ();
		}
		uiController.ShowNextButton(1.0f);
		if (onComplete != null) {
			onComplete ();
		}
	}

	public override void Clear (System.Action onCleard)
	{
		base.Clear (onCleard);

		if (onCleard != null) {
			onCleard ();
		}
	}

	public void OnStickMove()
	{
		// The bar is set before the increment, so it shows the previous value.
		uiController.proBar.SetProgress (m_MixPro);

		m_MixPro += 0.0015f;
		if (m_MixPro >= 0.99f) {
			m_mixTime++;
			if (m_mixTime == 1) {
				dough.transform.localScale = Vector3.one * 0.8f;
				AudioManager.Instance.PlaySoundEffect ("Sounds/Ah ha");
				dough.url = "Level1/4/dough.png";
				flour.gameObject.SetActive (false);
				uiController.proBar.Hide ();
				stickDragTool.enabled = false;
				stickDragTool.GetComponent<SpriteDragTool> ().enabled = false;
	
				Sequence mySeq = DOTween.Sequence ();
				// The stick lifts 1.5 units and then eases out to local x 7.5; Complete runs after
				// both moves.
				mySeq.Append (stickDragTool.dragTarget.DOLocalMoveY (stickDragTool.dragTarget.localPosition.y + 1.5f, 0.75f).SetEase (Ease.OutCubic));
				mySeq.Append (stickDragTool.dragTarget.DOLocalMoveX (7.5f, 0.75f).SetEase (Ease.InBack));
				mySeq.AppendCallback (Complete);
				mySeq.Play ();
			}
		} else {
			// The dough wobbles between scale 0.97 and 1.03, following the sine of progress × 100.
			float scale = Mathf.Sin (m_MixPro * 100) * 0.03f + 1f;
			dough.transform.localScale = new Vector3 (scale, scale, 1f);
			// Six stages of width 1/6. For example, 0.4 is above 2/6 but not above 3/6, so the
			// third images load. Below 1/6 the initial images stay.
			float one = 1.0f / 6;
			if (m_MixPro > one * 5) {
				dough.url = "Level1/4/dough6.png";
				flour.url = "Level1/4/flour6.png";
			} else if (m_MixPro > one * 4) {
				dough.url = "Level1/4/dough5.png";
				flour.url = "Level1/4/flour5.png";
			} else if (m_MixPro > one * 3) {
				dough.url = "Level1/4/dough4.png";
				flour.url = "Level1/4/flour4.png";
			} else if (m_MixPro > one * 2) {
				dough.url = "Level1/4/dough3.png";
				flour.url = "Level1/4/flour3.png";
			} else if (m_MixPro > one) {
				dough.url = "Level1/4/dough2.png";
				flour.url = "Level1/4/flour2.png";
			}
		}
	}
}
