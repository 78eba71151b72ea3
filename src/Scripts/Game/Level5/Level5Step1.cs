/*
 * Runs a bowl-filling step as a chain of drag interactions: milk first, then two eggs, then
 * vanilla, then sugar, each unlocked only when the previous pour or break animation ends. Show
 * slides the bowl, milk and egg plate in, and its last tween calls EnableMilk. Every Enable method
 * turns on a SpriteDrag and its collider, starts a pulsing scale and shows a drag tip toward the
 * bowl. The matching hover handler locks the tool, moves it beside the bowl and starts a coroutine
 * that animates the pour, then calls or Invokes the next Enable method. After sugar, all tools
 * slide out and Complete fires.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Level5Step1 : BaseStep
{
	[Space]
	public ParticleSystem completeParticle;
	public Transform bowl;
	[Header("egg")] public Transform eggPlate;
	public SpriteDrag[] eggs;
	public GameObject[] bowlEggs;
	/// <summary>
	/// Counts eggs that have finished breaking in the current egg round; it indexes bowlEggs both
	/// for the landing x and for the slot shown, and reaching 2 ends the round.
	/// </summary>
	private int m_EggTime;
	[Header("Milk")] public SpriteDrag milk;
	public SpriteRenderer bowlMilk;
	[Header("Vanilla")] public SpriteDrag vanilla;
	public SpriteRenderer bowlVanilla;
	[Header("Sugar")] public SpriteDrag sugar;
	public SpriteRenderer bowlSugar;

	public override void Init(Action onInited)
	{
		onInited?.Invoke();
		// Parks the bowl off to the right at x 7 so Show can slide it in to 0.
		bowl.SetPosX(7);
	}

	public override void Show()
	{
		AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
		bowl.DOLocalMoveX(0, 0.7f).SetEase(Ease.OutCubic).SetDelay(0.1f).OnComplete(() =>
		{
			AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 0.1f);
			milk.transform.DOLocalMoveX(-1.6f, 0.7f).SetEase(Ease.OutCubic).SetDelay(0.1f);
			// The plate's tween has the longer delay (0.4 s against 0.1 s), so EnableMilk waits
			// until both milk and plate have arrived.
			eggPlate.DOLocalMoveX(1.12f, 0.7f).SetEase(Ease.OutCubic).SetDelay(0.4f).OnComplete(EnableMilk);
		});
	}

	public override void Complete()
	{
		if (completeParticle)
			completeParticle.Play();

		uiController.ShowNextButton(2);
		onComplete?.Invoke();
	}

	public override void Clear(Action onCleared)
	{
		base.Clear(onCleared);
		// The callback is invoked directly with no exit animation, so onCleared must not be null
		// here.
		onCleared.Invoke();
	}

	#region egg

	private void EnableEgg()
	{
		// Restarting the count at 0 lets the egg round begin fresh each time the milk pour
		// finishes.
		m_EggTime = 0;
		gameController.ShowDragTip(new[] { eggPlate.position, bowl.position }, 1.5f);
		foreach (var item in eggs)
		{
			item.enabled = true;
			item.GetComponent<Collider2D>().enabled = true;
			item.transform.localScale = Vector3.one;
			item.dragTarget.transform.DOScale(1.05f, 0.7f).SetLoops(-1, LoopType.Yoyo);
			item.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
		}
	}

	public void OnEggHover(SpriteCollisionTriggerTool tool)
	{
		// Disabling the drag and collider first keeps the same egg from being dragged or
		// triggering again while it animates.
		tool.drag.enabled = false;
		tool.GetComponent<Collider2D>().enabled = false;
		var pos = tool.cols[0].transform.position;
		// Lands the egg 1.2 left of the bowl slot for the current count and 1.5 below the hovered
		// collider, at z -0.4.
		pos.x = bowlEggs[m_EggTime].transform.position.x - 1.2f;
		pos.y -= 1.5f;
		pos.z = -0.4f;
		tool.drag.dragTarget.DOLocalMove(pos, 0.4f).OnComplete(() =>
		{
			// 蛋碎掉
			StartCoroutine(PlayEggAnim(tool.drag.dragTarget.GetComponent<DynamicAsset>()));
		});
	}

	private IEnumerator PlayEggAnim(DynamicAsset egg)
	{
		// Swaps the egg sprite through three frames 0.2 s apart, then hides the egg and shows
		// bowlEggs[m_EggTime].
		yield return new WaitForSeconds(0.2f);
		AudioManager.Instance.PlaySoundEffect("Sounds/Egg break");
		egg.url = "Level1/1_2/egg2.png";
		yield return new WaitForSeconds(.2f);
		egg.url = "Level1/1_2/egg3.png";
		yield return new WaitForSeconds(.2f);
		egg.url = "Level1/1_2/egg4.png";
		yield return new WaitForSeconds(.2f);
		bowlEggs[m_EggTime].SetActive(true);
		egg.gameObject.SetActive(false);
		// The count advances only here, after the animation, so the next hover targets the next
		// slot; the second break (count 2) sends the plate and milk out and starts the last group.
		m_EggTime++;
		if (m_EggTime == 2)
		{
			AudioManager.Instance.PlaySoundEffect("CommVO/Nice");
			eggPlate.DOLocalMoveX(5.7f, 0.6f).SetEase(Ease.InCubic);
			milk.transform.DOLocalMoveX(5.7f, 0.6f).SetEase(Ease.InCubic).SetDelay(0.2f).OnComplete(() =>
			{
				StartCoroutine(ShowLastGroupTool());
			});
		}
	}

	private IEnumerator ShowLastGroupTool()
	{
		yield return new WaitForSeconds(0.1f);
		AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
		// Vanilla and sugar slide in with their drags disabled; only EnableVanilla makes vanilla
		// draggable, and sugar waits for the vanilla pour to end.
		vanilla.enabled = false;
		vanilla.gameObject.SetActive(true);
		vanilla.transform.DOLocalMoveX(-1.5f, 0.7f).SetEase(Ease.OutCubic);
		yield return new WaitForSeconds(0.2f);
		sugar.enabled = false;
		sugar.gameObject.SetActive(true);
		sugar.transform.DOLocalMoveX(1.5f, 0.7f).SetEase(Ease.OutCubic);
		yield return new WaitForSeconds(0.2f);
		EnableVanilla();
	}

	#endregion

	#region Milk

	private void EnableMilk()
	{
		// Bowl milk starts invisible and at scale 0 so MilkDrop can grow and fade it in.
		bowlMilk.color = new Color(1, 1, 1, 0);
		bowlMilk.transform.localScale = Vector3.zero;
		milk.enabled = true;
		gameController.ShowDragTip(new[] { milk.transform.position, bowl.position }, 1.5f);
		milk.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
		milk.enabled = true;
		milk.GetComponent<Collider2D>().enabled = true;
		milk.transform.localScale = Vector3.one;
		milk.dragTarget.transform.DOScale(1.05f, 0.7f).SetLoops(-1, LoopType.Yoyo);
	}

	public void OnMilkHover(SpriteCollisionTriggerTool tool)
	{
		tool.drag.enabled = false;
		tool.GetComponent<Collider2D>().enabled = false;
		var pos = tool.cols[0].transform.position;
		// Places the carton 1 right and 1 up from the hovered collider, keeping its own z, before
		// tilting it 60 degrees.
		pos.x += 1.0f;
		pos.y += 1.0f;
		pos.z = tool.drag.dragTarget.position.z;
		tool.drag.dragTarget.DOMove(pos, 0.4f).OnComplete(() =>
		{
			tool.drag.dragTarget.DOLocalRotate(new Vector3(0, 0, 60), 0.5f).SetDelay(0.1f).SetEase(Ease.OutCubic)
				.OnComplete(() =>
				{
					StartCoroutine(MilkDrop());
				});
		});
	}

	private IEnumerator MilkDrop()
	{
		bowlMilk.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		var drop = milk.dragTarget.GetChild(0);
		drop.gameObject.SetActive(true);
		drop.localScale = Vector3.zero;
		// Bowl milk grows and fades from 0.5 s to 2.0 s; the 2.5 s wait below lets it finish
		// before the stream shrinks.
		bowlMilk.transform.DOScale(1f, 1.5f).SetDelay(0.5f);
		bowlMilk.DOFade(1, 1.5f).SetDelay(0.5f);
		drop.DOScale(1, 0.5f);
		// The looping pour sound is stopped later by the same path string, so both strings must
		// match.
		AudioManager.Instance.PlayMusic("Sounds/Pouring juice", 1, true);
		yield return new WaitForSeconds(2.5f);
		yield return drop.DOScale(0, 0.5f).WaitForCompletion();
		AudioManager.Instance.StopMusicByPath("Sounds/Pouring juice");
		yield return milk.dragTarget.DOLocalRotate(Vector3.zero, 0.5f).SetEase(Ease.InCubic).WaitForCompletion();
		milk.enabled = true;
		milk.BackPosition();
		// Invoke finds EnableEgg by its name string, so renaming the method breaks this chain.
		Invoke("EnableEgg", 0.5f);
		AudioManager.Instance.PlaySoundEffect("CommVO/Yummy");
	}

	#endregion

	#region Vanilla

	private void EnableVanilla()
	{
		vanilla.enabled = true;
		vanilla.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
		bowlVanilla.color = new Color(1, 1, 1, 0);
		bowlVanilla.transform.localScale = Vector3.zero;
		gameController.ShowDragTip(new[] { vanilla.transform.position, bowl.position }, 1.5f);
		vanilla.enabled = true;
		vanilla.GetComponent<Collider2D>().enabled = true;
		vanilla.transform.localScale = Vector3.one;
		vanilla.dragTarget.transform.DOScale(1.05f, 0.7f).SetLoops(-1, LoopType.Yoyo);
	}

	public void OnVanillaHover(SpriteCollisionTriggerTool tool)
	{
		tool.drag.enabled = false;
		tool.GetComponent<Collider2D>().enabled = false;
		var pos = tool.cols[0].transform.position;
		pos.x += 1.0f;
		pos.y += 0.5f;
		pos.z = tool.drag.dragTarget.position.z;
		tool.drag.dragTarget.DOLocalMove(pos, 0.4f).OnComplete(() =>
		{
			tool.drag.dragTarget.DOLocalRotate(new Vector3(0, 0, 60), 0.5f).SetDelay(0.1f).SetEase(Ease.OutCubic)
				.OnComplete(() =>
				{
					StartCoroutine(VanillaDrop());
				});
		});
	}

	private IEnumerator VanillaDrop()
	{
		bowlVanilla.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		var drop = vanilla.dragTarget.GetChild(0);
		drop.gameObject.SetActive(true);
		drop.localScale = Vector3.zero;
		bowlVanilla.transform.DOScale(1f, 1.5f).SetDelay(0.5f);
		bowlVanilla.DOFade(1, 1.5f).SetDelay(0.5f);
		drop.DOScale(1, 0.25f);
		AudioManager.Instance.PlaySoundEffect("Sounds/Water drop", 1f, 0.8f);
		// py is the stream's start height; each of the three drops is reset to it, regrows in 0.25
		// s and falls 1.5 over 0.9 s after a 0.1 s delay.
		var py = drop.position.y;
		drop.DOMoveY(py - 1.5f, 0.9f).SetDelay(0.1f);
		// The first two drops are cut off after 0.5 s, partway down, by DOKill; the third gets 1.0
		// s, exactly the 0.1 s delay plus the 0.9 s fall.
		yield return new WaitForSeconds(0.5f);
		drop.DOKill();
		drop.localScale = Vector3.zero;
		drop.position = new Vector3(drop.position.x, py, drop.position.z);
		drop.DOScale(1, 0.25f);
		drop.DOMoveY(py - 1.5f, 0.9f).SetDelay(0.1f);
		yield return new WaitForSeconds(0.5f);
		drop.DOKill();
		drop.localScale = Vector3.zero;
		drop.position = new Vector3(drop.position.x, py, drop.position.z);
		drop.DOScale(1, 0.25f);
		drop.DOMoveY(py - 1.5f, 0.9f).SetDelay(0.1f);
		yield return new WaitForSeconds(1.0f);
		drop.DOKill();
		drop.localScale = Vector3.zero;

		yield return new WaitForSeconds(0.4f);
		yield return vanilla.dragTarget.DOLocalRotate(Vector3.zero, 0.5f).SetEase(Ease.InCubic).WaitForCompletion();
		vanilla.enabled = true;
		vanilla.BackPosition();
		// EnableSugar is also found by its name string, the same as EnableEgg.
		Invoke("EnableSugar", 0.5f);
		AudioManager.Instance.PlaySoundEffect("CommVO/Delicious");
	}

	#endregion

	#region Sugar

	private void EnableSugar()
	{
		sugar.enabled = true;
		sugar.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
		bowlSugar.color = new Color(1, 1, 1, 0);
		bowlSugar.transform.localScale = Vector3.zero;
		gameController.ShowDragTip(new[] { sugar.transform.position, bowl.position }, 1.5f);
		sugar.enabled = true;
		sugar.GetComponent<Collider2D>().enabled = true;
		sugar.transform.localScale = Vector3.one;
		sugar.dragTarget.transform.DOScale(1.05f, 0.7f).SetLoops(-1, LoopType.Yoyo);
	}

	public void OnSugarHover(SpriteCollisionTriggerTool tool)
	{
		tool.drag.enabled = false;
		tool.GetComponent<Collider2D>().enabled = false;
		var pos = tool.cols[0].transform.position;
		pos.x += 1.0f;
		pos.y += 1.0f;
		pos.z = tool.drag.dragTarget.position.z;
		tool.drag.dragTarget.DOLocalMove(pos, 0.4f).OnComplete(() =>
		{
			// Sugar tilts further, 80 degrees, than milk and vanilla at 60.
			tool.drag.dragTarget.DOLocalRotate(new Vector3(0, 0, 80), 0.5f).SetDelay(0.1f).SetEase(Ease.OutCubic)
				.OnComplete(() =>
				{
					StartCoroutine(DropSugar());
				});
		});
	}

	private IEnumerator DropSugar()
	{
		var da = sugar.GetComponent<DynamicAsset>();
		// Switches to the pouring sprite; the sprite is set back once the pour ends and the tool
		// has rotated upright.
		da.url = "Level1/1_2/sugar2.png";
		var particle = sugar.GetComponentInChildren<ParticleSystem>();
		particle.Play();
		AudioManager.Instance.PlaySoundEffect("Sounds/Pour Cereal");
		bowlSugar.gameObject.SetActive(true);
		bowlSugar.DOFade(1, 2f);
		bowlSugar.transform.DOScale(1f, 2f).SetDelay(0.5f);
		yield return new WaitForSeconds(2.5f);
		particle.Stop();

		yield return new WaitForSeconds(0.5f);
		yield return sugar.dragTarget.DOLocalRotate(new Vector3(0, 0, 0), 0.5f).WaitForCompletion();
		da.url = "Level1/1_2/sugar1.png";
		sugar.enabled = true;
		sugar.BackPosition();
		AudioManager.Instance.PlaySoundEffect("Sounds/Kids Laughing 2");
		yield return new WaitForSeconds(0.5f);
		sugar.transform.DOLocalMoveX(6f, 0.6f).SetEase(Ease.InCubic);
		vanilla.transform.DOLocalMoveX(6f, 0.6f).SetDelay(0.2f).SetEase(Ease.InCubic);
		// Tools leave 0.2 s apart; waiting on milk, the last to start, means all three are off
		// screen before they are deactivated and Complete runs.
		yield return milk.transform.DOLocalMoveX(6f, 0.6f).SetDelay(0.4f).SetEase(Ease.InCubic).WaitForCompletion();
		AudioManager.Instance.PlaySoundEffect("CommVO/WellDone");
		sugar.gameObject.SetActive(false);
		vanilla.gameObject.SetActive(false);
		milk.gameObject.SetActive(false);
		Complete();
	}

	#endregion
}
