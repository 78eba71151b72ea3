/*
 * Runs a Unity mini-game step in which the player picks one of three moulds and then fills it with
 * five spoonfuls scooped from small bowls. Init places the bowls and moulds off screen and sets
 * their art, Show slides the moulds in and opens selection, and Update turns a click on a mould
 * into the selection that starts the SelectedModul coroutine. From then on, OnSpoonHover switches
 * between scooping from a bowl and pouring into the mould, each time changing which colliders the
 * spoon's trigger tool watches. m_SelectedModul, m_MixIndex and m_dropTime carry state between
 * these steps, and the fifth pour calls Complete.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Level3Step5 : BaseStep {
	[Space]
	public ParticleSystem completeParticle;

	public Transform smallBowlContainer;
	public Transform modul1;
	public Transform modul2;
	public Transform modul3;
	/// <summary>
	/// Null until a click picks a mould; the pours and Clear then use it as their target.
	/// </summary>
	private Transform m_SelectedModul;
	/// <summary>
	/// Set only after the mould slide-in finishes, and cleared on a pick so Update ignores further
	/// clicks.
	/// </summary>
	private bool m_CanSelectModul;

	public SpriteDrag spoon;
	/// <summary>
	/// The text between "mixture" and the last underscore of the last scooped bowl's url, or "0";
	/// it picks the fill art for the next pour.
	/// </summary>
	private string m_MixIndex;
	/// <summary>
	/// Counts pours; it is raised before each pour to name the marker "p" + n and the fill child n,
	/// and reaching 5 ends the step.
	/// </summary>
	int m_dropTime;

	public override void Init (System.Action onInited) {
		// Both branches do the same work for a different controller type. selectedColors is read
		// by bowl child order, so it needs an entry for every bowl.
		if (gameController is Level3GameController) {
			var gc = gameController as Level3GameController;
			int i = 0;
			foreach (Transform bowl in smallBowlContainer) {
				bowl.SetLocalPosX (4.7f);
				var mix = bowl.Find ("Mix").GetComponent<DynamicAsset> ();
				// An empty colour entry shows the plain mix art shrunk to 0.7.
				if (!string.IsNullOrEmpty (gc.selectedColors [i])) {
					mix.url = "Level3/4/mixture" + gc.selectedColors[i] + "_4.png";
				} else {
					mix.url = "Level3/2/mix7.png";
					mix.transform.localScale = Vector3.one * 0.7f;
				}
				i++;
			}
		} else if (gameController is Level4GameController) {
			var gc = gameController as Level4GameController;
			int i = 0;
			foreach (Transform bowl in smallBowlContainer) {
				bowl.SetLocalPosX (4.7f);
				var mix = bowl.Find ("Mix").GetComponent<DynamicAsset> ();
				if (!string.IsNullOrEmpty (gc.selectedColors [i])) {
					mix.url = "Level3/4/mixture" + gc.selectedColors[i] + "_4.png";
				} else {
					mix.url = "Level3/2/mix7.png";
					mix.transform.localScale = Vector3.one * 0.7f;
				}
				i++;
			}
		}

		// Runs after the bowl urls above are assigned; onInited is passed to DynamicAsset.Init
		// instead of being called here.
		var assets = GetComponentsInChildren<DynamicAsset> ();
		DynamicAsset.Init (assets, onInited);

		// Off screen; Show tweens the moulds back in.
		modul1.SetLocalPosX (5.5f);
		modul2.SetLocalPosX (5.5f);
		modul3.SetLocalPosX (5.5f);
		spoon.enabled = false;
	}

	public override void Show () {
		AudioManager.Instance.PlaySoundEffect ("Sounds/Cookie cutter", 1, 0.1f);
		// Staggered by 0.2 s, so modul3 lands last (0.4 + 0.7 = 1.1 s) and its OnComplete fires
		// with all three in place.
		modul1.DOLocalMoveX (0, 0.7f).SetEase (Ease.OutCubic);
		modul2.DOLocalMoveX (-1.4f, 0.7f).SetDelay (0.2f).SetEase (Ease.OutCubic);
		modul3.DOLocalMoveX (1.66f, 0.7f).SetDelay (0.4f).SetEase (Ease.OutCubic).OnComplete (() => {
			AudioManager.Instance.PlaySoundEffect("Sounds/Kids Laughing 3", 1);
			AudioManager.Instance.PlaySoundEffect("VO/See all those lovely donut molds", 1);
			m_CanSelectModul = true;
			modul1.DOScale (modul1.localScale.x * 1.1f, 0.7f).SetLoops(-1, LoopType.Yoyo);
			modul2.DOScale (modul2.localScale.x * 1.1f, 0.7f).SetLoops(-1, LoopType.Yoyo);
			modul3.DOScale (modul3.localScale.x * 1.1f, 0.7f).SetLoops(-1, LoopType.Yoyo);
			gameController.clickTip.SetLocalPosY(-1);
			gameController.clickTip.gameObject.SetActive(true);
		});
	}

	public override void Complete() {
		if (completeParticle) {
			completeParticle.Play ();
		}
		uiController.ShowNextButton (1);
		// Complete shows the next button before calling onComplete, and skips the callback when
		// none is set.
		if (onComplete != null) {
			onComplete ();
		}
	}

	public override void Clear (System.Action onCleared) {
		base.Clear (onCleared);
		// Bowls slide out first; only then does the chosen mould leave, and onCleared runs after
		// it arrives.
		smallBowlContainer.DOLocalMoveX (7.5f, 0.7f).SetEase (Ease.InCubic).OnComplete (() => {
			m_SelectedModul.DOLocalMoveX (6, 0.6f).SetEase (Ease.InCubic).OnComplete (() => {
				onCleared();
			});
		});
	}

	void Update () {
		// Clicks count only after the slide-in, before any pick, and not over UI.
		if (m_CanSelectModul && m_SelectedModul == null && Input.GetMouseButtonDown(0) && !InputUtil.CheckMouseOnUI()) {
			Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			Collider2D hit = Physics2D.OverlapPoint(mousePos);
			if (hit) {
				var selected = false;
				// If any BaseTool under the hit reports locked (and shows the store), the click is
				// used up without a pick, and m_CanSelectModul stays true so the player can choose
				// again.
				foreach (var it in hit.GetComponentsInChildren<BaseTool>(true)) {
					if (it.CheckLockedAndShowStore(true)) {
						selected = true;
						break;
					}
				}
				if (selected) {
					return;
				}
				m_CanSelectModul = false;
				m_SelectedModul = hit.transform;
				if (gameController is Level3GameController) {
					(gameController as Level3GameController).selectedModulName = GameManager.GetIndexByString(m_SelectedModul.name);
				} else if (gameController is Level4GameController) {
					(gameController as Level4GameController).selectedModulName = GameManager.GetIndexByString(m_SelectedModul.name);
				}
				gameController.clickTip.gameObject.SetActive(false);
				StartCoroutine (SelectedModul ());
			}
		}
	}

	IEnumerator SelectedModul () {
		// Waits one frame before the selection sequence starts.
		yield return 0;
		GameManager.PlayRandomSound (new string[]{"CommVO/GreatChoice", "CommVO/Great", "CommVO/Nice", "Sounds/Oh yeah", "Sounds/Yo Ho", "Sounds/Emmmmm~~~ I know what I want", "Sounds/Uh-huh", "Sounds/Ah ha", "CommVO/Fabulous", "CommVO/Good"});
		AudioManager.Instance.PlaySoundEffect ("Sounds/Cookie cutter", 1);
		// Each unchosen mould is pushed to z -2, slid out, and deactivated when its tween ends.
		if (modul1 != m_SelectedModul) {
			modul1.SetPosZ(-2);
			modul1.DOLocalMoveX (5.5f, 0.5f).SetEase (Ease.InCubic).OnComplete (() => modul1.gameObject.SetActive (false));
		}
		if (modul2 != m_SelectedModul) {
			modul2.SetPosZ(-2);
			modul2.DOLocalMoveX (5.5f, 0.5f).SetEase (Ease.InCubic).OnComplete (() => modul2.gameObject.SetActive (false));
		}
		if (modul3 != m_SelectedModul) {
			modul3.SetPosZ(-2);
			modul3.DOLocalMoveX (5.5f, 0.5f).SetEase (Ease.InCubic).OnComplete (() => modul3.gameObject.SetActive (false));
		}
		yield return new WaitForSeconds (0.6f);
		// Stops the endless scale pulse so it does not fight the scale-to-1 tween.
		m_SelectedModul.DOKill ();
		m_SelectedModul.DOScale (1, 0.5f).SetEase (Ease.InOutSine);
		yield return m_SelectedModul.DOMove (new Vector3 (0, -0.78f, 0), 0.6f).SetEase (Ease.InOutSine).WaitForCompletion ();
		AudioManager.Instance.PlaySoundEffect ("Sounds/Tools slide in and out", 1, 0.1f);
		AudioManager.Instance.PlaySoundEffect ("Sounds/Tools slide in and out", 1, 0.4f);

		int i = 0;
		// Each bowl takes the x at its child index, delayed i * 0.2 s; for example, the third bowl
		// reaches 0 after a 0.4 s delay.
		float[] pos = new float[]{ -2.6f, -1.3f, 0, 1.3f, 2.6f };
		foreach (Transform bowl in smallBowlContainer) {
			bowl.DOLocalMoveX (pos [i], 0.7f).SetDelay (i * 0.2f).SetEase (Ease.OutCubic);
			i++;
		}

		yield return new WaitForSeconds (1.2f);
		spoon.gameObject.SetActive (true);
		AudioManager.Instance.PlaySoundEffect ("Sounds/Tools slide in and out", 1, 0.1f);
		yield return spoon.transform.DOLocalMoveX (2.36f, 0.7f).SetEase (Ease.InOutSine).WaitForCompletion ();
		spoon.dragTarget.DOScale (spoon.dragTarget.localScale.x * 0.9f, 0.7f).SetLoops (-1, LoopType.Yoyo);
		spoon.enabled = true;
		// The spoon's trigger tool starts out watching every bowl collider.
		spoon.GetComponent<SpriteCollisionTriggerTool> ().cols = smallBowlContainer.GetComponentsInChildren<Collider2D> ();
		// The drag hint runs from the spoon to the middle bowl (child 2).
		gameController.ShowDragTip (new Vector3[] {
			spoon.dragTarget.position,
			smallBowlContainer.GetChild (2).position,
		});
		AudioManager.Instance.PlaySoundEffect ("VO/add the colored mixture into the mold", 1);
	}

	public void OnSpoonHover (SpriteCollisionTriggerTool tool) {
		spoon.enabled = false;
		// A collider whose name starts with "Mould" means a pour; any other collider is taken to
		// be a bowl.
		if (tool.hoverCollider2D.name.IndexOf("Mould") == 0) {
			StartCoroutine (OnHoverModul ());
		} else {
			StartCoroutine (OnHoverBowl (tool.hoverCollider2D.transform));
		}
	}

	IEnumerator OnHoverModul () {
		yield return spoon.transform.DOScale (1, 0.3f).WaitForCompletion ();
		m_dropTime++;
		// Subtracts the scaled trigger offset so the spoon's trigger point, not its pivot, lands
		// on the marker; with triggerPos (0.5, 0) and scale 1, the pivot stops 0.5 left of "p1".
		var pos = m_SelectedModul.Find ("p" + m_dropTime).position - spoon.triggerPos.localPosition * spoon.transform.localScale.x;
		pos.z = -3;
		yield return spoon.transform.DOMove (pos, 0.5f).WaitForCompletion ();
		var modulMix = m_SelectedModul.Find (m_dropTime.ToString ());
		var maskUrl = "Level3/5/" + m_SelectedModul.name.ToLower () + "_shadow" + m_dropTime + ".png";
		// The mask texture loads through a callback, so the fill animation starts only once it
		// arrives.
		ResManager.Instance.LoadAsset (new ResManager.Asset (maskUrl, ResManager.AssetType.Texture2D, ResManager.AssetPath.StreamingAssets), obj => {
			modulMix.GetComponent<BreadController> ().SetMask (obj.texture);
			StartCoroutine (HoverMudul2 (modulMix));
		});
	}

	IEnumerator HoverMudul2 (Transform modulMix) {
		var sr = modulMix.GetComponent<SpriteRenderer> ();
		// Made transparent before activation so the DOFade below rises from 0.
		sr.color = new Color (1, 1, 1, 0);
		modulMix.GetComponent<DynamicAsset> ().url = "Level3/5/mixture" + m_MixIndex + ".png";
		modulMix.gameObject.SetActive (true);

		// The pouring sound loops until the spoon tilts back.
		AudioManager.Instance.PlayMusic ("Sounds/Pouring juice", 1, true);

		sr.DOFade (1, 0.7f);
		spoon.transform.Find ("In").GetComponent<SpriteRenderer> ().DOFade (0, 0.7f);
		yield return spoon.transform.DOLocalRotate (new Vector3 (0, 0, 20), 0.7f).WaitForCompletion ();
		yield return spoon.transform.DOLocalRotate (new Vector3 (0, 0, 0), 0.5f).WaitForCompletion ();
		AudioManager.Instance.StopMusicByPath("Sounds/Pouring juice");

		spoon.dragTarget.DOLocalRotate (Vector3.zero, 0.5f);
		yield return spoon.dragTarget.DOScale (1, 0.5f).WaitForCompletion ();

		GameManager.PlayRandomSound (new string[]{ "VO/Wow you are very talented", "CommVO/Great", "CommVO/Nice", "Sounds/Kids Laughing 2", "Sounds/Kids Laughing 3", "Sounds/Oh yeah", "Sounds/Yo Ho", "Sounds/Uh-huh", "Sounds/Ah ha", "CommVO/Fabulous", "CommVO/Good job"  });
		// The fifth pour ends the step: the spoon leaves and Complete runs.
		if (m_dropTime == 5) {
			spoon.DOKill ();
			yield return spoon.transform.DOLocalMoveX (5.6f, 0.6f).SetEase (Ease.InCubic).WaitForCompletion ();
			spoon.gameObject.SetActive (false);
			Complete ();
		} else {
			var triggerTool = spoon.GetComponent<SpriteCollisionTriggerTool> ();
			// Rebuilt from the bowls; scooped bowls lost their colliders in OnHoverBowl, so only
			// unused bowls can be hovered.
			triggerTool.cols = smallBowlContainer.GetComponentsInChildren<Collider2D> ();
			triggerTool.Reset ();
			spoon.dragTarget.DOScale (spoon.dragTarget.localScale.x * 0.9f, 0.7f).SetLoops (-1, LoopType.Yoyo);
			spoon.enabled = true;
			spoon.dragChangeScale = 0.6f;
		}
	}

	IEnumerator OnHoverBowl (Transform bowl) {
		// Removing the collider keeps this bowl from being scooped again and leaves it out of
		// later rebuilt lists.
		Destroy (bowl.GetComponent <Collider2D> ());
		yield return spoon.transform.DOScale (0.4f, 0.3f).WaitForCompletion ();
		// Same trigger-point offset as in OnHoverModul, using the spoon's shrunken 0.4 scale.
		var pos = bowl.position - spoon.triggerPos.localPosition * spoon.transform.localScale.x;
		pos.z = -3;
		yield return spoon.transform.DOMove (pos, 0.5f).WaitForCompletion ();
		var spoonIn = spoon.transform.Find ("In");
		var bowlMix = bowl.Find ("Mix");
		var bowlMixUrl = bowlMix.GetComponent<DynamicAsset> ().url;
		var index = "0";
		// For "Level3/4/mixture3_4.png" the start is just after "mixture" and the end is the last
		// "_", so index is "3"; "mix7.png" has no "mixture" and keeps "0".
		var idx = bowlMixUrl.IndexOf ("mixture");
		if (idx > -1) {
			idx += "mixture".Length;
			index = bowlMixUrl.Substring(idx, bowlMixUrl.LastIndexOf("_") - idx);
		}
		m_MixIndex = index;
		var spoonInUrl = "Level3/5/bowl_coloring" + index + ".png";
		spoonIn.GetComponent<DynamicAsset> ().url = spoonInUrl;
		var sr = spoonIn.GetComponent<SpriteRenderer> ();
		sr.color = new Color (1, 1, 1, 0);
		spoonIn.gameObject.SetActive (true);

		yield return spoon.transform.DOLocalRotate (Vector3.zero, 0.1f).SetLoops(4, LoopType.Yoyo).WaitForCompletion ();
		yield return spoon.transform.DOLocalRotate (new Vector3 (0, 0, 20), 0.4f).WaitForCompletion ();
		// The bowl's mix shrinks by half and sinks 0.2 to show it has been scooped.
		bowlMix.DOScale (bowlMix.localScale.x * 0.5f, 0.4f);
		bowlMix.DOLocalMoveY (bowlMix.localPosition.y - 0.2f, 0.4f);
		yield return spoon.transform.DOLocalRotate (new Vector3 (0, 0, 0), 0.3f).WaitForCompletion ();
		AudioManager.Instance.PlaySoundEffect("Sounds/Spoon ice cream", 1);
		sr.DOFade (1, 0.3f);
		yield return spoon.transform.DOLocalRotate (new Vector3 (0, 0, -10), 0.3f).WaitForCompletion ();

		spoon.dragTarget.DOLocalRotate (Vector3.zero, 0.5f);
		yield return spoon.dragTarget.DOScale (1, 0.5f).WaitForCompletion ();

		var tool = spoon.GetComponent<SpriteCollisionTriggerTool> ();
		// While the spoon is full, the trigger tool watches only the chosen mould.
		tool.cols = new Collider2D[]{ m_SelectedModul.GetComponent<Collider2D> () };
		tool.Reset ();
		spoon.dragTarget.DOScale (spoon.dragTarget.localScale.x * 0.9f, 0.7f).SetLoops (-1, LoopType.Yoyo);
		spoon.enabled = true;
		spoon.dragChangeScale = 0.9f;
		gameController.ShowDragTip (new Vector3[] {
			spoon.dragTarget.position,
			m_SelectedModul.position,
		});
	}
}
