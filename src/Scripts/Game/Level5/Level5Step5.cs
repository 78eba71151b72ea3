/*
 * Runs the step where the player cuts a donut with a knife. Show stores the knife path's world
 * points, jumps the donut in and slides the knife to the path's first X. It then enables dragging,
 * with a pulsing knife, a drag tip along the path and a blinking cut line. The handlers added in
 * Init play a rubbing loop while dragging. They finish the cut when the knife reaches the path's
 * second point. Complete moves the knife out in a sequence that ends by showing the next button
 * and calling onComplete. Clear slides the donut's top half away.
 */
using DG.Tweening;
using UnityEngine;

public class Level5Step5 : BaseStep
{
	[Space]
	public ParticleSystem completeParticle;

	public Transform donut;
	public SpriteDrag knifeDragTool;
	public PathCollect knifePath;
	/// <summary>
	/// Set in Show and read by the drag handlers. The knife is only enabled after Show's slide
	/// ends, so the path is in place before any drag event.
	/// </summary>
	private Vector3[] m_KnifePath;

	public override void Init(System.Action onInited)
	{
		knifeDragTool.enabled = false;
		DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);
		knifeDragTool.OnBeginDragAction += obj =>
		{
			gameController.dragTip.gameObject.SetActive(false);
			AudioManager.Instance.PlayMusic("Sounds/Rubbing");
		};
		knifeDragTool.OnDragAction += obj =>
		{
			// Only index 1 is tested, so the path needs at least two points. The cut counts once
			// the drag target is within 0.02 of that point; the conversion to Vector2 ignores Z.
			if (Vector2.Distance(knifeDragTool.dragTarget.position, m_KnifePath[1]) < 0.02f)
			{
				knifeDragTool.enabled = false;
				donut.Find("Line").gameObject.SetActive(false);
				// The top half tilts to -20 degrees and moves aside over 0.2 s. Complete runs only
				// after that move ends.
				donut.Find("DonutUp").transform.DOLocalRotate(new Vector3(0, 0, -20), 0.2f).SetEase(Ease.InCubic);
				donut.Find("DonutUp").transform.DOLocalMove(new Vector3(1.1f, -0.8f, -4.1f), 0.2f).SetEase(Ease.InCubic).OnComplete(() =>
				{
					Complete();
				});
			}
		};
		knifeDragTool.OnEndDragAction += obj =>
		{
			AudioManager.Instance.StopMusicByPath("Sounds/Rubbing");
		};
	}

	public override void Show()
	{
		m_KnifePath = knifePath.worldPath;
		AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 0.1f);
		donut.DOLocalJump(new Vector3(0f, 0.21f, 0f), 2.5f, 1, 1f).SetDelay(0.1f);
		AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 1f);
		knifeDragTool.transform.DOLocalMoveX(m_KnifePath[0].x, 0.7f).SetDelay(1f).SetEase(Ease.OutCubic).OnComplete(() =>
		{
			knifeDragTool.enabled = true;
			knifeDragTool.transform.DOScale(knifeDragTool.transform.localScale * 1.1f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
			gameController.ShowDragTip(m_KnifePath, 1.5f);
			donut.Find("Line").gameObject.SetActive(true);
			donut.Find("Line").GetComponent<SpriteRenderer>().DOFade(0.2f, 0.6f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
		});
	}

	public override void Complete()
	{
		// The rubbing loop is stopped here too, because the cut can finish while the drag is still
		// in progress.
		AudioManager.Instance.StopMusicByPath("Sounds/Rubbing");
		if (completeParticle)
		{
			completeParticle.Play();
		}
		AudioManager.Instance.PlaySoundEffect("Sounds/Liquid hit");
		AudioManager.Instance.PlaySoundEffect("CommVO/WellDone");

		// Moves the knife to Z -7 before it rises 1 unit and slides out to X 6. The next button
		// and onComplete come only after both moves.
		knifeDragTool.transform.SetPosZ(-7);
		Sequence seq = DOTween.Sequence();
		seq.Append(knifeDragTool.transform.DOLocalMoveY(knifeDragTool.transform.localPosition.y + 1f, 0.6f).SetDelay(0.2f).SetEase(Ease.OutCubic));
		seq.Append(knifeDragTool.transform.DOLocalMoveX(6f, 0.7f).SetEase(Ease.OutCubic));
		seq.AppendCallback(() =>
		{
			uiController.ShowNextButton(1);
			if (onComplete != null) onComplete();
		});
		seq.Play();
	}

	public override void Clear(System.Action onCleared)
	{
		base.Clear(onCleared);
		// SetEase is chained after OnComplete but still applies to this same move.
		donut.Find("DonutUp").transform.DOMoveX(6f, 0.6f).SetDelay(0.4f).OnComplete(() =>
		{
			if (onCleared != null) onCleared();
		}).SetEase(Ease.InCubic);
	}
}
