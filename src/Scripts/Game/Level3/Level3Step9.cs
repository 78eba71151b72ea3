/*
 * Runs the donut-dipping step. Init builds the donut from five coloured parts with shadow masks
 * and sets the bowl to the chosen jam or sauce image. Show slides the bowl in, then the dish, then
 * turns on dragging. Dropping the donut over the bowl runs StartDrop, which dips the donut, fades
 * in the coating and calls Complete. Clear tweens everything back out and then reports through
 * onCleared.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public class Level3Step9 : BaseStep
{
    [Space()]
    public ParticleSystem completeParticle;

    public Transform bowl;
    public Transform dish;
	public DynamicAssetAnim waterAnim;

    /// <summary>
    /// Set in Init from the dish's Bread child, so every later method needs Init to have run first.
    /// </summary>
    Transform m_bread;

    public override void Init(System.Action onInited)
    {
        var sModuleName = (gameController as Level3GameController).selectedModulName;

        dish.SetPosX(5.8f);

        m_bread = dish.Find("Bread");
        m_bread.GetComponent<DynamicAsset>().url = "Level3/9/donut" + sModuleName + "/0.png";

		string bowlName = (gameController as Level3GameController).selecteBottleName;
		// A bottle name containing jam uses the folder image Level3/7/<name>/4.png on the jam
		// child; any other name uses Level3/7/<name>.png on the sauce child.
		if (bowlName.IndexOf("jam") > -1)
		{
			bowl.Find("jam").GetComponent<DynamicAsset>().url = "Level3/7/" + bowlName + "/4.png";
		}
		else
		{
			bowl.Find("sauce").GetComponent<DynamicAsset>().url = "Level3/7/" + bowlName + ".png";
		}

        for(int i=0;i<5;i++)
        {
            string color = Level3PageManager.Instance.gameController.selectedColors[i];
            // An empty colour slot falls back to image 0, the same file the base bread uses, so
            // with module 1 it becomes Level3/9/donut1/0.png.
            if (color == string.Empty) color = "0";
            Transform part = m_bread.Find((i + 1).ToString());
            part.GetComponent<DynamicAsset>().url = "Level3/9/donut" + sModuleName + "/" + color + ".png";

			string maskurl = "Level3/5/mould" + sModuleName + "_shadow" + (i + 1) + ".png";
            // The mask loads asynchronously; part is declared inside the loop, so each callback
            // sets the mask on its own part even if it finishes after Init returns.
            ResManager.Instance.LoadAsset(new ResManager.Asset(maskurl, ResManager.AssetType.Texture2D, ResManager.AssetPath.StreamingAssets, false), (obj) =>
            {
                part.GetComponent<BreadController>().SetMask(obj.texture);
            });
        }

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
        if (onComplete != null)
        {
            onComplete();
        }
    }

    public override void Clear(System.Action onCleared)
    {
        base.Clear(onCleared);

        // Killing the bread's tweens stops the endless pulse from EnableBreadDrag before the bread
        // snaps back to its rest position and 0.6 scale.
        m_bread.DOKill();
        m_bread.DOLocalMove(new Vector3(0, 0.342f, -0.1f), 0.2f);
        m_bread.DOScale(0.6f, 0.2f);

        dish.SetPosZ(0);
        bowl.SetLocalPosZ(-2);
        bowl.DOLocalMoveX(5.8f, 0.6f).SetEase(Ease.InCubic).SetDelay(.2f).OnComplete(() =>
        {
            onCleared();
        }); 
    }

    IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(0.1f);

        yield return bowl.DOLocalMove(new Vector3(-1.6f, 0), 0.6f).SetEase(Ease.InOutSine).WaitForCompletion();
		AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1f, 0.1f);

        yield return dish.DOLocalMoveX(1.46f, 0.6f).SetDelay(.1f).SetEase(Ease.OutCubic).WaitForCompletion();

        EnableBreadDrag();
    }

    void EnableBreadDrag()
    {
        m_bread.localScale = Vector3.one*.6f;
        // Scale is reset to 0.6 first so the infinite yoyo pulses between 0.6 and 0.7; it runs
        // until StartDrop or Clear kills the bread's tweens.
        m_bread.DOScale(.7f, 0.7f).SetLoops(-1, LoopType.Yoyo);

        m_bread.GetComponent<SpriteDrag>().enabled = true;

        //Reset tool collider.
        m_bread.GetComponent<SpriteCollisionTriggerTool>().Reset();

        gameController.ShowDragTip(new Vector3[] { m_bread.position, bowl.position });
    }

    public void OnBreadHoverBowl(SpriteCollisionTriggerTool tool)
    {
        uiController.HideNextButton();
        // With dragging off, the player cannot move the donut while StartDrop animates it.
        tool.drag.enabled = false;

        StartCoroutine(StartDrop(tool.hoverCollider2D.transform));
    }

    /// <summary>
    /// Here bowl is the hovered collider's transform, which hides the bowl field.
    /// </summary>
    IEnumerator StartDrop(Transform bowl)
    {
        m_bread.DOKill();

        string bowlName = (gameController as Level3GameController).selecteBottleName;

        Vector3 pos = bowl.position + Vector3.up * 1.5f;
        pos.z = m_bread.position.z;

        yield return m_bread.DOMove(pos, 0.6f).SetEase(Ease.InOutSine).WaitForCompletion();

        m_bread.DOScale(.5f, 0.5f);
        m_bread.SetPosZ(bowl.position.z - 0.1f);
        m_bread.DOLocalRotate(new Vector3(0, 0, 45), 0.5f);
        yield return m_bread.DOLocalMoveY(bowl.position.y + 1, 0.7f).WaitForCompletion();
		AudioManager.Instance.PlaySoundEffect("Sounds/Liquid hit");

		// Only sauce bottles play the three-frame pour animation, Level3/9/<name>_1.png to _3.png;
		// jam bottles get just the coating fade.
		if (bowlName.IndexOf("sauce") > -1)
		{
			waterAnim.path = new string[] {
				"Level3/9/" + (gameController as Level3GameController).selecteBottleName + "_1.png",
				"Level3/9/" + (gameController as Level3GameController).selecteBottleName + "_2.png",
				"Level3/9/" + (gameController as Level3GameController).selecteBottleName + "_3.png"
			};
			waterAnim.Play();
		}

		string moduleName = (gameController as Level3GameController).selectedModulName;
		Transform breadColor = m_bread.Find("Color");
		SpriteRenderer sr = breadColor.GetComponent<SpriteRenderer>();
		// Alpha is zeroed before the coating image is assigned, so the coating fades in over 0.5 s
		// instead of appearing at once.
		sr.color = new Color(1, 1, 1, 0);
		breadColor.GetComponent<DynamicAsset>().url = "Level3/9/mould" + moduleName + "/" + bowlName + ".png";
		yield return sr.DOFade(1, 0.5f).WaitForCompletion();

		waterAnim.Stop();
		waterAnim.Clear();

		m_bread.DOScale(.6f, 0.7f).SetDelay(0.2f);
        m_bread.DOLocalRotate(Vector3.zero, 0.7f).SetDelay(0.2f);
        yield return m_bread.DOLocalMoveY(bowl.position.y + 1.5f, 0.7f).WaitForCompletion();

        yield return new WaitForSeconds(0.2f);

		AudioManager.Instance.PlaySoundEffect("CommVO/WellDone");
		// After the rise and a 0.2 s pause, the donut is set to local z -3 and BackPosition is
		// called; Complete follows 0.55 s later.
		m_bread.SetLocalPosZ(-3);
        m_bread.GetComponent<SpriteDrag>().BackPosition();
        yield return new WaitForSeconds(0.55f);
        Complete();
    }
}
