/*
 * Drives a step where the player carries mix from a bowl into two moulds with a spoon. Init parks
 * both moulds at X 5.8 and keeps the spoon's drag disabled. ShowAnim brings in the bowl, the
 * moulds and the spoon, then calls EnableSpoon. OnSpoonHover stops the drag and runs
 * OnSpoolHoverBowl. That coroutine pours into the hovered mould, grows its Mix7 and counts the
 * pour. It then either calls Complete or calls EnableSpoon again. The two counters are the state
 * shared across these calls.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using DG.Tweening.Core;

public class Level5Step3 : BaseStep
{
	[Space]
	public ParticleSystem completeParticle;

	public Transform bowl;

	public Transform modul1,
		modul2;

	public SpriteDrag spoon;

	/// <summary>
	/// Full size of a mould's Mix7: a little narrower (0.92) and taller (1.08) than normal.
	/// </summary>
	private Vector3 m_moduleMixSize = new Vector3(0.92f, 1.08f, 1);

	/// <summary>
	/// Pours made into modul1 and modul2. Their sum decides completion at 4 and whether the
	/// begin-drag handler is still to be added.
	/// </summary>
	private int m_SpoonTime1, m_SpoonTime2;

	public override void Init(System.Action onInited)
	{
		modul1.SetLocalPosX(5.8f);
		modul2.SetLocalPosX(5.8f);
		spoon.enabled = false;
		spoon.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
		DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);
	}

	public override void Show()
	{
		StartCoroutine(ShowAnim());
	}

	public override void Complete()
	{
		if (completeParticle)
		{
			completeParticle.Play();
		}
		uiController.ShowNextButton();
		if (onComplete != null) onComplete();
	}

	public override void Clear(System.Action onCleared)
	{
		base.Clear(onCleared);
		// The spoon is parented to the bowl so it leaves together with the bowl's tween.
		spoon.transform.parent = bowl;
		bowl.DOLocalMoveX(6.4f, 0.65f).SetDelay(0.4f).SetEase(Ease.InCubic);
		modul2.DOLocalMoveX(5.8f, 0.65f).SetDelay(0.9f).SetEase(Ease.InCubic);
		modul1.DOLocalMoveX(5.8f, 0.65f).SetDelay(1.1f).SetEase(Ease.InCubic).OnComplete(() =>
		{
			onCleared();
		});
	}

	IEnumerator ShowAnim()
	{
		yield return new WaitForSeconds(0.1f);
		AudioManager.Instance.PlaySoundEffect("Sounds/loading_3");
		bowl.DOScale(0.57f, 1f);
		yield return bowl.DOLocalJump(new Vector3(0f, 2.43f, 0f), 1.5f, 1, 1f).WaitForCompletion();
		AudioManager.Instance.PlaySoundEffect("Sounds/Cookie cutter");
		modul1.DOLocalMoveX(-1.58f, 0.7f).SetEase(Ease.OutCubic);
		yield return modul2.DOLocalMoveX(1.58f, 0.7f).SetDelay(0.25f).SetEase(Ease.OutCubic).WaitForCompletion();
		AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
		yield return spoon.transform.DOLocalMoveX(0.5f, 0.7f).SetEase(Ease.OutCubic).WaitForCompletion();
		EnableSpoon();
	}

	void EnableSpoon()
	{
		// Pulses the drag target between its current X scale and 90% of it, looping forever.
		spoon.dragTarget.DOScale(spoon.dragTarget.localScale.x * 0.9f, 0.7f).SetLoops(-1, LoopType.Yoyo);
		spoon.enabled = true;
		spoon.GetComponent<SpriteCollisionTriggerTool>().cols = new Collider2D[] {modul1.GetComponent<Collider2D>(), modul2.GetComponent<Collider2D>()};
		spoon.GetComponent<SpriteCollisionTriggerTool>().Reset();
		Vector3 posNotMax = Vector3.zero;
		// Picks moulds at random until it finds one whose Mix7 is not yet full (Y scale below 1).
		// Example: after one pour Mix7's Y is 0.72, so the mould still qualifies. After a second
		// pour it is 1.08, so it no longer does.
		while (true)
		{
			Transform modul = null;
			if (Random.value > 0.5f)
			{
				modul = modul1;
			}
			else
			{
				modul = modul2;
			}
			if (modul.Find("Mix7").localScale.y < 1)
			{
				posNotMax = modul.position;
				break;
			}
		}
		// The drag tip is shown on every call, but the handler below is added only on the first
		// call, while both counts are still 0. This keeps one scoop handler from stacking up
		// across repeated calls.
		gameController.ShowDragTip(new Vector3[] {spoon.transform.position, posNotMax}, 1.5f);
		if (m_SpoonTime1 + m_SpoonTime2 > 0)
			return;
		spoon.OnBeginDragAction += obj =>
		{
			AudioManager.Instance.PlaySoundEffect("Sounds/Spoon ice cream");
			Transform spoonIn = spoon.transform.Find("In");
			// The bowl only gives up mix when the spoon is empty, meaning "In" is hidden or scaled
			// to 0. Each scoop shrinks the bowl's Mix7 to 90% and lowers it by 0.1.
			if (!spoonIn.gameObject.activeSelf || spoonIn.localScale.x == 0)
			{
				Transform t = bowl.Find("Mix7");
				t.DOScale(t.localScale * 0.9f, 0.3f);
				t.DOLocalMoveY(t.localPosition.y - 0.1f, 0.3f);
			}
			spoonIn.gameObject.SetActive(true);
			spoonIn.localScale = Vector3.one;
		};
	}

	public void OnSpoonHover(SpriteCollisionTriggerTool tool)
	{
		// Input and running tweens on the drag are stopped so the scripted pour can take over the
		// spoon.
		tool.drag.enabled = false;
		tool.drag.DOKill();
		StartCoroutine(OnSpoolHoverBowl(tool.hoverCollider2D.transform));
	}

	IEnumerator OnSpoolHoverBowl(Transform selectedModul)
	{
		spoon.transform.DOScale(1f, 0.1f);
		yield return spoon.transform.DOLocalMove(selectedModul.position + new Vector3(1f, 1f, -3f), 0.7f).SetEase(Ease.InOutSine).WaitForCompletion();
		yield return spoon.transform.DOLocalRotate(new Vector3(0f, 0f, 20), 0.4f).WaitForCompletion();
		AudioManager.Instance.PlaySoundEffect("Sounds/Liquid hit");
		Transform spoonIn = spoon.transform.Find("In");
		spoonIn.DOScale(0, 1.2f);
		Vector3 sc = m_moduleMixSize;
		// The first pour into a mould fills it to 1/1.5 of full, about (0.613, 0.72, 0.667). Any
		// later pour into that mould sets it to the full m_moduleMixSize.
		if (selectedModul == modul1)
		{
			if (m_SpoonTime1 == 0)
			{
				sc = (m_SpoonTime1 + 1) / 1.5f * m_moduleMixSize;
			}
		}
		else
		{
			if (m_SpoonTime2 == 0)
			{
				sc = (m_SpoonTime2 + 1) / 1.5f * m_moduleMixSize;
			}
		}
		selectedModul.Find("Mix7").DOScale(sc, 1.1f);
		yield return new WaitForSeconds(1f);
		// After 1 s the spoon's contents are snapped to zero and stay hidden, even though the
		// scale tween above runs for 1.2 s.
		spoonIn.localScale = Vector3.zero;
		GameManager.PlayRandomSound(new string[] {"CommVO/Great", "CommVO/Nice", "Sounds/Kids Laughing 2", "CommVO/Fabulous", "Sounds/Oh yeah", "Sounds/Yo Ho", "Sounds/Uh-huh", "Sounds/Ah ha", "CommVO/Good", "Sounds/Kids Laughing 3"});
		spoon.transform.DOLocalRotate(Vector3.zero, 0.5f);
		yield return spoon.transform.DOLocalMove(new Vector3(0.5f, 3.37f, -3f), 0.65f).SetEase(Ease.InCubic).WaitForCompletion();
		spoonIn.gameObject.SetActive(false);
		if (selectedModul == modul1)
		{
			m_SpoonTime1++;
		}
		else
		{
			m_SpoonTime2++;
		}
		// The step completes after four pours in total, however they are split between the moulds.
		// Otherwise the spoon and tip are set up again.
		if (m_SpoonTime1 + m_SpoonTime2 == 4)
		{
			Complete();
		}
		else
		{
			EnableSpoon();
		}
	}
}
