/*
 * Runs a mixing step in which the player picks one of two mixing tools, drags it over a bowl to
 * raise a progress value, and watches the bowl contents crossfade through a series of mix sprites
 * until the step finishes. Show slides both tools in, Update picks the tapped tool, and the
 * SelectedTool coroutine sends the other tool away and parks the chosen one above the bowl before
 * enabling its dragging. OnToolHover keeps the progress in m_MixPro and drives the fades. At the
 * threshold it flies the tool off and calls Complete. m_selectTool is set once by Update and then
 * read by SelectedTool and OnToolHover.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class Level1Step3 : BaseStep
{
	[Space]
	public ParticleSystem completeParticle;

	public Transform bowl;
	public SpriteDrag mixTool1;
	public SpriteDrag mixTool2;
	/// <summary>
	/// Stays null until a tap hits an unlocked SpriteDrag; once it is set, Update stops looking for
	/// taps.
	/// </summary>
	private SpriteDrag m_selectTool;
	/// <summary>
	/// Grows by 0.0015 per OnToolHover call, so about 660 calls reach the 0.99 finish threshold.
	/// </summary>
	private float m_MixPro;
	/// <summary>
	/// Counts calls past the finish threshold; only the first one (value 1) runs the completion
	/// sequence.
	/// </summary>
	private int m_mixTime;
	public SpriteRenderer[] bowlAllSprites;
	public SpriteRenderer[] mixs;
	/// <summary>
	/// Target local x for each bowl sprite's side-to-side sway, filled in SelectedTool; OnToolHover
	/// indexes it in step with bowlAllSprites.
	/// </summary>
	private float[] m_bowlSpritesPosX;

	public override void Init(System.Action onInited)
	{
		DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);

		// Both tools stay undraggable until SelectedTool enables the chosen one after its move to
		// the bowl.
		mixTool1.enabled = false;
		mixTool2.enabled = false;
		mixTool1.GetComponent<SpriteDragTool>().tips = gameController.mixTip;
		mixTool2.GetComponent<SpriteDragTool>().tips = gameController.mixTip;

		// While the second tool is dragged, its child "mix" animation plays; on release the
		// animation stops and the child goes back to its still image.
		mixTool2.OnBeginDragAction += (obj) => {
			obj.transform.Find("mix").GetComponent<DynamicAssetAnim>().Play();
		};
		mixTool2.OnEndDragAction += (obj) => {
			obj.transform.Find("mix").GetComponent<DynamicAssetAnim>().Stop();
			obj.transform.Find("mix").GetComponent<DynamicAsset>().url = "Level1/3/0.png";
		};

		// The first tool swaps its own image between an in-use picture and an idle picture around
		// each drag.
		mixTool1.OnBeginDragAction += (obj) => {
			mixTool1.GetComponent<DynamicAsset>().url = "Level1/3/spoon1_1.png";
		};
		mixTool1.OnEndDragAction += (obj) => {
			mixTool1.GetComponent<DynamicAsset>().url = "Level1/3/spoon1.png";
		};
	}

	public override void Show()
	{
		AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", delay:0f);
		AudioManager.Instance.PlaySoundEffect("VO/Try automatic mixer", delay:0.2f);
		// The second tool starts 0.4 s after the first. Only once it arrives do both begin an
		// endless 10% yoyo pulse, which SelectedTool ends with DOKill on the chosen tool.
		mixTool1.transform.DOLocalMoveX(-1.41f, 0.7f).SetEase(Ease.OutCubic);
		mixTool2.transform.DOLocalMoveX(1.54f, 0.7f).SetDelay(0.4f).SetEase(Ease.OutCubic).OnComplete(()=> {
			mixTool1.transform.DOScale(mixTool1.transform.localScale * 1.1f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
			mixTool2.transform.DOScale(mixTool2.transform.localScale * 1.1f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
		});
	}

	void Update()
	{
		// Only runs while no tool is chosen. Taps over UI are ignored, and the world point under
		// the mouse is tested against 2D colliders.
		if (m_selectTool == null && Input.GetMouseButtonDown(0) && !InputUtil.CheckMouseOnUI())
		{
			Collider2D hitInfo = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
			if (hitInfo && hitInfo.GetComponent<SpriteDrag>() != null)
			{
				m_selectTool = hitInfo.GetComponent<SpriteDrag>();

				// Inactive children are checked too; if any child reports locked, the selection is
				// dropped so a later tap can try again.
				foreach (var item in m_selectTool.GetComponentsInChildren<BaseTool>(true)) {
					if (item.CheckLockedAndShowStore(true)) {
						m_selectTool = null;
						return;
					}
				}

				StartCoroutine(SelectedTool());
			}
		}
	}

	IEnumerator SelectedTool()
	{
		GameManager.PlayRandomSound(new string[] {"CommVO/GreatChoice", "CommVO/Great", "CommVO/Nice", 
			"Sounds/Emmmmm~~~ I know what I want", "Sounds/Oh yeah", "Sounds/Yo Ho", "Sounds/Uh-huh", "Sounds/Ah ha",
			"CommVO/Fabulous", "CommVO/Good"});

		// Stops the pulsing scale loop from Show so it does not fight the scale tween below.
		m_selectTool.transform.DOKill();
		// The target keeps the tool's current z; only x and y are set relative to the bowl.
		Vector3 t = m_selectTool.transform.position;
		if (m_selectTool == mixTool1)
		{
			// The unused tool is pushed one unit back in z and loses its collider so taps cannot
			// pick it. After 1 s it slides to x 6 and is deactivated.
			mixTool2.transform.position += Vector3.forward;
			mixTool2.GetComponent<Collider2D>().enabled = false;
			mixTool2.transform.DOMoveX(6f, 0.6f).SetEase(Ease.InCubic).SetDelay(1f).OnComplete(()=>{
				mixTool2.gameObject.SetActive(false);
			});
			m_selectTool.transform.DOScale(1f, 1f);
			// The first tool lands 0.5 right of and 2 above the bowl at scale 1; the second lands
			// 1 right and 2.5 above at scale 0.8.
			t.x = bowl.position.x + 0.5f;
			t.y = bowl.position.y + 2f;
		}
		else
		{
			mixTool1.GetComponent<Collider2D>().enabled = false;
			mixTool1.transform.position += Vector3.forward;
			mixTool1.transform.DOMoveX(6f, 0.6f).SetEase(Ease.InCubic).SetDelay(1f).OnComplete(()=>{
				mixTool1.gameObject.SetActive(false);
			});
			m_selectTool.transform.DOScale(0.8f, 1f);
			t.x = bowl.position.x + 1f;
			t.y = bowl.position.y + 2.5f;
		}

		m_selectTool.transform.DOLocalRotate(Vector3.zero, 0.6f).SetEase(Ease.OutCubic);
		// Waits out the 0.2 s delay plus the 1 s move before enabling the drag, so a tool still in
		// flight cannot be dragged.
		yield return m_selectTool.transform.DOMove(t, 1f).SetEase(Ease.OutCubic).SetDelay(0.2f).WaitForCompletion();

		m_selectTool.enabled = true;
		gameController.mixTip.gameObject.SetActive(true);
		uiController.proBar.Show ();

		// Each sway target starts at the mirror of the sprite's current local x; for example, a
		// sprite at 0.3 first heads to -0.3.
		m_bowlSpritesPosX = new float[bowlAllSprites.Length];
		for (int i = 0; i < bowlAllSprites.Length; i++) {
			m_bowlSpritesPosX [i] = -bowlAllSprites [i].transform.localPosition.x;
		}
	}

	public void OnToolHover()
	{
		// The bar is set before this call's increment, so it shows the previous value.
		uiController.proBar.SetProgress(m_MixPro);

		m_MixPro += 0.0015f;
		if (m_MixPro >= 0.99f) {
			m_mixTime++;
			if (m_mixTime == 1) {
				// Finishing disables the drag and the tool's tip script, hides stage 5 and resets
				// stage 6's flipped x scale to 1. It then resets the tool's art the same way the
				// end-drag handlers do.
				m_selectTool.GetComponent<SpriteDragTool> ().enabled = false;
				AudioManager.Instance.PlaySoundEffect("CommVO/Great");
				mixs [5].gameObject.SetActive (false);
				mixs [6].transform.SetLocalScaleX (1f);
				uiController.proBar.Hide ();
				m_selectTool.enabled = false;
				if (m_selectTool == mixTool1) {
					m_selectTool.GetComponent<DynamicAsset> ().url = "Level1/3/spoon1.png";
				} else {
					var anim = m_selectTool.GetComponentInChildren<DynamicAssetAnim>();
					anim.Stop();
					anim.GetComponent<DynamicAsset>().url = "Level1/3/0.png";
				}
		
				Sequence mySeq = DOTween.Sequence ();
				// The drag target lifts 1.5 units and then eases out to local x 7; Complete runs
				// only after both moves.
				mySeq.Append (m_selectTool.dragTarget.DOLocalMoveY (m_selectTool.dragTarget.localPosition.y + 1.5f, 0.75f).SetEase (Ease.OutCubic));
				mySeq.Append (m_selectTool.dragTarget.DOLocalMoveX (7f, 0.75f).SetEase (Ease.InBack));
				mySeq.AppendCallback (Complete);
				mySeq.Play ();
			}
		}

		else {
			// Every bowl sprite takes the first sprite's color with alpha set to 1 - progress, so
			// at progress 0.4 they are 60% opaque.
			Color c = bowlAllSprites [0].color;
			c.a = 1f - m_MixPro;

			int i = 0;
			foreach (var item in bowlAllSprites) {
				item.color = c;
				// The sprite named FlourMix3 fades like the others but does not sway.
				if (!item.name.Equals ("FlourMix3")) {
					float x = m_bowlSpritesPosX [i];
					// Each call moves the sprite by a frame-rate-scaled share (deltaTime × 6) of
					// the remaining distance to its target. Within 0.01 the target flips sign, so
					// the sprites swing between x and -x.
					item.transform.SetLocalPosX (Mathf.Lerp (item.transform.localPosition.x, x, Time.deltaTime * 6f));
					if (Mathf.Abs (x - item.transform.localPosition.x) < 0.01f) {
						m_bowlSpritesPosX [i] = -x;
					}
				}
				i++;
			}


			// Seven stages, each 0.143 of progress wide. Each branch fades its stage in, fades the
			// previous stage out and hides the one before that. At 0.5 the one*3 (0.429) branch
			// runs: stage 3 gets alpha (0.5-0.429)/0.143 ≈ 0.5, stage 2 gets ≈ 0.5, and stage 1 is
			// hidden.
			float one = 0.143f;
			if (m_MixPro > one * 6) {
				mixs [6].gameObject.SetActive (true);
				float value = (m_MixPro - one * 6) / one;
				mixs [6].color = new Color (1, 1, 1, value);
				mixs [4].gameObject.SetActive (false);
				mixs [5].color = new Color (1, 1, 1, 1 - value);

				// Flipping the x scale on frames whose count is divisible by 5 makes the current
				// stage jitter as if stirred.
				if (Time.frameCount % 5 == 0)
					mixs [6].transform.SetLocalScaleX (-mixs [6].transform.localScale.x);
			} else if (m_MixPro > one * 5) {
				mixs [5].gameObject.SetActive (true);
				float value = (m_MixPro - one * 5) / one;
				mixs [5].color = new Color (1, 1, 1, value);
				mixs [3].gameObject.SetActive (false);
				mixs [4].color = new Color (1, 1, 1, 1 - value);

				if (Time.frameCount % 5 == 0)
					mixs [5].transform.SetLocalScaleX (-mixs [5].transform.localScale.x);
			} else if (m_MixPro > one * 4) {
				mixs [4].gameObject.SetActive (true);
				float value = (m_MixPro - one * 4) / one;
				mixs [4].color = new Color (1, 1, 1, value);
				mixs [2].gameObject.SetActive (false);
				mixs [3].color = new Color (1, 1, 1, 1 - value);

				if (Time.frameCount % 5 == 0)
					mixs [4].transform.SetLocalScaleX (-mixs [4].transform.localScale.x);
			} else if (m_MixPro > one * 3) {
				mixs [3].gameObject.SetActive (true);
				float value = (m_MixPro - one * 3) / one;
				mixs [3].color = new Color (1, 1, 1, value);
				mixs [1].gameObject.SetActive (false);
				mixs [2].color = new Color (1, 1, 1, 1 - value);

				if (Time.frameCount % 5 == 0)
					mixs [3].transform.SetLocalScaleX (-mixs [3].transform.localScale.x);
			} else if (m_MixPro > one * 2) {
				mixs [2].gameObject.SetActive (true);
				float value = (m_MixPro - one * 2) / one;
				mixs [2].color = new Color (1, 1, 1, value);
				mixs [0].gameObject.SetActive (false);
				mixs [1].color = new Color (1, 1, 1, 1 - value);

				if (Time.frameCount % 5 == 0)
					mixs [2].transform.SetLocalScaleX (-mixs [2].transform.localScale.x);
			} else if (m_MixPro > one) {
				mixs [1].gameObject.SetActive (true);
				float value = (m_MixPro - one * 1) / one;
				mixs [1].color = new Color (1, 1, 1, value);
				mixs [0].color = new Color (1, 1, 1, 1 - value);

				if (Time.frameCount % 5 == 0)
					mixs [1].transform.SetLocalScaleX (-mixs [1].transform.localScale.x);
			} else if (m_MixPro > 0.001) {
				mixs [0].gameObject.SetActive (true);
				float value = m_MixPro / one;
				mixs [0].color = new Color (1, 1, 1, value);

				if (Time.frameCount % 5 == 0)
					mixs [0].transform.SetLocalScaleX (-mixs [0].transform.localScale.x);
			}
		}
	}

	public override void Complete ()
	{
		// The particle is optional. The next button is shown with argument 1.0, then the
		// completion callback runs if one is set.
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
		// After the base clear, the callback is also invoked here.
		base.Clear (onCleard);

		if (onCleard != null) {
			onCleard ();
		}
	}
}
