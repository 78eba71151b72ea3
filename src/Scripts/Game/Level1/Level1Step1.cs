/*
 * Runs the first dough-making step of level 1. Init parks the bowl and the flour, yeast, salt and
 * stirring tools off to the right, and Show slides them in. A chain of tweens, coroutines and
 * Invoke calls then unlocks each ingredient in turn: flour and yeast are each poured twice,
 * counted by m_flourTime and m_yeastTime, and salt is shaken once. The stirring tool then appears,
 * and each OnMixToolHover call raises m_MixPro and cross-fades the mix1 to mix3 sprites until
 * Complete shows the next button and raises onComplete. Each hover method switches its tool's
 * dragging and collider off before animating, so a pour cannot start twice.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System;

//1：1号关卡开始制作面团
public class Level1Step1 : BaseStep
{
    [Space]
    public Transform bowl;
    //面粉  酵母  盐   搅拌棒
    public SpriteDrag flourSpriteDrager, yeastSpriteDrager, saltSpriteDrager, mixSpriteDrager;
    public PathCollect flourDragPath, yeastDragPath, saltDragPath, mixDragPath;
    public SpriteRenderer bowlFour, bowlYeast, bowlSalt;
    /// <summary>
    /// Count finished pours or shakes per ingredient and finished stirs; the flour and yeast
    /// counters also pick each pour's target size or opacity in the bowl.
    /// </summary>
    int m_flourTime, m_yeastTime, m_saltTime, m_mixTime;
    public ParticleSystem completeParticle;
    /// <summary>
    /// Stirring progress, reset to 0 in EnableMixTool and raised by 0.0015 per OnMixToolHover call,
    /// so about 660 calls reach the 0.99 finish.
    /// </summary>
    float m_MixPro;
    public SpriteRenderer mix1, mix2, mix3;
    public override void Init(Action onInited)
    {
        // Each tool is shifted right by the same distance ShowAnim later subtracts (10, 8, 6), so
        // it lands back on its scene position; the stirring tool's offset is not undone there,
        // because EnableMixTool moves it to local x 1 directly.
        flourSpriteDrager.transform.localPosition += Vector3.right * 10;
        yeastSpriteDrager.transform.localPosition += Vector3.right * 8;
        saltSpriteDrager.transform.localPosition += Vector3.right * 6;
        mixSpriteDrager.transform.localPosition += Vector3.right * 6;
        bowl.SetLocalPosX(6.8f);
        flourSpriteDrager.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
        yeastSpriteDrager.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
        saltSpriteDrager.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
        mixSpriteDrager.GetComponent<SpriteDragTool>().tips = gameController.mixTip;
        // Dragging stays off until the slide-in finishes; the Enable methods turn each tool on
        // when its turn comes.
        flourSpriteDrager.enabled = false;
        yeastSpriteDrager.enabled = false;
        saltSpriteDrager.enabled = false;
        mixSpriteDrager.enabled = false;
        // The yeast layer starts fully transparent and the flour layer at zero scale, so DumpFlour
        // and DumpYeast can grow them in.
        bowlYeast.color = new Color(1, 1, 1, 0);
        bowlFour.transform.localScale = Vector3.zero;
        // Counters reset so a replayed step starts again from the first pour.
        m_flourTime = 0;
        m_yeastTime = 0;
        m_saltTime = 0;
        m_mixTime = 0;
        //面粉鼠标按下事件
        flourSpriteDrager.OnPrevBeginDragAction += (obj) =>
        {
            // Grabbing the bag kills the endless 1.1 pulse started in EnableFlourDrag, restores
            // normal scale and shows the first child again, which the last pour shrank to zero.
            obj.dragTarget.DOKill();
            obj.dragTarget.localScale = Vector3.one;
            obj.dragTarget.GetChild(0).gameObject.SetActive(true);
        };
        flourSpriteDrager.OnTweenBackAction += (obj) =>
        {
            // When the bag tweens back home, its scale and its first child's scale return to one,
            // so it looks full for the second pour.
            obj.dragTarget.localScale = Vector3.one;
            flourSpriteDrager.dragTarget.GetChild(0).localScale = Vector3.one;
        };
        yeastSpriteDrager.OnPrevBeginDragAction += (obj) =>
        {
            obj.dragTarget.DOKill();
            obj.dragTarget.localScale = Vector3.one;
            obj.dragTarget.GetChild(0).gameObject.SetActive(true);
        };
        yeastSpriteDrager.OnTweenBackAction += (obj) =>
        {
            obj.dragTarget.localScale = Vector3.one;
            yeastSpriteDrager.dragTarget.GetChild(0).localScale = Vector3.one;
        };
        mixSpriteDrager.OnPrevBeginDragAction += (obj) =>
        {
            // The spoon shows a different image while held and goes back to spoon1.png when
            // released.
            mixSpriteDrager.GetComponent<DynamicAsset>().url = "Level1/3/spoon1_1.png";
        };
        mixSpriteDrager.OnEndDragAction += (obj) =>
        {
            mixSpriteDrager.GetComponent<DynamicAsset>().url = "Level1/3/spoon1.png";
        };
        onInited?.Invoke();
    }
    public override void Show()
    {
        StartCoroutine(ShowAnim());
    }
    IEnumerator ShowAnim()
    {
        // The bowl slides in first, then the three ingredient tools follow with 0.2 s staggered
        // delays; flour dragging is enabled only after the salt tool, the last to arrive,
        // finishes.
        yield return new WaitForSeconds(0.5f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 0);
        yield return bowl.DOLocalMoveX(0, 0.7f).SetEase(Ease.OutCubic).WaitForCompletion();
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 0.2f);
        // localPosition.x is read when the tween is created, so subtracting the Init offset
        // returns each tool to its original x.
        flourSpriteDrager.transform.DOLocalMoveX(flourSpriteDrager.transform.localPosition.x - 10, 0.6f).SetEase(Ease.OutCubic);
        yeastSpriteDrager.transform.DOLocalMoveX(yeastSpriteDrager.transform.localPosition.x - 8, 0.6f).SetEase(Ease.OutCubic).SetDelay(0.2f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 0.4f);
        yield return saltSpriteDrager.transform.DOLocalMoveX(saltSpriteDrager.transform.localPosition.x - 6, 0.6f).SetEase(Ease.OutCubic).SetDelay(0.4f).WaitForCompletion();
        EnableFlourDrag();

    }


    void EnableFlourDrag()
    {
        // Shows the drag hint along the flour path and starts a yoyo pulse that loops until
        // OnPrevBeginDragAction kills it.
        gameController.ShowDragTip(flourDragPath.worldPath, 1.5f);
        flourSpriteDrager.enabled = true;
        flourSpriteDrager.GetComponent<Collider2D>().enabled = true;
        flourSpriteDrager.transform.localScale = Vector3.one;
        flourSpriteDrager.dragTarget.transform.DOScale(1.1f, 0.7f).SetLoops(-1, LoopType.Yoyo);
    }
    public void OnFlourHoverCollider(SpriteCollisionTriggerTool tool)
    {
        // Dragging is turned back on by DumpFlour, but the collider only by EnableFlourDrag, so
        // the bag cannot retrigger a pour while it returns.
        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        // The pour spot is 1.5 up and 0.4 right of the first collider touched, with z taken from
        // the bag so its draw depth stays the same; the bag moves there, tilts 45 degrees, and
        // only then does the pour coroutine start.
        Vector3 pos = tool.cols[0].transform.position;
        pos.y += 1.5f;
        pos.x += 0.4f;
        pos.z = tool.drag.dragTarget.position.z;
        Sequence sequence = DOTween.Sequence();
        sequence.Append(tool.drag.dragTarget.DOMove(pos, 0.5f));
        sequence.Append(tool.drag.dragTarget.DOLocalRotate(new Vector3(0, 0, 45), 0.3f));
        sequence.AppendCallback(() =>
        {
            StartCoroutine(DumpFlour());
        });
        sequence.Play();
    }

    IEnumerator DumpFlour()
    {
        var particle = flourSpriteDrager.dragTarget.GetComponentInChildren<ParticleSystem>();
        particle.Play();
        AudioManager.Instance.PlaySoundEffect("Sounds/Pour corn kernal", 1, 0);

        // The contents shrink over 3 s while the bowl layer grows to 1 / (2 - m_flourTime): 0.5 on
        // the first pour (counter 0) and 1 on the second (counter 1), so two pours fill it.
        flourSpriteDrager.dragTarget.GetChild(0).DOScale(0, 3);
        bowlFour.gameObject.SetActive(true);
        bowlFour.transform.DOScale(1f / (2 - m_flourTime), 3);
        // Particles run for 1.5 s, and 1 s later the bag returns home, before the 3 s scale tweens
        // have ended.
        yield return new WaitForSeconds(1.5f);
        particle.Stop();
        yield return new WaitForSeconds(1);
        flourSpriteDrager.enabled = true;
        flourSpriteDrager.BackPosition();
        // The counter rises only after the pour, so the check sees 1 after the first pour and
        // re-enables flour, then sees 2 after the second and moves on to yeast.
        m_flourTime++;
        if (m_flourTime > 1)
        {
            AudioManager.Instance.PlaySoundEffect("CommVO/Great", 1, 0);
            Invoke(nameof(EnableYeastDrag), 0.5f);
        }
        else
            Invoke(nameof(EnableFlourDrag), 0.75f);
    }

    void EnableYeastDrag()
    {
        // Same unlocking as flour, except the tool's scale is not reset first.
        gameController.ShowDragTip(yeastDragPath.worldPath, 1.5f);
        yeastSpriteDrager.enabled = true;
        yeastSpriteDrager.GetComponent<Collider2D>().enabled = true;
        yeastSpriteDrager.dragTarget.transform.DOScale(1.1f, 0.7f).SetLoops(-1, LoopType.Yoyo);
    }
    public void OnYeastHoverCollider(SpriteCollisionTriggerTool tool)
    {
        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        Vector3 pos = tool.cols[0].transform.position;
        pos.y += 1.5f;
        pos.x += 0.4f;
        pos.z = tool.drag.dragTarget.position.z;
        Sequence sequence = DOTween.Sequence();
        sequence.Append(tool.drag.dragTarget.DOMove(pos, 0.5f));
        sequence.Append(tool.drag.dragTarget.DOLocalRotate(new Vector3(0, 0, 45), 0.3f));
        sequence.AppendCallback(() =>
        {
            StartCoroutine(DumpYeast());
        });
        sequence.Play();
    }

    IEnumerator DumpYeast()
    {
        var particle = yeastSpriteDrager.dragTarget.GetComponentInChildren<ParticleSystem>();
        particle.Play();
        AudioManager.Instance.PlaySoundEffect("Sounds/Pour Cereal", 1, 0);
        yeastSpriteDrager.dragTarget.GetChild(0).DOScale(0, 3);
        bowlYeast.gameObject.SetActive(true);
        bowlYeast.gameObject.SetActive(true);
        // Yeast fades in instead of scaling, using the same 1 / (2 - count) rule: alpha 0.5 after
        // the first pour and 1 after the second.
        bowlYeast.DOFade(1f / (2 - m_yeastTime), 3);
        yield return new WaitForSeconds(1.5f);
        particle.Stop();
        yield return new WaitForSeconds(1);
        yeastSpriteDrager.enabled = true;
        yeastSpriteDrager.BackPosition();
        m_yeastTime++;
        if (m_yeastTime > 1)
        {
            AudioManager.Instance.PlaySoundEffect("Sounds/It smells sooooo good", 1, 0);
            Invoke(nameof(EnableSaltDrag), 0.5f);
        }
        else
            Invoke(nameof(EnableYeastDrag), 0.75f);
    }

    void EnableSaltDrag()
    {
        gameController.ShowDragTip(saltDragPath.worldPath, 1.5f);
        saltSpriteDrager.enabled = true;
        saltSpriteDrager.GetComponent<Collider2D>().enabled = true;

    }
    public void OnSaltHoverCollider(SpriteCollisionTriggerTool tool)
    {
        // Salt works on the saltSpriteDrager field itself, and only tool.cols[0] is read from the
        // argument; the shaker is held higher and further right than the bags, 2.5 up and 0.9
        // right.
        saltSpriteDrager.enabled = false;
        saltSpriteDrager.GetComponent<Collider2D>().enabled = false;
        Vector3 pos = tool.cols[0].transform.position;
        pos.x += 0.9f;
        pos.y += 2.5f;
        pos.z = saltSpriteDrager.dragTarget.position.z;
        // The particles and the looping shaker sound run through the first fifteen 0.1 s bobs and
        // are then stopped; three more bobs follow before the counter callback.
        var partile = saltSpriteDrager.dragTarget.GetComponentInChildren<ParticleSystem>();
        partile.Play();
        Sequence sequence = DOTween.Sequence();
        sequence.Append(saltSpriteDrager.dragTarget.DOMove(pos, 0.5f));
        sequence.AppendInterval(0.3f);
        sequence.AppendCallback(() =>
        {
            AudioManager.Instance.PlayMusic("Sounds/Salt shaker", 1, true, false);
        });
        // Alternating 0.1 s moves to 0.2 above and below pos.y make the shaking motion.
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        sequence.AppendCallback(() =>
        {
            partile.Stop();
            AudioManager.Instance.StopMusicByPath("Sounds/Salt shaker");
        });
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        sequence.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        sequence.AppendCallback(() =>
        {
            // Only the first shake advances the step: salt returns home, then salt, yeast and
            // flour slide out to local x 7 with 0.7, 1 and 1.4 s delays, and the stirring tool is
            // enabled 2 s later.
            m_saltTime++;
            if (m_saltTime == 1)
            {
                saltSpriteDrager.enabled = true;
                saltSpriteDrager.BackPosition();
                saltSpriteDrager.transform.DOLocalMoveX(7, 0.5f).SetDelay(0.7f).SetEase(Ease.InCubic);
                yeastSpriteDrager.transform.DOLocalMoveX(7, 0.5f).SetDelay(1).SetEase(Ease.InCubic);
                flourSpriteDrager.transform.DOLocalMoveX(7, 0.5f).SetDelay(1.4f).SetEase(Ease.InCubic);
                AudioManager.Instance.PlaySoundEffect("VO/Wow you are very talented", 1, 0);
                Invoke(nameof(EnableMixTool), 2);
            }
        });
        sequence.Play();
        // The salt layer grows to full scale alongside the shaking, starting 0.5 s in.
        bowlSalt.gameObject.SetActive(true);
        bowlSalt.transform.DOScale(1, 1.5f).SetDelay(0.5f);

    }

    void EnableMixTool()
    {
        // Progress restarts at zero and the progress bar appears at once, but the spoon can only
        // be dragged after its 0.7 s slide-in completes.
        m_MixPro = 0;
        mixSpriteDrager.gameObject.SetActive(true);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 0);
        mixSpriteDrager.transform.DOLocalMoveX(1, 0.7f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            gameController.mixTip.gameObject.SetActive(true);
            mixSpriteDrager.enabled = true;
            mixSpriteDrager.GetComponent<Collider2D>().enabled = true;
        });
        uiController.proBar.Show();

    }

    public void OnMixToolHover()
    {

        // Each call adds a fixed step and sends the new value to the bar.
        m_MixPro += 0.0015f;
        uiController.proBar.SetProgress(m_MixPro);
        if (m_MixPro >= 0.99f)
        {
            // m_mixTime guards the finish, so later calls, which still push m_MixPro past 0.99, do
            // not run it again.
            m_mixTime++;
            if (m_mixTime == 1)
            {
                // mix3 is left at scale x 1, undoing any mirroring from the stirring flips.
                mix3.transform.SetLocalScaleX(1);
                AudioManager.Instance.PlaySoundEffect("CommVO/WellDone", 1, 0);
                mix2.gameObject.SetActive(false);
                uiController.proBar.Hide();
                var sequence = DOTween.Sequence();
                // The spoon lifts 1.5 and then slides out to local x 7, and Complete runs only
                // after both tweens end; the spoon's drag components are switched off right away.
                sequence.Append(mixSpriteDrager.dragTarget.DOLocalMoveY(mixSpriteDrager.dragTarget.localPosition.y + 1.5f, 0.75f).SetEase(Ease.OutCubic));
                sequence.Append(mixSpriteDrager.dragTarget.DOLocalMoveX(7, 0.75f).SetEase(Ease.InBack));
                sequence.AppendCallback(Complete);
                sequence.Play();
                mixSpriteDrager.GetComponent<SpriteDragTool>().enabled = false;
                mixSpriteDrager.enabled = false;
                mixSpriteDrager.GetComponent<DynamicAsset>().url = "Level1/3/spoon1.png";
            }
        }
        else
        {
            // Only the yeast and salt layers change here: they take bowlFour's color with alpha (1
            // - progress) × 0.6, so progress 0.5 gives alpha 0.3.
            Color color = bowlFour.color;
            color.a = 1 - m_MixPro;
            Color c = color;
            c.a *= 0.6f;
            bowlYeast.color = c;
            bowlSalt.color = c;
            // Progress is split into thirds, and in each third one stir sprite fades in over the
            // one before; at progress 0.5, v2 = (0.5 - 0.3333) / 0.3333 ≈ 0.5, so mix2 and mix1
            // are each half opaque.
            float v = 0.3333f;
            if (m_MixPro > v * 2)
            {

                mix3.gameObject.SetActive(true);
                float v2 = (m_MixPro - v * 2) / v;
                mix3.color = new Color(1, 1, 1, v2);
                // In the last third mix1 is hidden outright while mix3 fades in over mix2.
                mix1.gameObject.SetActive(false);
                mix2.color = new Color(1, 1, 1, 1 - v2);

                // Every fifth frame the active sprite is mirrored horizontally, which makes the
                // stir look like it is moving.
                if (Time.frameCount % 5 == 0)
                    mix3.transform.SetLocalScaleX(-1 * mix3.transform.localScale.x);
            }
            else if (m_MixPro > v)
            {
                mix2.gameObject.SetActive(true);
                float v2 = (m_MixPro - v) / v;
                mix2.color = new Color(1, 1, 1, v2);
                mix1.color = new Color(1, 1, 1, 1 - v2);
                if (Time.frameCount % 5 == 0)
                    mix2.transform.SetLocalScaleX(-1 * mix2.transform.localScale.x);
            }
            else if (m_MixPro > 0.001)
            {
                mix1.gameObject.SetActive(true);
                float v2 = m_MixPro / v;
                mix1.color = new Color(1, 1, 1, v2);
                if (Time.frameCount % 5 == 0)
                    mix1.transform.SetLocalScaleX(-1 * mix1.transform.localScale.x);
            }
        }
    }

    public override void Complete()
    {
        uiController.proBar.Hide();
        // The completion particle plays only if one is assigned; the next button is shown before
        // onComplete is raised.
        if (completeParticle)
            completeParticle.Play();
        uiController.ShowNextButton(1);
        onComplete?.Invoke();

    }

    public override void Clear(Action onCleard)
    {
        base.Clear(onCleard);
        // The bowl slides out to local x 8 after a 1 s delay, and onCleard is invoked when that
        // tween completes, in addition to being passed to base.Clear.
        bowl.DOLocalMoveX(8, 0.5f).SetDelay(1).SetEase(Ease.InCubic).OnComplete(() => { onCleard?.Invoke(); });
    }
}
