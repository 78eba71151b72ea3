/*
 * Bakes the two moulds in an oven. ShowAnim opens the door by swapping its sprite URL, jumps each
 * mould inside and scales it to 0.8, closes the door and shows the oven popup with a voice line.
 * Init wires the popup's onComplete to StartOven. StartOven turns the dials, starts a looping hum
 * and a pulsing light, and blends the mix through two baked sprites while winding the timer dial
 * back. It then stops the light and hum, opens the door and calls Complete. Clear calls onCleared
 * right away, with no exit animation.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Level5Step4 : BaseStep
{
	[Space]
	public ParticleSystem completeParticle;

	public Transform modul1;
	public Transform modul2;

	public Transform oven;
	public OvenPopUpController ovenPopUp;

	public override void Init(System.Action onInited)
	{
		DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);
		ovenPopUp.onComplete = () =>
		{
			StartCoroutine(StartOven());
		};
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
		uiController.ShowNextButton(1);
		if (onComplete != null) onComplete();
	}

	public override void Clear(System.Action onCleared)
	{
		base.Clear(onCleared);
		onCleared();
	}

	IEnumerator ShowAnim()
	{
		yield return new WaitForSeconds(0.5f);
		AudioManager.Instance.PlaySoundEffect("Sounds/Open and close door");
		oven.Find("Door").GetComponent<DynamicAsset>().url = "Level3/6/oven_door1.png";
		yield return new WaitForSeconds(0.5f);
		AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 0.1f);
		yield return modul1.DOLocalJump(new Vector3(0, 1f, -6f), 4, 1, 1.5f).SetDelay(0.2f).WaitForCompletion();
		// Each mould lands at Z -6 and then gets its own depth: -0.1 here and -2 for modul2.
		modul1.SetPosZ(-0.1f);
		modul1.DOLocalMoveY(-0.78f, 0.5f);
		yield return modul1.DOScale(0.8f, 0.5f).WaitForCompletion();
		AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 0.2f);
		yield return modul2.DOLocalJump(new Vector3(0, 1f, -6f), 4, 1, 1.5f).SetDelay(0.2f).WaitForCompletion();
		modul2.SetPosZ(-2f);
		modul2.DOLocalMoveY(0.18f, 0.3f);
		yield return modul2.DOScale(0.8f, 0.5f).WaitForCompletion();
		oven.Find("Door").GetComponent<DynamicAsset>().url = "Level3/6/oven_door0.png";
		ovenPopUp.gameObject.SetActive(true);
		AudioManager.Instance.PlaySoundEffect("VO/Then bake your food about 30 minutes");
	}

	IEnumerator StartOven()
	{
		yield return new WaitForSeconds(0.1f);
		Transform time = oven.Find("TriggleTime");
		Transform temp = oven.Find("TriggleTemperature");
		time.DOLocalRotate(new Vector3(0f, 0f, -180f), 0.5f).SetDelay(0.1f);
		yield return temp.DOLocalRotate(new Vector3(0f, 0f, -180f), 0.5f).SetDelay(0.1f).WaitForCompletion();
		AudioManager.Instance.PlayMusic("Sounds/Freezer running");
		SpriteRenderer light = oven.Find("light").GetComponent<SpriteRenderer>();
		light.color = new Color(1f, 1f, 1f, 0f);
		light.gameObject.SetActive(true);
		light.DOFade(1f, 0.5f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
		modul1.GetComponentInChildren<ParticleSystem>().Play();
		modul2.GetComponentInChildren<ParticleSystem>().Play();
		Transform mix1 = modul1.Find("Mix");
		Transform mix2 = modul2.Find("Mix");
		DynamicAsset da1 = mix1.GetComponent<DynamicAsset>();
		DynamicAsset da2 = mix2.GetComponent<DynamicAsset>();
		SpriteRenderer sr1 = mix1.GetComponent<SpriteRenderer>();
		SpriteRenderer sr2 = mix2.GetComponent<SpriteRenderer>();
		da1.url = "Level5/4/2.png";
		da2.url = "Level5/4/2.png";
		sr1.color = new Color(1f, 1f, 1f, 0f);
		sr2.color = new Color(1f, 1f, 1f, 0f);
		// blendVal rises by 0.002 each frame, so the bake lasts about 500 frames. As it goes from
		// 0 to 1 the timer dial turns from -180 back to 0 degrees. In the first half, sprite 2.png
		// fades in with alpha blendVal*2; for example, at 0.25 the alpha is 0.5. In the second
		// half, 3.png fades in with alpha (blendVal-0.5)*2.
		float blendVal = 0;
		while (blendVal < 1f)
		{
			if (blendVal > 1) blendVal = 1;
			time.localEulerAngles = new Vector3(0, 0, -180 + blendVal * 180);
			if (blendVal < 0.5f)
			{
				sr1.color = new Color(1f, 1f, 1f, blendVal * 2);
				sr2.color = new Color(1f, 1f, 1f, blendVal * 2);
			}
			else
			{
				sr1.color = new Color(1f, 1f, 1f, (blendVal - 0.5f) * 2);
				sr2.color = new Color(1f, 1f, 1f, (blendVal - 0.5f) * 2);
			}
			// This is true on exactly one frame: the last one below 0.5. On that frame the mix
			// switches to 3.png at alpha 0, and the mould body takes 2.png so the first baked look
			// stays underneath.
			if (blendVal < 0.5f && blendVal + 2f / 1000 >= 0.5f)
			{
				mix1.GetComponent<DynamicAsset>().url = "Level5/4/3.png";
				mix2.GetComponent<DynamicAsset>().url = "Level5/4/3.png";

				sr1.color = new Color(1f, 1f, 1f, 0f);
				sr2.color = new Color(1f, 1f, 1f, 0f);

				modul1.GetComponent<DynamicAsset>().url = "Level5/4/2.png";
				modul2.GetComponent<DynamicAsset>().url = "Level5/4/2.png";
			}
			// The loop advances once per frame, so the bake's real duration depends on the frame
			// rate.
			yield return new WaitForEndOfFrame();
			blendVal += 2f / 1000;
		}
		light.DOKill();
		AudioManager.Instance.PlaySoundEffect("Sounds/Ding");
		AudioManager.Instance.StopMusicByPath("Sounds/Freezer running");
		yield return light.DOFade(0f, 0.5f).WaitForCompletion();
		oven.Find("Door").GetComponent<DynamicAsset>().url = "Level3/6/oven_door1.png";
		AudioManager.Instance.PlaySoundEffect("Sounds/Open and close door");
		yield return new WaitForSeconds(0.1f);
		AudioManager.Instance.PlaySoundEffect("CommVO/Great");
		Complete();
	}
}
