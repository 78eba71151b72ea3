/*
 * Runs a frying step in which the player drags raw pieces from a fresh plate into an oil pan,
 * waits while each one cooks through sprite stages, and drags it onto a finished plate before it
 * burns. Init loads the shape-specific sprites and parks the three props off-screen, Show slides
 * them in and enables dragging, and OnDragHover routes each drop either to the pan or to the
 * finished plate. Dropping a piece in the pan starts StartOil, and its handle in m_OilCoroutine
 * lets ItemStartDrag cancel cooking when the piece is picked up. A piece left too long, or one
 * whose tween-back fires, burns and respawns raw on the fresh plate. The step completes once four
 * pieces sit on the finished plate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System;

public class Level1Step6 : BaseStep
{
    /// <summary>
    /// plateOK's children are the landing slots for cooked pieces, filled in order by
    /// m_completTime, so it needs at least four.
    /// </summary>
    [Space]
    public Transform plateOK;
    /// <summary>
    /// Its direct children are the draggable raw pieces; a piece stops being one once it is
    /// reparented to plateOK.
    /// </summary>
    public Transform platefresh;
    public Transform oilPan;

    /// <summary>
    /// The start colour of these pan particles darkens as a piece cooks and is reset to white when
    /// the piece leaves the pan or respawns.
    /// </summary>
    public ParticleSystem oilParticle;
    public ParticleSystem completeParticle;

    /// <summary>
    /// Set when a piece settles in the pan and cleared when it burns or is picked up; ItemStartDrag
    /// only acts while it is non-null.
    /// </summary>
    Coroutine m_OilCoroutine;
    /// <summary>
    /// Number of pieces already placed on plateOK, which is also the index of the next landing
    /// slot.
    /// </summary>
    int m_completTime = 0;
    /// <summary>
    /// Starting local position of each raw piece, recorded in Init so that a burnt piece can
    /// respawn where it began.
    /// </summary>
    Dictionary<Transform, Vector3> m_ItemsPos = new Dictionary<Transform, Vector3>();

    public override void Init(Action onInited)
    {
        // Only the two level controllers provide selectedShapeName; with any other controller the
        // sprite paths are built from an empty name.
        string shapeName = string.Empty;
        if (gameController is Level1GameController)
            shapeName = (gameController as Level1GameController).selectedShapeName;
        else if (gameController is Level2GameController)
            shapeName = (gameController as Level2GameController).selectedShapeName;

        foreach (Transform item in platefresh)
        {
            // Sprite paths take the form Level1/6/<shape><stage>.png, where stage 0 is raw and
            // stages 1 to 3 are used while cooking.
            item.GetComponent<DynamicAsset>().url = "Level1/6/" + shapeName + "0.png";
            // Dragging stays off until Show's slide-in has finished.
            item.GetComponent<SpriteDrag>().enabled = false;
            item.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
            m_ItemsPos[item] = item.localPosition;
        }

        // Called after the urls above are set, so the assets load with the shape-specific paths.
        DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);

        // Parks the props off-screen to the right; Show and Clear tween between these x values and
        // the on-screen ones.
        plateOK.SetLocalPosX(6);
        platefresh.SetLocalPosX(6);
        oilPan.SetLocalPosX(7);
    }

    public override void Show()
    {
        StartCoroutine(ShowAnim());
    }

    IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(0.1f);

        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");

        // The props arrive 0.2 s apart, and only the pan's tween is awaited because it starts last
        // and ends at 1.1 s.
        plateOK.DOLocalMoveX(-1.56f, 0.7f).SetEase(Ease.OutCubic);
        platefresh.DOLocalMoveX(1.65f, 0.7f).SetDelay(0.2f).SetEase(Ease.OutCubic);
        yield return oilPan.DOLocalMoveX(0f, 0.7f).SetDelay(0.4f).SetEase(Ease.OutCubic).WaitForCompletion();

        yield return new WaitForSeconds(.1f);
        EnableFreshDrag();
    }

    /// <summary>
    /// Re-enables dragging on every piece still parented to platefresh, pulses each one, and shows
    /// a tip path from the plate to the pan; pieces already on plateOK are no longer children, so
    /// they are skipped.
    /// </summary>
    void EnableFreshDrag()
    {
        foreach (Transform item in platefresh)
        {
            item.GetComponent<SpriteDrag>().enabled = true;
            item.GetComponent<Collider2D>().enabled = true;

            // Loops forever as a yoyo between the current scale and 1.1 times it; DOKill stops it
            // before a piece is moved.
            item.transform.DOScale(item.localScale * 1.1f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        }
        // Subtracting Vector3.left moves the tip's end point 0.5 units to the right of the pan's
        // centre.
        gameController.ShowDragTip(new Vector3[] { platefresh.position, oilPan.position - Vector3.left * 0.5f }, 1.5f);
    }

    public override void Complete()
    {
        if (completeParticle)
        {
            completeParticle.Play();
        }

        oilParticle.Stop();
        uiController.ShowNextButton(1f);
        if (onComplete != null)
            onComplete();
    }

    /// <summary>
    /// The props leave in reverse order, with the pan at 0.4 s, the fresh plate at 0.6 s and the
    /// finished plate at 1 s; onCleared waits for the last tween, about 1.6 s in.
    /// </summary>
    public override void Clear(Action onCleared)
    {
        base.Clear(onCleared);
        oilPan.DOLocalMoveX(7f, 0.6f).SetDelay(0.4f).SetEase(Ease.InCubic);
        platefresh.DOLocalMoveX(6f, 0.6f).SetDelay(0.6f).SetEase(Ease.InCubic);
        plateOK.DOLocalMoveX(6f, 0.6f).SetDelay(1f).SetEase(Ease.InCubic).OnComplete(() =>
        {
            if (onCleared != null) onCleared();
        });
    }

    /// <summary>
    /// Routes a drop by the collider that the piece's trigger tool targets; StartOil switches
    /// cols[0] between the pan and plateOK as the piece moves through cooking.
    /// </summary>
    public void OnDragHover(SpriteCollisionTriggerTool tool)
    {
        if (tool.cols[0].transform == plateOK)
            OnHoverOkPlate(tool);
        else if (tool.cols[0].transform == oilPan)
            OnFreshHoverOilPan(tool);
    }

    /// <summary>
    /// Locks the dropped piece, stops its pulse and slides it to a random spot in the pan, then
    /// starts cooking when it arrives; the other raw pieces are frozen so only one piece cooks at a
    /// time.
    /// </summary>
    private void OnFreshHoverOilPan(SpriteCollisionTriggerTool tool)
    {

        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        tool.drag.dragTarget.DOKill();
        tool.drag.dragTarget.DOScale(1f, 0.2f);
        Vector3 target = oilPan.position;

        // The landing point is offset by -0.4 to 0.6 in x and -0.3 to 0.3 in y from the pan's
        // centre; keeping z preserves the piece's draw depth.
        target.x += UnityEngine.Random.Range(-0.5f, 0.5f) + 0.1f;
        target.y += UnityEngine.Random.Range(-0.3f, 0.3f);
        target.z = tool.drag.dragTarget.position.z;

        tool.drag.dragTarget.DOMove(target, 0.6f).OnComplete(() =>
        {
            m_OilCoroutine = StartCoroutine(StartOil(tool.gameObject));
        });

        foreach (Transform item in platefresh)
        {
            if (item.GetComponent<SpriteDrag>().enabled)
            {
                item.DOKill();
                item.DOScale(1f, 0.2f);
                item.GetComponent<SpriteDrag>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Cooking timeline for one piece. A two-frame bubble animation runs while a "newGo" overlay
    /// fades in each next sprite stage, and every finished stage is copied to the piece itself. At
    /// about 3.1 s (0.1 + 2 + 1) the piece becomes draggable toward plateOK for roughly 3 s. If it
    /// is not moved in that time, stage 3 (burnt) plays, the overlays are removed and the piece
    /// respawns raw at its start position.
    /// </summary>
    IEnumerator StartOil(GameObject item)
    {
        yield return new WaitForSeconds(0.1f);
        AudioManager.Instance.PlayMusic("Sounds/Frying food", 1f, true);
        string shapeName = string.Empty;
        if (gameController is Level1GameController)
            shapeName = (gameController as Level1GameController).selectedShapeName;
        else if (gameController is Level2GameController)
            shapeName = (gameController as Level2GameController).selectedShapeName;
        
        GameObject go = new GameObject("Bubble");
        go.transform.SetParent(item.transform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        go.AddComponent<SpriteRenderer>();
        var da = go.AddComponent<DynamicAsset>();
        da.autoLoad = true;
        da.url = "Level1/6/" + shapeName + "_bubble1.png";
        var daa = go.AddComponent<DynamicAssetAnim>();
        daa.during = 0.1f;
        daa.path = new string[] { da.url,
            da.url.Replace("bubble1.png", "bubble2.png")};

        // MainModule is a handle onto the live system, so assigning startColor through it changes
        // the particles; the tint steps down from 1 to 0.8, 0.6 and 0.3 as the food cooks.
        var main = oilParticle.main;
        main.startColor = new Color(1, 1, 1, 36f / 255);

        GameObject newGo = new GameObject("newGo");
        newGo.transform.SetParent(item.transform);
        newGo.transform.localScale = Vector3.one;
        newGo.transform.localPosition = Vector3.zero;
        // Nudged toward the camera so the overlay draws over the piece while it fades in.
        newGo.transform.SetLocalPosZ(-0.001f);
        SpriteRenderer newSr = newGo.AddComponent<SpriteRenderer>();
        DynamicAsset newda = newGo.AddComponent<DynamicAsset>();
        newda.autoLoad = true;

        newSr.color = new Color(1, 1, 1, 0);
        newda.url = "Level1/6/" + shapeName + "1.png";

        // Stage 1 fades in over 2 s and is then copied into the piece's own sprite, so the overlay
        // can be reused for the next stage.
        yield return newSr.DOFade(1f, 2f).WaitForCompletion();

        DynamicAsset itemDa = item.GetComponent<DynamicAsset>();
        itemDa.url = newda.url;

        main.startColor = new Color(0.8f, 0.8f, 0.8f, 36f / 256);

        newda.url = "Level1/6/" + shapeName + "2.png";
        newSr.color = new Color(1, 1, 1, 0);
        // This fade is not awaited; the piece is switched to stage 2 after 1 s, while the fade is
        // about halfway through.
        newSr.DOFade(1f, 2f);

        main.startColor = new Color(0.6f, 0.6f, 0.6f, 36f / 256);

        yield return new WaitForSeconds(1f);

        itemDa.url = newda.url;

        AudioManager.Instance.PlaySoundEffect("Sounds/Ding");

        SpriteDrag sg = item.GetComponent<SpriteDrag>();
        SpriteCollisionTriggerTool tool = sg.GetComponent<SpriteCollisionTriggerTool>();
        // Retargets the trigger tool at the finished plate, so the next drop goes to
        // OnHoverOkPlate.
        tool.cols[0] = plateOK.GetComponent<Collider2D>();
        tool.Reset();

        sg.enabled = true;
        sg.GetComponent<Collider2D>().enabled = true;
        // ItemStartDrag cancels this coroutine if the player picks the piece up, and
        // OnDownTweenBack burns it if the drag tweens back; both handlers are removed again before
        // the piece respawns.
        sg.OnBeginDragAction += ItemStartDrag;
        sg.OnTweenBackAction += OnDownTweenBack;


        gameController.ShowDragTip(new Vector3[] { item.transform.position, plateOK.position }, 1.5f);

        yield return new WaitForSeconds(2f);
        newda.url = "Level1/6/" + shapeName + "3.png";
        newSr.color = new Color(1, 1, 1, 0);
        newSr.DOFade(1f, 2f);
        yield return new WaitForSeconds(1f);
        main.startColor = new Color(0.3f, 0.3f, 0.3f, 36f / 265);
        gameController.dragTip.gameObject.SetActive(false);
        // Closes the window for rescuing the piece, so the burn that follows cannot be
        // interrupted.
        sg.enabled = false;
        yield return new WaitForSeconds(1f);
        itemDa.url = newda.url;
        Destroy(newda.gameObject);
        Destroy(go);

        AudioManager.Instance.StopMusicByPath("Sounds/Frying food");

        yield return new WaitForSeconds(1f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Small explosion");
        sg.OnBeginDragAction -= ItemStartDrag;
        sg.OnTweenBackAction -= OnDownTweenBack;
        // Points the respawned piece back at the pan.
        tool.cols[0] = oilPan.GetComponent<Collider2D>();
        tool.Reset();
        m_OilCoroutine = null;
        // Destroy is deferred to the end of the frame, so childCount does not change during the
        // loop and every child is removed.
        for (int i = 0; i < item.transform.childCount; i++)
        {
            Destroy(item.transform.GetChild(i).gameObject);
        }
        main.startColor = new Color(1, 1, 1, 36f / 255);

        // Respawns the piece at its recorded spot with scale 0 and the raw sprite, then pops it in
        // before the raw pieces are re-enabled.
        item.transform.localPosition = m_ItemsPos[item.transform];
        item.transform.localScale = Vector3.zero;
        item.GetComponent<DynamicAsset>().url = "Level1/6/" + shapeName + "0.png";
        yield return item.transform.DOScale(1f, 0.5f).SetDelay(0.1f).SetEase(Ease.OutBack).WaitForCompletion();

        EnableFreshDrag();
    }

    /// <summary>
    /// Handles the drag's tween-back event during the plate phase by locking the piece and letting
    /// OverAnim burn it; the frying sound is stopped here and started again at the top of OverAnim.
    /// </summary>
    void OnDownTweenBack(SpriteDrag drager)
    {
        AudioManager.Instance.StopMusicByPath("Sounds/Frying food");

        drager.enabled = false;
        StartCoroutine(OverAnim(drager));
    }

    /// <summary>
    /// Shortened burn sequence for a piece that was taken out of the pan but not plated. It shows
    /// stage 3 on the existing "newGo" overlay over 1 s, then clears the piece and respawns it raw,
    /// the same way StartOil ends. Find("newGo") depends on StartOil having created that overlay,
    /// which it does before dragging is enabled.
    /// </summary>
    IEnumerator OverAnim(SpriteDrag drager)
    {
        AudioManager.Instance.PlayMusic("Sounds/Frying food", 1f, true);
        string shapeName = string.Empty;
        if (gameController is Level1GameController)
            shapeName = (gameController as Level1GameController).selectedShapeName;
        else if (gameController is Level2GameController)
            shapeName = (gameController as Level2GameController).selectedShapeName;
        SpriteCollisionTriggerTool tool = drager.GetComponent<SpriteCollisionTriggerTool>();
        GameObject item = drager.gameObject;
        
        // A new bubble is created because ItemStartDrag destroyed the one from StartOil.
        GameObject go = new GameObject("Bubble");
        go.transform.SetParent(item.transform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        go.AddComponent<SpriteRenderer>();
        var da = go.AddComponent<DynamicAsset>();
        da.autoLoad = true;
        da.url = "Level1/6/" + shapeName + "_bubble1.png";
        var daa = go.AddComponent<DynamicAssetAnim>();
        daa.during = 0.1f;
        daa.path = new string[] { da.url,
            da.url.Replace("bubble1.png", "bubble2.png")};

        var main = oilParticle.main;

        DynamicAsset itemDa = drager.GetComponent<DynamicAsset>();

        DynamicAsset newda = drager.transform.Find("newGo").GetComponent<DynamicAsset>();
        SpriteRenderer newSr = newda.GetComponent<SpriteRenderer>();
        newda.url = "Level1/6/" + shapeName + "3.png";
        newSr.color = new Color(1, 1, 1, 0);
        newSr.DOFade(1f, 1f);

        yield return new WaitForSeconds(0.5f);
        main.startColor = new Color(0.3f, 0.3f, 0.3f, 36f / 265);
        gameController.dragTip.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        itemDa.url = newda.url;
        Destroy(newda.gameObject);
        Destroy(drager.transform.GetChild(0).gameObject);
        yield return new WaitForSeconds(0.5f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Small explosion");
        drager.OnBeginDragAction -= ItemStartDrag;
        drager.OnTweenBackAction -= OnDownTweenBack;
        tool.cols[0] = oilPan.GetComponent<Collider2D>();
        tool.Reset();
        m_OilCoroutine = null;
        AudioManager.Instance.StopMusicByPath("Sounds/Frying food");

        // Removes every remaining child, whichever of them were already destroyed above.
        for (int i = 0; i < item.transform.childCount; i++)
        {
            Destroy(item.transform.GetChild(i).gameObject);
        }
        main.startColor = new Color(1, 1, 1, 36f / 255);

        item.transform.localPosition = m_ItemsPos[item.transform];
        item.transform.localScale = Vector3.zero;
        item.GetComponent<DynamicAsset>().url = "Level1/6/" + shapeName + "0.png";
        yield return item.transform.DOScale(1f, 0.5f).SetDelay(0.1f).SetEase(Ease.OutBack).WaitForCompletion();

        EnableFreshDrag();
    }

    /// <summary>
    /// Runs when the player starts dragging a cooking piece. It stops the cooking coroutine, its
    /// sound and its bubble, and kills the SpriteRenderer tweens on the piece and its children so
    /// no fade keeps running. If m_OilCoroutine is already null, nothing happens.
    /// </summary>
    void ItemStartDrag(SpriteDrag drager)
    {
        if (m_OilCoroutine != null)
        {
            AudioManager.Instance.StopMusicByPath("Sounds/Frying food");
            Destroy(drager.transform.Find("Bubble").gameObject);
            StopCoroutine(m_OilCoroutine);
            m_OilCoroutine = null;
            foreach (var item in drager.GetComponentsInChildren<SpriteRenderer>())
            {
                item.DOKill();
            }
        }
    }

    /// <summary>
    /// Unhooks the cooking handlers and resets the particle tint, then flies the piece to slot
    /// m_completTime with a random tilt of up to 90 degrees either way.
    /// </summary>
    private void OnHoverOkPlate(SpriteCollisionTriggerTool tool)
    {
        GameManager.PlayRandomSound(new string[] { "CommVO/Beautiful", "Sounds/Kids Laughing 3", "CommVO/Nice", "Sounds/Oh yeah", "Sounds/Yo Ho",
        "Sounds/Emmmmm~~~ I know what I want", "Sounds/Uh-huh", "Sounds/Ah ha", "CommVO/Fabulous", "Sounds/Kids Laughing 3"
        , "Sounds/Kids Laughing 2"}, 0f);

        tool.drag.OnBeginDragAction -= ItemStartDrag;
        tool.drag.OnTweenBackAction -= OnDownTweenBack;

        var main = oilParticle.main;
        main.startColor = new Color(1, 1, 1, 36f / 255);

        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        tool.drag.dragTarget.DOKill();
        tool.drag.dragTarget.DOScale(1f, 0.3f);
        Vector3 target = plateOK.GetChild(m_completTime).position;
        tool.drag.dragTarget.DOLocalRotate(new Vector3(0, 0, UnityEngine.Random.Range(-90f, 90f)), 0.6f);

        tool.drag.dragTarget.DOMove(target, 0.6f).OnComplete(() =>
        {
            // Reparenting takes the piece out of platefresh, so EnableFreshDrag no longer touches
            // it.
            tool.drag.dragTarget.transform.parent = plateOK;
            m_completTime++;
            // The fourth piece to land (slots 0 to 3) completes the step; earlier ones re-enable
            // the raw pieces for the next round.
            if (m_completTime == 4)
            {
                AudioManager.Instance.PlaySoundEffect("Sounds/It smells sooooo good");
                Complete();
            }
            else
            {
                EnableFreshDrag();
            }
        });
    }
}
