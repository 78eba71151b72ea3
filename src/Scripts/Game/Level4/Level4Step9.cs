/*
 * Drives one level step through three player actions. Init points the bowl's jam or sauce sprite
 * at an image path built from the chosen bottle name, and ShowAnim brings in the bowl and two
 * tools. Dropping iceSuagarDrag on the griddle plays a scripted pour that grows the griddle's
 * "Griddle" child. Dragging the griddle then moves m_particleBowlPro toward 0.99, shrinking that
 * child while growing the bowl's "Sugar" child. Reaching it slides the griddle out and starts
 * EnableMix, where moving mixTool raises m_MixPro to cross-fade the bowl sprites into the mix
 * sprite before Complete runs.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System;

public class Level4Step9 : BaseStep
{
    [Space(5)]
    public ParticleSystem completeParticle;
    public Transform bowl;
    public SpriteDrag griddleSpriteDrag;
    public PathCollect griddlePath;

    public SpriteDrag iceSuagarDrag;

    /// <summary>
    /// Fill progress for the griddle phase, from 0 up to 0.99. m_particleBowTime counts the moves
    /// made past that limit, so the finish block runs only on the first of them.
    /// </summary>
    private float m_particleBowlPro;
    private int m_particleBowTime;

    public SpriteDrag mixTool;
    /// <summary>
    /// Same pair for stirring: m_MixPro drives the cross-fade and the progress bar, and m_mixTime
    /// makes the finish run once.
    /// </summary>
    private float m_MixPro;
    private int m_mixTime;

    /// <summary>
    /// These sprites fade out together while stirring, and all of them take their RGB from the
    /// first entry's colour.
    /// </summary>
    public SpriteRenderer[] bowlAllSprites;
    public SpriteRenderer mix;

    public override void Init(System.Action onInited)
    {
        griddleSpriteDrag.enabled = false;
        iceSuagarDrag.enabled = false;

        // Both tools start off to the right. ShowAnim slides them to x 1 and x 0, and they later
        // leave to these same x values.
        griddleSpriteDrag.transform.SetLocalPosX(6.5f);
        iceSuagarDrag.transform.SetLocalPosX(5.8f);

        var sauceName = ((Level4GameController)gameController).selecteBottleName;
        // A name containing "jam", such as "x_jam", sets the jam child to "Level3/7/x_jam/4.png";
        // any other name sets the sauce child to "Level3/7/<name>.png".
        if (sauceName.IndexOf("jam") > -1)
        {
            bowl.Find("jam").GetComponent<DynamicAsset>().url = "Level3/7/" + sauceName + "/4.png";
        }
        else
        {
            bowl.Find("sauce").GetComponent<DynamicAsset>().url = "Level3/7/" + sauceName + ".png";
        }

        // The url has to be set before this call so that the loading covers the selected image;
        // onInited is passed on from here.
        DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);
    }

    public override void Show()
    {
        StartCoroutine(ShowAnim());
    }

    /// <summary>
    /// Runs as the last callback of the stirring finish sequence. It plays the optional particle,
    /// asks the UI to show the next button and notifies onComplete if it is set.
    /// </summary>
    public override void Complete()
    {
        if (completeParticle)
        {
            completeParticle.Play();
        }
        uiController.ShowNextButton(1f);
        if (onComplete != null)
        {
            onComplete();
        }
    }

    public override void Clear(System.Action onCleared)
    {
        base.Clear(onCleared);
        onCleared();
    }

    IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(0.1f);

        // The bowl moves and then scales, one after the other, ending about 1.5 s after the step
        // is shown, counting the waits and the delay.
        yield return bowl.DOLocalMove(new Vector3(0f, -0.6f, 0f), 0.6f).SetDelay(0.2f).SetEase(Ease.InOutSine).WaitForCompletion();
        yield return bowl.DOScale(1f, 0.6f).SetEase(Ease.InOutSine).WaitForCompletion();

        // 添加热饼机
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
        // This tween is not awaited, so the griddle's slide overlaps the sugar tool's slide below.
        // The yield on that delayed 0.7 s move ends after the griddle's move has finished.
        griddleSpriteDrag.transform.DOLocalMoveX(1f, 0.7f).SetEase(Ease.OutCubic);

        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 0.3f);
        yield return iceSuagarDrag.transform.DOLocalMoveX(0f, 0.7f).SetDelay(0.2f).SetEase(Ease.OutCubic).WaitForCompletion();

        // Dragging is enabled only once the tool has arrived, and the endless yoyo pulse marks it
        // as the next thing to touch.
        iceSuagarDrag.enabled = true;
        iceSuagarDrag.transform.DOScale(1.1f, 1).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);

        // The hint path runs from the sugar tool to the griddle, showing the drag the player
        // should make.
        gameController.ShowDragTip(new[] { iceSuagarDrag.transform.position, griddleSpriteDrag.transform.position }, 1.5f, LoopType.Restart);
    }


    public void OnIceSuagarHover(SpriteCollisionTriggerTool tool)
    {
        // Disabling the tool's drag stops the player from moving it while StartDropSugar animates
        // it.
        tool.drag.enabled = false;
        StartCoroutine(StartDropSugar());
    }

    IEnumerator StartDropSugar()
    {
        // The target is 1 unit right, 1.8 units up and 1 unit toward negative z from the griddle's
        // position, so the tilted tool sits above and to the side of it.
        var targetPos = griddleSpriteDrag.transform.position;
        targetPos.x += 1f;
        targetPos.y += 1.8f;
        targetPos.z += -1;
        yield return iceSuagarDrag.transform.DOLocalMove(targetPos, 0.5f).SetEase(Ease.InOutSine).WaitForCompletion();
        // The 64 degree tilt poses the tool as pouring before its particles start.
        yield return iceSuagarDrag.transform.DOLocalRotate(new Vector3(0, 0, 64f), 0.5f).SetEase(Ease.InOutSine).WaitForCompletion();

        iceSuagarDrag.GetComponentInChildren<ParticleSystem>().Play();
        AudioManager.Instance.PlaySoundEffect("Sounds/Pour corn kernal", 1f);

        // The Griddle child grows from zero over 2 s after a 0.5 s delay. The 2.5 s wait below
        // lets that growth finish before the pour stops.
        var griddle = griddleSpriteDrag.transform.Find("Griddle");
        griddle.gameObject.SetActive(true);
        griddle.localScale = Vector3.zero;
        griddle.DOScale(1, 2f).SetDelay(0.5f);

        yield return new WaitForSeconds(2.5f);
        iceSuagarDrag.GetComponentInChildren<ParticleSystem>().Stop();

        AudioManager.Instance.PlaySoundEffect("Sounds/Kids Laughing 2");

        // The tool tilts back and returns to x 5.8, its Init start position. It is then hidden
        // before control passes to the griddle drag.
        yield return iceSuagarDrag.transform.DOLocalRotate(new Vector3(0, 0, 0f), 0.5f).SetEase(Ease.InOutSine).WaitForCompletion();
        yield return iceSuagarDrag.transform.DOLocalMoveX(5.8f, 0.5f).SetEase(Ease.InOutSine).WaitForCompletion();
        iceSuagarDrag.gameObject.SetActive(false);

        EnabelGriddleDrag();
    }

    /// <summary>
    /// Starts the griddle phase: it shows the path hint, enables dragging and the collider, and
    /// readies the Sugar child at zero scale so OnGriddleSpriteDragMove can grow it.
    /// </summary>
    private void EnabelGriddleDrag()
    {
        gameController.ShowDragTip(griddlePath.worldPath, 1f, LoopType.Yoyo);

        griddleSpriteDrag.enabled = true;
        griddleSpriteDrag.GetComponent<Collider2D>().enabled = true;
        // Releasing the griddle stops its particles, and the next move callback restarts them.
        griddleSpriteDrag.OnEndDragAction += (obj) =>
        {
            obj.GetComponentInChildren<ParticleSystem>().Stop();
        };

        var sugarTs = bowl.transform.Find("Sugar");
        sugarTs.gameObject.SetActive(true);
        sugarTs.localScale = Vector3.zero;

        uiController.proBar.Show();
    }

    /// <summary>
    /// Called on every drag move. Each call adds 0.0015, so about 660 calls reach 0.99; at 0.5, the
    /// Sugar and Griddle children are both at half scale. Past 0.99, only the first call runs the
    /// finish.
    /// </summary>
    public void OnGriddleSpriteDragMove(SpriteDragTool tool)
    {
        var griddle = griddleSpriteDrag.transform.Find("Griddle");
        var sugarTs = bowl.transform.Find("Sugar");

        var ps = tool.GetComponentInChildren<ParticleSystem>();
        if (!ps.isPlaying)
        {
            tool.GetComponentInChildren<ParticleSystem>().Play();
        }

        m_particleBowlPro += 0.0015f;

        if (m_particleBowlPro < 0.99f)
        {
            uiController.proBar.SetProgress(m_particleBowlPro);
            sugarTs.transform.localScale = new Vector3(m_particleBowlPro, m_particleBowlPro, 1f);
            griddle.transform.localScale = new Vector3(1 - m_particleBowlPro, 1 - m_particleBowlPro, 1f);
        }
        else
        {
            m_particleBowTime++;
            if (m_particleBowTime == 1)
            {
                // Finish: the drag is turned off, both scales snap to their end values and the bar
                // is hidden. The griddle then lifts 2 units, waits 0.2 s and leaves to x 6.5, and
                // the callback hides it and starts EnableMix.
                griddleSpriteDrag.GetComponent<SpriteDragTool>().enabled = false;
                AudioManager.Instance.PlaySoundEffect("Sounds/Oh yeah");

                ps.Stop();
                griddle.transform.localScale = Vector3.zero;
                sugarTs.transform.localScale = Vector3.one;
                griddleSpriteDrag.enabled = false;

                uiController.proBar.Hide();

                var s = DOTween.Sequence();
                s.Append(griddleSpriteDrag.transform.DOLocalMoveY(2f, 0.4f).SetEase(Ease.InCubic));
                s.Append(griddleSpriteDrag.transform.DOLocalMoveX(6.5f, 0.6f).SetDelay(0.2f).SetEase(Ease.InCubic));
                s.AppendCallback(() =>
                {
                    griddleSpriteDrag.gameObject.SetActive(false);
                    if (completeParticle)
                    {
                        completeParticle.Play();
                    }
                    StartCoroutine(EnableMix());
                });
                s.Play();
            }
        }
    }

    /// <summary>
    /// Starts the stirring phase after 0.5 s. It shows mixTool and loads the mix sprite from the
    /// bottle name, making it fully transparent so OnMixToolMove can fade it in.
    /// </summary>
    IEnumerator EnableMix()
    {
        yield return new WaitForSeconds(0.5f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
        mixTool.gameObject.SetActive(true);

        var sauceName = ((Level4GameController)gameController).selecteBottleName;

        // Every bottle name uses the "/4.png" path form here, unlike the sauce branch in Init.
        mix.GetComponent<DynamicAsset>().url = "Level3/7/" + sauceName + "/4.png";
        mix.gameObject.SetActive(true);
        mix.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);

        yield return new WaitForSeconds(0.1f);
        yield return mixTool.transform.DOLocalMoveX(0f, 0.7f).SetEase(Ease.OutCubic).WaitForCompletion();

        mixTool.enabled = true;
        mixTool.transform.DOScale(1.1f, 1f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);

        gameController.mixTip.gameObject.SetActive(true);

        uiController.proBar.Show();

        // The spoon image is swapped while the spoon is held and restored on release.
        mixTool.OnBeginDragAction += (obj) =>
        {
            mixTool.GetComponent<DynamicAsset>().url = "Level1/3/spoon1_1.png";
        };
        mixTool.OnEndDragAction += (obj) =>
        {
            mixTool.GetComponent<DynamicAsset>().url = "Level1/3/spoon1.png";
        };

        AudioManager.Instance.PlaySoundEffect("VO/Keep stirring until its nice and smooth");
    }

    /// <summary>
    /// Called on every stir move. The bar receives the value from before the 0.0015 step, so it
    /// trails by one step; about 660 calls reach 0.99.
    /// </summary>
    public void OnMixToolMove()
    {
        uiController.proBar.SetProgress(m_MixPro);
        m_MixPro += 0.0015f;

        if (m_MixPro >= 0.99f)
        {
            m_mixTime++;
            if (m_mixTime == 1)
            {
                // The finish runs once. It hides the bowl contents and every assigned bowl sprite
                // and restores the idle spoon image, then lifts the drag target 1.5 units and
                // sends it to x 7 before Complete.
                mixTool.GetComponent<SpriteDragTool>().enabled = false;
                AudioManager.Instance.PlaySoundEffect("Sounds/Ding");
                AudioManager.Instance.PlaySoundEffect("CommVO/WellDone");

                bowl.transform.Find("Sugar").gameObject.SetActive(false);
                bowl.transform.Find("jam").gameObject.SetActive(false);
                bowl.transform.Find("sauce").gameObject.SetActive(false);

                uiController.proBar.Hide();
                mixTool.enabled = false;
                mixTool.GetComponent<DynamicAsset>().url = "Level1/3/spoon1.png";

                foreach (var t in bowlAllSprites)
                {
                    if (t)
                    {
                        t.gameObject.SetActive(false);
                    }
                }

                var s = DOTween.Sequence();
                s.Append(mixTool.dragTarget.DOLocalMoveY(mixTool.dragTarget.localPosition.y + 1.5f, 0.75f).SetEase(Ease.OutCubic));
                s.Append(mixTool.dragTarget.DOLocalMoveX(7f, 0.75f).SetEase(Ease.InBack));
                s.AppendCallback(Complete);
                s.Play();
            }
        }
        else
        {
            // Cross-fade: at m_MixPro 0.3, every bowl sprite gets alpha 0.7 with the first
            // sprite's RGB, and the mix sprite gets alpha 0.3.
            var c = bowlAllSprites[0].color;
            c.a = 1 - m_MixPro;
            foreach (var t in bowlAllSprites)
            {
                t.color = c;
            }
            mix.color = new Color(1f, 1f, 1f, m_MixPro);
        }
    }
}
