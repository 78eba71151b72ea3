/*
 * Runs one step of a cooking scene as a chain of coroutines and DOTween animations. Each stage
 * turns on the next tool only after its slide-in animation finishes. The bowl slides in, then a
 * drawer of jam and sauce icons appears, and the clicked icon's name picks the branch. On the jam
 * branch the spoon carries two spoonfuls into the bowl, ice sugar is poured onto the griddle,
 * dragging the griddle fills the bowl with sugar, and stirring with the mix tool ends the step. On
 * the sauce branch one pour into the bowl ends it. The chosen bottle, its name, and the counters
 * for spoonfuls, sugar and mixing are shared by every stage.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine.UI;

public class Level3Step7 : BaseStep
{
    [Space]
    public ParticleSystem completeParticle;

    /// <summary>
    /// Drawer whose child "ScrollView/Content/View" slides in sideways; its IconButton names decide
    /// jam or sauce and the bottle index.
    /// </summary>
    public RectTransform jamAndSauceList;//options
    public Transform bowl;      //bowl
    public SpriteDrag spoon;
    /// <summary>
    /// Indexed by the sauce bottle's index minus one, so "sauceBottle_1" uses element 0; it needs
    /// one entry per sauce bottle.
    /// </summary>
    public Color[] sauceColors;// list of color sauce
    /// <summary>
    /// The bottle currently in play; a new pick slides the previous one off to x 5.3 before this is
    /// replaced.
    /// </summary>
    Transform m_SelectBottle;// selecte bottle lick sauce and jam 
    /// <summary>
    /// Spoonfuls already put in the bowl: it picks the jar fill level and bowl jam scale, and
    /// reaching 2 ends scooping.
    /// </summary>
    int m_SpoonTime;
    /// <summary>
    /// Icon name without underscores; Clear tests it for "sauce" and EnableMixTool uses it as a
    /// folder name, so both rely on a pick having been made.
    /// </summary>
    string m_selecteBottleName;

    [Header("Ice Sugar")]
    public SpriteDrag griddleSpriteDrag;
    public PathCollect griddlePath;
    public SpriteDrag iceSugarDrag;

    /// <summary>
    /// Sugar transfer progress, raised by 0.0015 per griddle drag-move call, so about 660 calls
    /// reach the 0.99 finish.
    /// </summary>
    float m_particleBowlPro;
    /// <summary>
    /// Counts calls past the 0.99 threshold so the finishing work runs only on the first.
    /// </summary>
    int m_particleBowTime;

    [Header("Mix Tool")]
    public SpriteDrag mixTool;
    public SpriteRenderer[] mixs;
    public SpriteRenderer[] bowlAllSprites;
    /// <summary>
    /// Stirring progress, raised by 0.0015 per hover call; 0.99 finishes mixing.
    /// </summary>
    float m_MixPro;
    /// <summary>
    /// Guards the mixing finish so it runs once however many hover calls follow.
    /// </summary>
    int m_mixTime;
    public override void Init(Action onInited)
    {
        // Parks the bowl off screen at x 5.8 so ShowAnim can slide it in; the spoon can't be
        // dragged until a jam is picked.
        bowl.SetPosX(5.8f);
        spoon.enabled = false;
        spoon.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
        // onInited is handed on to DynamicAsset.Init together with every child DynamicAsset.
        DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited, null);
    }
    public override void Show()
    {
        StartCoroutine(ShowAnim());
    }
    /// <summary>
    /// Reached from the end of StartDrop on the sauce branch or from the mix tool's exit sequence
    /// on the jam branch.
    /// </summary>
    public override void Complete()
    {
        if (completeParticle)
        {
            completeParticle.transform.position = bowl.position;
            completeParticle.Play();
        }
        uiController.ShowNextButton(0f);
        if (onComplete != null) onComplete();
    }
    public override void Clear(Action onCleared)
    {
        base.Clear(onCleared);
        // On sauce the bottle leaves and onCleared runs when it stops; on jam the bowl shrinks to
        // 0.6 and moves aside, and onCleared waits for the 0.62 s move, the longer of the two
        // tweens.
        if (m_selecteBottleName.IndexOf("sauce") > -1)
            m_SelectBottle.DOLocalMoveX(5.5f, 0.6f).SetEase(Ease.InCubic).OnComplete(() => { onCleared(); }); //sauce
        else
        {
            bowl.DOScale(0.6f, 0.6f).SetEase(Ease.InCubic);
            bowl.DOLocalMove(new Vector3(-1.29f, -0.59f, 0), 0.62f).SetEase(Ease.InCubic).OnComplete(() => { onCleared(); }); //jam
        }

    }

    IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(0.1f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
        // The drawer only starts once the bowl has reached x -1.3.
        yield return bowl.DOLocalMoveX(-1.3f, 0.8f).SetEase(Ease.OutCubic).WaitForCompletion();
        StartCoroutine(ShowJamList());
    }
    //jam and sauce
    IEnumerator ShowJamList()
    {
        //init list
        (jamAndSauceList.Find("ScrollView/Content/View") as RectTransform).SetAnchoredPosX(-1500f);
        jamAndSauceList.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.1f);
        //抽屉滑进
        AudioManager.Instance.PlaySoundEffect("Sounds/Selection bar move in");
        // Drawer rises to y 220, then the row slides to 0; the raycaster is enabled only
        // afterwards so clicks during the animation are ignored.
        yield return jamAndSauceList.DOAnchorPosY(220, 0.7f).SetEase(Ease.OutCubic).WaitForCompletion();

        //滑動選項
        AudioManager.Instance.PlaySoundEffect("Sounds/Slide the sight");
        yield return (jamAndSauceList.Find("ScrollView/Content/View") as RectTransform).DOAnchorPosX(0, 1.0f).SetEase(Ease.OutCubic).WaitForCompletion();
        jamAndSauceList.GetComponent<GraphicRaycaster>().enabled = true;

        // OnClick is assigned, not added to, so showing the list again doesn't stack handlers.
        foreach (IconButton ico in jamAndSauceList.GetComponentsInChildren<IconButton>())
            ico.OnClick = OnClickIcon;
    }
    //鼠標點擊jam and sauce
    void OnClickIcon(IconButton icon)
    {

        AudioManager.Instance.PlaySoundEffect("UI/button_common");
        GameManager.PlayRandomSound(new string[] { "CommVO/GreatChoice", "CommVO/Great", "CommVO/Nice", "Sounds/Kids Laughing 2", "Sounds/Kids Laughing 3", "Sounds/Oh yeah", "Sounds/Yo Ho", "Sounds/Uh-huh", "Sounds/Ah ha", "CommVO/Fabulous", "CommVO/Good" }, 0f);

        // Turns off clicks so only one pick is taken; the drawer drops to -141 after half a
        // second.
        jamAndSauceList.GetComponent<GraphicRaycaster>().enabled = false;
        jamAndSauceList.DOAnchorPosY(-141, 0.7f).SetDelay(0.5f).SetEase(Ease.InBack);

        // For example "jam_1" becomes "jam1"; the same value is passed to a Level3 or Level4 game
        // controller.
        m_selecteBottleName = icon.name.Replace("_", string.Empty);

        if (gameController is Level3GameController)
        {
            (gameController as Level3GameController).selecteBottleName = m_selecteBottleName;
        }
        else if (gameController is Level4GameController)
        {
            (gameController as Level4GameController).selecteBottleName = m_selecteBottleName;
        }


        // Any icon name containing "jam" takes the jam branch and every other name the sauce
        // branch.
        if (icon.name.IndexOf("jam") > -1) //jam
            SelectJam(icon);
        else//sauce
            SelectSauce(icon);

    }

    void SelectJam(IconButton icon)
    {
        // The bottle is found by "JamBottle_" plus the index taken from the icon name; its
        // collider stays off while it moves so the spoon can't hit it early.
        Transform jambottle = transform.Find("JamBottle_" + icon.name.GetIndexByString());
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1f, 0.5f);
        jambottle.GetComponent<Collider2D>().enabled = false;

        // Once the bottle reaches x 1.8 the spoon slides in only if it is still off screen (x >
        // 3); otherwise, as on a later pick, it is enabled at once.
        jambottle.DOMoveX(1.8f, 0.7f).SetEase(Ease.OutCubic).SetDelay(0.5f).OnComplete(() =>
        {
            spoon.gameObject.SetActive(true);
            if (spoon.transform.position.x > 3)
            {              
                AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1f, 0.1f);
                spoon.transform.DOMoveX(1.5f, 0.7f).SetEase(Ease.OutCubic).SetDelay(0.1f).OnComplete(() =>
                {
                    EnableSpoon();
                });
            }
            else
                EnableSpoon();
        });

        // Runs before m_SelectBottle is reassigned, so it still refers to the previous bottle.
        if (m_SelectBottle)
        {
            m_SelectBottle.GetComponent<Collider2D>().enabled = false;
            m_SelectBottle.DOMoveX(5.3f, 0.6f).SetEase(Ease.InCubic);
        }

        m_SelectBottle = jambottle;
    }
    /// <summary>
    /// Called when the spoon first arrives and again after the first spoonful: it re-enables the
    /// bottle collider, pulses the spoon, points the trigger at the bottle only, and shows a tip
    /// from spoon to bottle.
    /// </summary>
    void EnableSpoon()
    {
        m_SelectBottle.GetComponent<Collider2D>().enabled = true;
        spoon.dragTarget.DOScale(spoon.dragTarget.localScale.x * 0.9f, 0.7f).SetLoops(-1, LoopType.Yoyo);
        spoon.enabled = true;
        spoon.GetComponent<SpriteCollisionTriggerTool>().cols = new Collider2D[] { m_SelectBottle.GetComponent<Collider2D>() };
        spoon.GetComponent<SpriteCollisionTriggerTool>().Reset();
        gameController.ShowDragTip(new Vector3[] { spoon.transform.position, m_SelectBottle.position + Vector3.up }, 1.5f);
    }
    /// <summary>
    /// Stops dragging, then compares the hovered collider with the chosen bottle; any other
    /// collider is taken as the bowl, the only target set after scooping.
    /// </summary>
    public void OnSpoonHover(SpriteCollisionTriggerTool tool)
    {
        tool.drag.enabled = false;
        tool.drag.DOKill();

        if (tool.hoverCollider2D == m_SelectBottle.GetComponent<Collider2D>())
            StartCoroutine(OnSpoolHoverJam(tool.hoverCollider2D.transform));
        else// bowl
            StartCoroutine(OnSpoolHoverBowl());
    }

    //匙子碰撞到果醬罐子
    IEnumerator OnSpoolHoverJam(Transform jamBowl)
    {
        // Reads the jar contents' material block so only its _Rect property changes.
        SpriteRenderer jamIn = jamBowl.Find("JamIn").GetComponent<SpriteRenderer>();
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        jamIn.GetPropertyBlock(block);
        uiController.HideNextButton(0);

        spoon.transform.DOScale(1f, 0.1f);
        yield return spoon.transform.DOMove(m_SelectBottle.transform.position + new Vector3(0.5f, 2f), 0.7f).SetEase(Ease.InOutSine).WaitForCompletion();
        spoon.transform.SetPosZ(-0.5f);
        yield return spoon.transform.DOLocalMoveY(spoon.transform.localPosition.y - 0.5f, 0.4f).WaitForCompletion();
        yield return spoon.transform.DOLocalRotate(new Vector3(0, 0, 20), 0.4f).WaitForCompletion();

        AudioManager.Instance.PlaySoundEffect("Sounds/Spoon ice cream");
        float[] pro = { 0.8f, 0.6f };
        // Lowers the jar's visible fill: top edge 0.8 after the first scoop and 0.6 after the
        // second, chosen by m_SpoonTime.
        block.SetVector("_Rect", new Vector4(-1.5f, -1f, 1.5f, pro[m_SpoonTime]));   //边界pro 
        jamIn.SetPropertyBlock(block);

        //jamIn  
        DynamicAsset ds = spoon.transform.Find("In").GetComponent<DynamicAsset>();
        string index = m_SelectBottle.name.GetIndexByString();
        ds.frameName = "spoon_jam" + index;
        ds.transform.localScale = Vector3.zero;
        ds.transform.DOScale(1f, 0.4f);

        yield return spoon.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.4f).WaitForCompletion();
        yield return spoon.transform.DOLocalMoveY(spoon.transform.localPosition.y + 0.5f, 0.4f).WaitForCompletion();
        spoon.transform.SetPosZ(-3);

        //drag two time 
        spoon.GetComponent<SpriteCollisionTriggerTool>().cols = new Collider2D[] { bowl.GetComponent<Collider2D>() };
        spoon.enabled = true;
        spoon.GetComponent<SpriteCollisionTriggerTool>().Reset();
        gameController.ShowDragTip(new Vector3[] { spoon.transform.position, bowl.position }, 1.5f);

        spoon.dragTarget.DOScale(spoon.dragTarget.localScale.x * 0.9f, 0.7f).SetLoops(-1, LoopType.Yoyo);

    }
    /// <summary>
    /// Moves to the bowl, tips the spoon and empties its "In" sprite, then grows the bowl's jam and
    /// returns the spoon to (1.5, -0.7).
    /// </summary>
    IEnumerator OnSpoolHoverBowl()
    {

        spoon.transform.DOScale(1f, 0.1f);
        yield return spoon.transform.DOMove(bowl.position + new Vector3(0.5f, 1f, -0.5f), 0.7f).SetEase(Ease.InOutSine).WaitForCompletion();

        yield return spoon.transform.DOLocalRotate(new Vector3(0, 0, 20), 0.4f).WaitForCompletion();
        AudioManager.Instance.PlaySoundEffect("Sounds/Liquid hit");

        Transform spoonIn = spoon.transform.Find("In");
        spoonIn.DOScale(0, 0.5f);

        string index = m_SelectBottle.name.GetIndexByString();

        // The bowl uses two layers: "jam1" grows as an overlay, then "jam" takes its scale and
        // texture and "jam1" goes back to zero, ready for the next spoonful.
        Transform bowlJam = bowl.Find("jam");
        Transform bowlJam1 = bowl.Find("jam1");
        bowlJam1.GetComponent<DynamicAsset>().url = "Level3/7/jam" + index + ".png";
        // A full-size leftover overlay is stopped and reset so it grows again from zero.
        if (bowlJam1.localScale.x > 0.9f)
        {
            bowlJam1.DOKill();
            bowlJam1.localScale = Vector3.zero;
        }
        // First spoonful: (0 + 1) / 2 = 0.5; second: (1 + 1) / 2 = 1.
        float sc = (m_SpoonTime + 1) / 2f;

        yield return bowlJam1.DOScale(sc, 0.4f).WaitForCompletion();
        bowlJam.localScale = new Vector3(sc, sc, 1);
        bowlJam.GetComponent<DynamicAsset>().url = "Level3/7/jam" + index + ".png";
        bowlJam1.localScale = Vector3.zero;

        spoon.transform.DOLocalRotate(Vector3.zero, 0.5f);
        yield return spoon.transform.DOMove(new Vector3(1.5f, -0.7f, -3), 0.65f).SetEase(Ease.InCubic).WaitForCompletion();
        // After two spoonfuls the ice sugar stage starts; after one the spoon is re-armed on the
        // bottle.
        m_SpoonTime += 1;
        if (m_SpoonTime == 2)
        {
            AudioManager.Instance.PlaySoundEffect("CommVO/Sweet");
            StartCoroutine(EnableIceSugarDrag());
        }
        else
            EnableSpoon();

    }

    /// <summary>
    /// Same bottle swap as SelectJam, but the bottle itself is dragged; after arriving it pulses
    /// and a tip points just above the bowl.
    /// </summary>
    void SelectSauce(IconButton icon)
    {
        Transform sauce = transform.Find("sauceBottle_" + icon.name.GetIndexByString());
        sauce.GetComponent<Collider2D>().enabled = false;
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1f, 0.5f);

        sauce.DOMoveX(1.8f, 0.7f).SetEase(Ease.OutCubic).SetDelay(0.5f).OnComplete(() =>
        {
            sauce.GetComponent<Collider2D>().enabled = true;
            sauce.DOScale(sauce.localScale.x * 0.9f, 0.7f).SetLoops(-1, LoopType.Yoyo);
            sauce.GetComponent<SpriteCollisionTriggerTool>().Reset();
            gameController.ShowDragTip(new Vector3[] { sauce.position, bowl.position + Vector3.up }, 1.5f);
        });

        if (m_SelectBottle)
        {
            m_SelectBottle.GetComponent<Collider2D>().enabled = false;
            m_SelectBottle.DOMoveX(5.3f, 0.6f).SetEase(Ease.InCubic);
        }

        m_SelectBottle = sauce;
    }

    /// <summary>
    /// The dragged object is the sauce bottle, passed to StartDrop through dragTarget.
    /// </summary>
    public void OnSauceHoverBowl(SpriteCollisionTriggerTool tool)
    {
        uiController.HideNextButton(0);
        tool.drag.enabled = false;
        StartCoroutine(StartDrop(tool.drag.dragTarget));
    }
    IEnumerator StartDrop(Transform sauce)
    {
        // Pour point is 1.5 right and 1 above the bowl, keeping the bottle's own z.
        Vector3 pos = bowl.position + new Vector3(1.5f, 1f, 0);
        pos.z = sauce.position.z;
        sauce.DOKill();
        sauce.DOScale(1f, 0.1f);
        yield return sauce.DOMove(pos, 0.6f).SetEase(Ease.InOutSine).WaitForCompletion();
        yield return sauce.DOLocalRotate(new Vector3(0, 0, 60), 0.6f).SetDelay(0.1f).SetEase(Ease.InOutSine).WaitForCompletion();

        // The first child is the stream, grown from scale Y 0 to 0.8 and tinted by index:
        // "sauceBottle_2" gives "2" and sauceColors[1].
        Transform water = sauce.GetChild(0);
        water.gameObject.SetActive(true);
        water.SetLocalScaleY(0);

        string index = sauce.name.GetIndexByString();
        water.GetComponentInChildren<SpriteRenderer>().color = sauceColors[int.Parse(index) - 1];

        // The pour sound runs as looping music and is stopped by path once the stream shrinks
        // back.
        AudioManager.Instance.PlayMusic("Sounds/Pour corn syrup", 1, true);
        yield return water.DOScaleY(0.8f, 0.3f).WaitForCompletion();

        // Same two-layer swap as the jam: "sauce1" grows over 2 s, then after 2.5 s "sauce" takes
        // the texture and the overlay resets.
        Transform bowlSauce = bowl.Find("sauce");
        Transform bowlSauce1 = bowl.Find("sauce1");
        bowlSauce1.GetComponent<DynamicAsset>().url = "Level3/7/sauce" + index + ".png";
        if (bowlSauce1.localScale.x > 0.9f)
        {
            bowlSauce1.DOKill();
            bowlSauce1.localScale = Vector3.zero;
        }
        bowlSauce1.DOScale(1f, 2f);
        yield return new WaitForSeconds(2.5f);
        bowlSauce.GetComponent<DynamicAsset>().url = "Level3/7/sauce" + index + ".png";
        bowlSauce1.localScale = Vector3.zero;
        yield return water.DOScaleY(0f, 0.3f).WaitForCompletion();
        water.gameObject.SetActive(false);
        AudioManager.Instance.StopMusicByPath("Sounds/Pour corn syrup");
        yield return sauce.DOLocalRotate(new Vector3(0, 0, 0), 0.6f).SetDelay(0.1f).SetEase(Ease.InOutSine).WaitForCompletion();

        AudioManager.Instance.PlaySoundEffect("CommVO/Yummy");
        // The bottle returns to its start; the sauce branch skips sugar and mixing and completes
        // half a second later.
        sauce.GetComponent<SpriteDrag>().BackPosition();

        yield return new WaitForSeconds(0.5f);

        Complete();

    }
    #region Ice Sugar
    /// <summary>
    /// Clears spoon and bottle away, centres the bowl at scale 1, then slides in the ice sugar to x
    /// 0 and the griddle to x 1 with both drags off until both have arrived.
    /// </summary>
    IEnumerator EnableIceSugarDrag()
    {
        spoon.enabled = false;
        spoon.transform.DOKill();

        spoon.transform.DOLocalMoveX(5.17f, 0.6f).SetEase(Ease.InCubic);
        yield return m_SelectBottle.DOLocalMoveX(5.28f, 0.6f).SetDelay(0.5f).SetEase(Ease.InCubic).WaitForCompletion();

        yield return bowl.DOLocalMove(new Vector3(0, -0.77f, 0), 0.5f).SetEase(Ease.InOutSine).WaitForCompletion();
        yield return bowl.DOScale(1f, 0.5f).SetEase(Ease.InOutSine).WaitForCompletion();

        iceSugarDrag.transform.gameObject.SetActive(true);
        iceSugarDrag.enabled = false;
        iceSugarDrag.transform.SetLocalPosX(5.5f);
        yield return new WaitForSeconds(0.1f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
        yield return iceSugarDrag.transform.DOLocalMoveX(0f, 0.7f).SetEase(Ease.OutCubic).WaitForCompletion();


        yield return new WaitForEndOfFrame();
        //init griddle
        griddleSpriteDrag.gameObject.SetActive(true);
        griddleSpriteDrag.enabled = false;
        griddleSpriteDrag.transform.SetLocalPosX(5.5f);
        yield return new WaitForSeconds(0.1f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
        yield return griddleSpriteDrag.transform.DOLocalMoveX(1f, 0.7f).SetEase(Ease.OutCubic).WaitForCompletion();

        iceSugarDrag.enabled = true;
        iceSugarDrag.transform.DOScale(1.1f, 0.8f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        gameController.ShowDragTip(new Vector3[] { iceSugarDrag.transform.position, griddleSpriteDrag.transform.position }, 1.5f);
    }
    public void OnIceSuagarHover(SpriteCollisionTriggerTool tool)
    {
        tool.drag.enabled = false;
        StartCoroutine(StartDropSugar());

    }
    /// <summary>
    /// The ice sugar moves near the griddle, tilts 64 degrees and streams particles for 2.5 s while
    /// the griddle's "Griddle" sugar grows from 0 to 1 after a 0.5 s delay.
    /// </summary>
    IEnumerator StartDropSugar()
    {
        Vector3 targetPos = griddleSpriteDrag.transform.position;
        targetPos += new Vector3(1f, 1.8f, -1f);
        yield return iceSugarDrag.transform.DOLocalMove(targetPos, 0.5f).SetEase(Ease.InOutSine).WaitForCompletion();

        yield return iceSugarDrag.transform.DOLocalRotate(new Vector3(0, 0, 64), 0.5f).SetEase(Ease.InOutSine).WaitForCompletion();

        iceSugarDrag.GetComponentInChildren<ParticleSystem>().Play();

        AudioManager.Instance.PlaySoundEffect("Sounds/Pour corn kernal");

        Transform griddle = griddleSpriteDrag.transform.Find("Griddle");
        griddle.gameObject.SetActive(true);
        griddle.localScale = Vector3.zero;
        griddle.DOScale(1f, 2f).SetDelay(0.5f);
        yield return new WaitForSeconds(2.5f);
        iceSugarDrag.GetComponentInChildren<ParticleSystem>().Stop();

        AudioManager.Instance.PlaySoundEffect("Sounds/Kids Laughing 2");

        yield return iceSugarDrag.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.5f).SetEase(Ease.InOutSine).WaitForCompletion();

        yield return iceSugarDrag.transform.DOLocalMoveX(5.8f, 0.5f).SetEase(Ease.InOutSine).WaitForCompletion();

        // The ice sugar is hidden before the griddle drag begins, so only the griddle can be
        // dragged.
        iceSugarDrag.gameObject.SetActive(false);

        EnabelGriddleDrag();

    }

    void EnabelGriddleDrag()
    {

        // The tip follows the griddle path back and forth.
        gameController.ShowDragTip(griddlePath.worldPath, 1, LoopType.Yoyo);//提示路径

        griddleSpriteDrag.enabled = true;
        griddleSpriteDrag.GetComponent<Collider2D>().enabled = true;
        // Ending a drag stops the particle; the next drag-move call restarts it.
        griddleSpriteDrag.OnEndDragAction += delegate (SpriteDrag obj)
        {
            obj.GetComponentInChildren<ParticleSystem>().Stop();
        };

        // The bowl's sugar layer starts at zero scale and is grown by OnGriddleSpriteDragMove.
        Transform bowlSugar = bowl.transform.Find("bowlSugar");
        bowlSugar.GetComponent<DynamicAsset>().url = "Level3/7/bowl_sugar1.png";
        bowlSugar.gameObject.SetActive(true);
        bowlSugar.localScale = Vector3.zero;
        uiController.proBar.Show();
    }
    //Greddle drah with particle
    public void OnGriddleSpriteDragMove(SpriteDragTool tool)
    {
        Transform sugarPan = griddleSpriteDrag.transform.Find("Griddle");
        Transform bowlSugar = bowl.transform.Find("bowlSugar");
        ParticleSystem particle = tool.GetComponentInChildren<ParticleSystem>();

        if (!particle.isPlaying) tool.GetComponentInChildren<ParticleSystem>().Play();

        m_particleBowlPro += 0.0015f;
        if (m_particleBowlPro < 0.99f)
        {
            uiController.proBar.SetProgress(m_particleBowlPro);
            bowlSugar.transform.localScale = new Vector3(m_particleBowlPro, m_particleBowlPro, 1); //增大
            sugarPan.transform.localScale = new Vector3(1 - m_particleBowlPro, 1 - m_particleBowlPro, 1);//變小
        }
        else//ok
        {
            // Only the first call past 0.99 snaps the scales to full and empty and sends the
            // griddle away.
            m_particleBowTime++;
            if (m_particleBowTime == 1)
            {
                griddleSpriteDrag.GetComponent<SpriteDragTool>().enabled = false;
                GameManager.PlayRandomSound(new string[] { "CommVO/Great", "CommVO/Nice", "Sounds/Kids Laughing 2", "Sounds/Kids Laughing 3", "Sounds/Oh yeah", "Sounds/Yo Ho", "Sounds/Uh-huh", "Sounds/Ah ha", "CommVO/Fabulous", "CommVO/Good" }, 0f);
                particle.Stop();

                sugarPan.transform.localScale = Vector3.zero;//变小
                bowlSugar.transform.localScale = Vector3.one; //增大
                griddleSpriteDrag.enabled = false;
                uiController.proBar.Hide();
                // The griddle lifts 2 units, then after 0.2 s slides to x 6.5; only then is it
                // hidden and mixing begins.
                Sequence s = DOTween.Sequence();
                s.Append(griddleSpriteDrag.transform.DOLocalMoveY(2f, 0.4f).SetEase(Ease.InCubic));
                s.Append(griddleSpriteDrag.transform.DOLocalMoveX(6.5f, 0.6f).SetDelay(0.2f).SetEase(Ease.InCubic));

                s.AppendCallback(() =>
                {
                    griddleSpriteDrag.gameObject.SetActive(false);

                    StartCoroutine(EnableMixTool());
                });
                s.Play();
            }

        }

    }

    /// <summary>
    /// Slides the mix tool in at z -2 and sets z -0.9 once it stops; begin and end of drag swap the
    /// spoon sprite.
    /// </summary>
    IEnumerator EnableMixTool()
    {

        mixTool.enabled = false;
        mixTool.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.1f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
        mixTool.transform.SetLocalPosZ(-2f);
        yield return mixTool.transform.DOLocalMoveX(0.4f, 0.7f).SetEase(Ease.OutCubic).WaitForCompletion();
        mixTool.transform.SetLocalPosZ(-0.9f);

        uiController.proBar.Show();
        mixTool.enabled = true;
        gameController.mixTip.gameObject.SetActive(true);
        mixTool.OnBeginDragAction += delegate (SpriteDrag obj)
        {
            mixTool.GetComponent<DynamicAsset>().url = "Level1/3/spoon1_1.png";
        };
        mixTool.OnEndDragAction += delegate (SpriteDrag obj)
        {
            mixTool.GetComponent<DynamicAsset>().url = "Level1/3/spoon1.png";
        };

        for (int i = 0; i < mixs.Length; i++)
        {
            // Layer i loads "(i + 2).png" from the chosen bottle's folder, so mixs[0] gets 2.png
            // and mixs[1] 3.png.
            mixs[i].GetComponent<DynamicAsset>().url = "Level3/7/" + m_selecteBottleName + "/" + (i + 2) + ".png";
        }

    }
    /// <summary>
    /// The bar shows the value from before this call's step. Bowl sprites fade to alpha 1 -
    /// progress, and the mix layers cross-fade over thirds of 0.333.
    /// </summary>
    public void OnMixToolHover()
    {
        uiController.proBar.SetProgress(m_MixPro);

        m_MixPro += 0.0015f;
        if (m_MixPro >= 0.99f)
        {
            // The finish runs once: mixs[1] is hidden, mixs[2] scale reset to undo flipping, bowl
            // sprites hidden, then the tool lifts, leaves and Complete is called.
            m_mixTime++;
            if (m_mixTime == 1)
            {
                GameManager.PlayRandomSound(new string[] { "CommVO/Great", "CommVO/Nice", "Sounds/Kids Laughing 2", "Sounds/Kids Laughing 3", "Sounds/Oh yeah", "Sounds/Yo Ho", "Sounds/Uh-huh", "Sounds/Ah ha", "CommVO/Fabulous", "CommVO/Good" }, 0f);

                AudioManager.Instance.PlaySoundEffect("Sounds/Ding");
                mixTool.GetComponent<SpriteDragTool>().enabled = false;

                mixs[1].gameObject.SetActive(false);

                mixs[2].transform.localScale = Vector3.one;

                uiController.proBar.Hide();
                mixTool.enabled = false;
                mixTool.GetComponent<DynamicAsset>().url = "Level1/3/spoon1.png";
                foreach (SpriteRenderer sr in bowlAllSprites)
                {
                    // Null entries are skipped here.
                    if (sr)
                        sr.gameObject.SetActive(false);
                }

                Sequence s = DOTween.Sequence();
                s.Append(mixTool.dragTarget.DOLocalMoveY(mixTool.dragTarget.localPosition.y + 1.5f, 0.75f).SetEase(Ease.OutCubic));
                s.Append(mixTool.dragTarget.DOLocalMoveX(7f, 0.75f).SetEase(Ease.InBack));
                s.AppendCallback(Complete);
                s.Play();
            }


        }
        else
        {
            // All bowl sprites take the first sprite's colour with the faded alpha.
            Color bowlSpriteColor = bowlAllSprites[0].color;
            bowlSpriteColor.a = 1f - m_MixPro;
            foreach (SpriteRenderer sr in bowlAllSprites)
            {
                sr.color = bowlSpriteColor;
            }
            float allTime = 0.333f;
            // Above 0.666 mixs[2] fades in and mixs[1] out; at 0.8 pro is (0.8 - 0.666) / 0.333 ≈
            // 0.40.
            if (m_MixPro > allTime * 2)
            {
                mixs[2].gameObject.SetActive(true);
                float pro = (m_MixPro - allTime * 2) / allTime;
                mixs[2].color = new Color(1f, 1f, 1f, pro);
                mixs[0].gameObject.SetActive(false);
                mixs[1].color = new Color(1f, 1f, 1f, 1f - pro);
                // The active layer is mirrored horizontally on every fifth frame.
                if (Time.frameCount % 5 == 0)
                    mixs[2].transform.SetLocalScaleX(-1f * mixs[2].transform.localScale.x);
            }
            else if (m_MixPro > allTime)
            {
                mixs[1].gameObject.SetActive(true);
                float pro = (m_MixPro - allTime) / allTime;
                mixs[1].color = new Color(1f, 1f, 1f, pro);
                mixs[0].color = new Color(1f, 1f, 1f, 1f - pro);
                if (Time.frameCount % 5 == 0)
                    mixs[1].transform.SetLocalScaleX(-1f * mixs[1].transform.localScale.x);
            }
            else if (m_MixPro > 0.001)
            {
                mixs[0].gameObject.SetActive(true);
                float pro = (m_MixPro) / allTime;
                mixs[0].color = new Color(1f, 1f, 1f, pro);
                if (Time.frameCount % 5 == 0)
                    mixs[0].transform.SetLocalScaleX(-1f * mixs[0].transform.localScale.x);
            }

        }

    }
    #endregion



}
