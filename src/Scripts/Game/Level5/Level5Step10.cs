/*
 * Runs a cream-topping step. Init hides the background and parks the donut and cream tool off
 * screen. Show fades the background in, jumps the donut up and slides the cream tool in before
 * making it draggable, and the hover handler plays the drop and crossfade that ends in Complete.
 * Clear carries the cream off with the donut and fades the background out.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Level5Step10 : BaseStep
{
	[Space]
	public ParticleSystem completeParticle;
	public SpriteRenderer bg2;
	public Transform donut;
	public SpriteDrag redCreamDragTool;

	public override void Init(Action onInited)
	{
		bg2.color = new Color(1, 1, 1, 0);
		redCreamDragTool.enabled = false;
		redCreamDragTool.transform.SetLocalPosX(6.6f);
		donut.SetLocalPosY(-7.4f);
		// onInited is handed to DynamicAsset.Init along with all child assets rather than being
		// called here.
		DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited, null);
	}

	public override void Show()
	{
		StartCoroutine(ShowAnim());
	}

	public override void Complete()
	{
		if (completeParticle)
			completeParticle.Play();

		uiController.ShowNextButton(1);
		onComplete?.Invoke();
	}

	public override void Clear(Action onCleared)
	{
		base.Clear(onCleared);

		// Parenting the cream to the donut makes it slide out together with the donut.
		redCreamDragTool.transform.parent = donut;
		donut.DOLocalMoveX(6.5f, 0.6f).SetEase(Ease.InCubic).SetDelay(0.4f);
		// The fade starts at 1 s, when the donut's 0.4 s delay plus 0.6 s move has ended, so
		// onCleared fires at 1.4 s.
		bg2.DOFade(0, 0.4f).SetDelay(1).OnComplete(() => { onCleared.Invoke(); });
	}

	private IEnumerator ShowAnim()
	{
		yield return new WaitForSeconds(.1f);
		yield return bg2.DOFade(1f, .5f).WaitForCompletion();
		AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 0.2f);
		yield return donut.DOLocalJump(new Vector3(0, 0.37f, 0), 5, 1, 2f).SetEase(Ease.OutCubic).WaitForCompletion();
		AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
		yield return redCreamDragTool.transform.DOLocalMoveX(1f, 0.7f).SetEase(Ease.OutCubic).WaitForCompletion();
		redCreamDragTool.enabled = true;
		// This pulse tween loops until StartDrop kills it and restores scale 1.
		redCreamDragTool.transform.DOScale(0.9f, 0.8f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);

		gameController.ShowDragTip(new[] { redCreamDragTool.transform.position, donut.transform.position }, 1.5f);
	}

	public void OnRedCreamHoverDonut(SpriteCollisionTriggerTool tool)
	{
		// Turning off both the trigger and the drag keeps the drop from running more than once.
		tool.enabled = false;
		tool.drag.enabled = false;
		StartCoroutine(StartDrop());
	}

	private IEnumerator StartDrop()
	{
		var cream = redCreamDragTool.transform;
		cream.DOKill();
		cream.DOScale(1f, 0.3f);
		yield return cream.DOLocalMove(new Vector3(-0.02f, 1.5f, -1), 0.5f).SetEase(Ease.InOutSine).WaitForCompletion();
		yield return cream.DOLocalMove(donut.transform.localPosition + new Vector3(-0.02f, -0.05f, -1), 0.7f)
			.SetEase(Ease.InOutSine).WaitForCompletion();
		AudioManager.Instance.PlaySoundEffect("Sounds/Bread fall");
		// The first child is the settled cream sprite: it fades in over 0.9 s while the tool's own
		// sprite fades out over 1.2 s, and Complete waits for the longer fade.
		var cream2 = cream.GetChild(0);
		cream2.gameObject.SetActive(true);
		var sr2 = cream2.GetComponent<SpriteRenderer>();
		sr2.color = new Color(1, 1, 1, 0);
		var sr1 = cream.GetComponent<SpriteRenderer>();

		yield return new WaitForSeconds(0.1f);
		AudioManager.Instance.PlaySoundEffect("Sounds/Magic effect");
		sr2.DOFade(1, 0.9f);
		yield return sr1.DOFade(0, 1.2f).WaitForCompletion();
		AudioManager.Instance.PlaySoundEffect("CommVO/Beautiful");
		Complete();
	}
}
