/*
 * Builds the finished donut from earlier choices, then lets the player pick a glitter and sprinkle
 * it on. Init sets image paths for the bread base, each of the five colour parts, their shadow
 * masks and the bottle colour, and hands onInited to DynamicAsset.Init. Show slides the dish and
 * glitter bar in, then wires each icon to OnClickGliters. A click stores the glitter id and arms
 * the bread collider. Update waits for a world click on the bread and starts PlayGlitters, which
 * ends in Complete.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Level3Step10 : BaseStep
{
	[Space]
	public ParticleSystem completeParticle;
	public Transform dish;
	public RectTransform glitersList;
	public ParticleSystem glitersParticle;
	public Color[] gliterColors;

	private Transform m_bread;
	private string m_selectedGliterId;

	public override void Init(Action onInited)
	{
		// Icon clicks stay off until ShowAnim finishes sliding the bar in and turns the raycaster
		// back on.
		glitersList.GetComponent<GraphicRaycaster>().enabled = false;

		string moduleName = (gameController as Level3GameController).selectedModulName;
		m_bread = dish.Find("Bread");
		m_bread.GetComponent<DynamicAsset>().url = "Level3/9/donut" + moduleName + "/0.png";
		for (int i = 0; i < 5; i++)
		{
			string color = Level3PageManager.Instance.gameController.selectedColors[i];
            // An unselected part falls back to 0.png, the same image used for the bread base.
            if (color == string.Empty)
                color = "0";
			Transform part = m_bread.Find((i + 1).ToString());
			part.GetComponent<DynamicAsset>().url = "Level3/9/donut" + moduleName + "/" + color + ".png";
			string assetPath = "Level3/5/mould" + moduleName + "_shadow" + (i + 1) + ".png";
			// Each part's mask loads asynchronously and is applied whenever its texture arrives;
			// `part` is a fresh variable on each pass, so every callback reaches its own part.
			ResManager.Instance.LoadAsset(new ResManager.Asset(assetPath, ResManager.AssetType.Texture2D, ResManager.AssetPath.StreamingAssets, false), (ResManager.Asset obj) =>
			{
				part.GetComponent<BreadController>().SetMask(obj.texture);
			});
		}
		m_bread.Find("Color").GetComponent<DynamicAsset>().url = "Level3/9/mould" + moduleName + "/" + (gameController as Level3GameController).selecteBottleName + ".png";
		DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);
	}

	public override void Show()
	{
		StartCoroutine(ShowAnim());
	}

	public override void Complete()
	{
		uiController.ShowNextButton();

		if (onComplete != null)
			onComplete.Invoke();
	}

	public override void Clear(Action onCleared)
	{
		base.Clear(onCleared);

		gameController.dragTip.gameObject.SetActive(false);
		gameController.clickTip.gameObject.SetActive(false);

		// Disabling the collider stops a late click from starting PlayGlitters while the bar
		// slides out.
		m_bread.GetComponent<Collider2D>().enabled = false;

		// The bar is hidden and onCleared is called only after the slide-down tween ends.
		glitersList.DOAnchorPosY(-141f, .6f).SetEase(Ease.InBack).OnComplete(() =>
		{
			glitersList.gameObject.SetActive(false);
			onCleared();
		});
	}

	private IEnumerator ShowAnim()
	{
		yield return new WaitForSeconds(0.1f);

		AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
		yield return dish.DOMoveX(0, .7f).SetEase(Ease.OutCubic).WaitForCompletion();
		yield return dish.DOScale(1.4f, .7f).SetEase(Ease.OutCubic).WaitForCompletion();

		glitersList.gameObject.SetActive(true);

		yield return new WaitForSeconds(.1f);

		(glitersList.Find("ScrollView") as RectTransform).SetAnchoredPosX(-1341);
		AudioManager.Instance.PlaySoundEffect("Sounds/Selection bar move in");
		yield return glitersList.DOAnchorPosY(189f, .7f).SetEase(Ease.OutBack).WaitForCompletion();

		AudioManager.Instance.PlaySoundEffect("Sounds/Slide the sight");
		yield return glitersList.Find("ScrollView").GetComponent<RectTransform>().DOAnchorPosX(0, 1).SetEase(Ease.OutBack).WaitForCompletion();

		glitersList.GetComponent<GraphicRaycaster>().enabled = true;

		IconButton[] icons = glitersList.GetComponentsInChildren<IconButton>();
		foreach (IconButton icon in icons)
		{
			// Icons are wired only now, once the bar is in place and can take clicks.
			icon.OnClick = OnClickGliters;
		}

		AudioManager.Instance.PlaySoundEffect("VO/See all those fancy food glitters");
		AudioManager.Instance.PlaySoundEffect("VO/Choose your favorite to decorate the donut", 1, 2);
	}

	void Update()
	{
		// Clicks over UI are ignored so that picking an icon does not also count as a click on the
		// bread.
		if (Input.GetMouseButtonDown(0) && !InputUtil.CheckMouseOnUI())
		{
			// Nothing happens until OnClickGliters has stored an id.
			if (string.IsNullOrEmpty(m_selectedGliterId))
				return;
			Collider2D col = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
			if (col && col.name.Equals("Bread"))
			{
				gameController.clickTip.gameObject.SetActive(false);
				// Turning the collider off means OverlapPoint can't find the bread again, so one
				// click starts only one sprinkle; picking another icon turns it back on.
				col.enabled = false;
				StartCoroutine(PlayGlitters());
			}
		}
	}

	void OnClickGliters(IconButton icon)
	{
		AudioManager.Instance.PlaySoundEffect("Sounds/Soda cup");
		GameManager.PlayRandomSound(new string[] { "CommVO/GreatChoice", "CommVO/Great", "CommVO/Nice", "Sounds/Kids Laughing 2", "Sounds/Kids Laughing 3", "Sounds/Oh yeah", "Sounds/Yo Ho", "Sounds/Uh-huh", "Sounds/Ah ha", "CommVO/Fabulous", "CommVO/Good" });
        
		// This id has to be a numeric string counting from 1, because PlayGlitters parses it to
		// index gliterColors and builds the glitter file name from it.
		m_selectedGliterId = GameManager.GetIndexByString(icon.id);
		(gameController as Level3GameController).selectedGlitterName = m_selectedGliterId;
		gameController.clickTip.position = m_bread.position;
		gameController.clickTip.gameObject.SetActive(true);
		m_bread.GetComponent<Collider2D>().enabled = true;
	}

	IEnumerator PlayGlitters()
	{
		var module = glitersParticle.main;
		// For example, an id of "2" tints the particles with gliterColors[1] and loads
		// glitter2.png.
		module.startColor = gliterColors[int.Parse(m_selectedGliterId) - 1];
		glitersParticle.Play();

		AudioManager.Instance.PlaySoundEffect("Sounds/Shake sprinkles");
		yield return new WaitForSeconds(0.5f);

		string moduleName = (gameController as Level3GameController).selectedModulName;
		Transform glitter = m_bread.Find("glitter");
		Transform glitter1 = m_bread.Find("glitter1");
		glitter1.gameObject.SetActive(true);
		glitter1.GetComponent<DynamicAsset>().url = "Level3/10/donut_glitter" + moduleName + "/glitter" + m_selectedGliterId + ".png";
		// The overlay starts fully transparent so that it can fade in over the bread.
		glitter1.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
		yield return glitter1.GetComponent<SpriteRenderer>().DOFade(1, 0.5f).SetDelay(0.1f).WaitForCompletion();
		// The permanent glitter layer takes the same image before the overlay is hidden, so the
		// glitter stays after the fade.
		glitter.GetComponent<DynamicAsset>().url = glitter1.GetComponent<DynamicAsset>().url;
		glitersParticle.Stop();

		AudioManager.Instance.PlayMusic("CommVO/Beautiful");
		glitter1.gameObject.SetActive(false);

		Complete();
	}
}
