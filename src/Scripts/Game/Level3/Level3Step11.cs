/*
 * Shows the finished donut, glitter included, for the decoration step. Init rebuilds the bread
 * layers from the choices stored on Level3GameController, including the glitter chosen in
 * Level3Step10. Once all assets load, it adds a collider and enables touch before calling
 * onInited. Show opens the decoration bar, and Clear slides it away before reporting back.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class Level3Step11 : BaseStep
{
	[Space]
	public ParticleSystem completeParticle;
	public Transform dish;

	private Transform m_bread;

	public override void Init(Action onInited)
	{
		string moduleName = (gameController as Level3GameController).selectedModulName;
		m_bread = dish.Find("Bread");
		string breadAssetPath = "Level3/9/donut" + moduleName + "/0.png";
		m_bread.GetComponent<DynamicAsset>().url = breadAssetPath;
		for (int i = 0; i < 5; i++)
		{
			string color = Level3PageManager.Instance.gameController.selectedColors[i];
            // An empty choice falls back to the 0.png image, matching the bread base.
            if (color == string.Empty)
                color = "0";
			Transform part = m_bread.Find((i + 1).ToString());
			part.GetComponent<DynamicAsset>().url = "Level3/9/donut" + moduleName + "/" + color + ".png";
			string assetPath = "Level3/5/mould" + moduleName + "_shadow" + (i + 1) + ".png";
			ResManager.Instance.LoadAsset(new ResManager.Asset(assetPath, ResManager.AssetType.Texture2D, ResManager.AssetPath.StreamingAssets, false), (ResManager.Asset obj) =>
			{
				part.GetComponent<BreadController>().SetMask(obj.texture);
			});
		}
		// selectedGlitterName comes from the glitter chosen in Level3Step10.
		m_bread.Find("glitter").GetComponent<DynamicAsset>().url = "Level3/10/donut_glitter" + moduleName + "/glitter" + (gameController as Level3GameController).selectedGlitterName + ".png";
		m_bread.Find("Color").GetComponent<DynamicAsset>().url = "Level3/9/mould" + moduleName + "/" + (gameController as Level3GameController).selecteBottleName + ".png";
		DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), () =>
		{
			// The collider is added only after the sprite has loaded, because a PolygonCollider2D
			// added to a sprite takes its outline from that sprite.
			m_bread.gameObject.AddComponent<PolygonCollider2D>();
			m_bread.GetComponent<SpriteTouch>().enabled = true;
			onInited();
		});
	}

	public override void Show()
	{
		// Invoke finds ShowDecoraBar by name, so renaming that method would stop the bar from
		// appearing.
		Invoke("ShowDecoraBar", 0.1f);
	}

	public override void Complete()
	{
		if (completeParticle)
			completeParticle.Play();

		uiController.ShowNextButton();

		if (onComplete != null)
			onComplete.Invoke();
	}

	public override void Clear(Action onCleared)
	{
		base.Clear(onCleared);
		// The bar waits 0.4 s, then slides down to y = -254 and is hidden before onCleared runs.
		decoraBar.DOAnchorPosY(-254, .6f).SetDelay(0.4f).SetEase(Ease.InCubic).OnComplete(() =>
		{
			decoraBar.gameObject.SetActive(false);
			if (onCleared != null)
				onCleared();
		});
	}

	public override void ShowDecoraBar()
	{
		base.ShowDecoraBar();

		// The click tip is placed just below the centre of this step's transform.
		gameController.clickTip.SetLocalPosY(-0.2f);
	}
}
