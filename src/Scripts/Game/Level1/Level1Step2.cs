/*
 * Runs one level step as a fixed chain of drag-and-pour stages: butter, eggs, milk, vanilla,
 * sugar, and finally a bowl carried over from step 1. Each stage has an enable method that turns
 * on one draggable, shows a drag hint along its path and starts a pulse. Each stage also has a
 * public hover handler that takes a SpriteCollisionTriggerTool, locks the item, tweens it over the
 * bowl and starts a coroutine. That coroutine plays the pour and then enables the next stage, so
 * order is kept only by which drags are switched on. The chain ends in Complete, which shows the
 * next button and invokes onComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Level1Step2 : BaseStep {
    
    /// <summary>
    /// Optional; Complete tests it with Unity's object-to-bool check, so an unassigned particle is
    /// simply skipped.
    /// </summary>
    [Space]
    public ParticleSystem completeParticle;

    /// <summary>
    /// Init parks this at x = 7 and Show slides it to x = -0.17, where every pour lands.
    /// </summary>
    public Transform bowl;

    [Header("Butter")]
    public Transform buterPlate;
    public ParticleSystem butterParticle;
    /// <summary>
    /// Starts at zero scale from Init and grows during DumpButter, so the butter appears to fill
    /// in.
    /// </summary>
    public Transform bowlButter;
    public SpriteDrag butterDrager;
    public PathCollect butterPath;

    [Header("egg")]
    public Transform eggPlate;
    public SpriteDrag[] eggs;
    /// <summary>
    /// Shown in the order eggs finish breaking, indexed by m_EggTime, not by which egg was dragged.
    /// </summary>
    public GameObject[] bowlEggs;
    public PathCollect eggPath;
    /// <summary>
    /// Counts eggs that finished PlayEggAnim; EnableEgg resets it and the value 2 moves the step
    /// on.
    /// </summary>
    private int m_EggTime;

    [Header("Milk")]
    public SpriteDrag milk;
    public PathCollect milkPath;
    public SpriteRenderer bowlMilk;

    [Header("Vanilla")]
    public SpriteDrag vanilla;
    /// <summary>
    /// Its worldPath is also reused for the drag hint of the step 1 bowl in EnableBow1.
    /// </summary>
    public PathCollect vanillaPah;
    public SpriteRenderer bowlVanilla;

    [Header("Sugar")]
    public SpriteDrag sugar;
    public PathCollect sugarPath;
    private Vector3[] m_SugarPath;
    public SpriteRenderer bowlSugar;

    [Header("Step1 Bowl")]
    public Transform step1Bowl;
    /// <summary>
    /// Reset to zero scale in EnableBow1 and grown while step1Bowl pours.
    /// </summary>
    public Transform bowlMix;

    /// <summary>
    /// Places the bowl and both plates off to the right and disables every early drag, so nothing
    /// can be grabbed before Show's slide-in finishes; readiness is reported through
    /// DynamicAsset.Init with the child assets.
    /// </summary>
    public override void Init(Action onInited) {
        bowl.localPosition = new Vector3(7f, -.31f);
        // Only X is tweened later, so the Y and Z set here are the final resting values of both
        // plates.
        buterPlate.localPosition = new Vector3(5.64f, 2.83f, -2f);
        eggPlate.localPosition = new Vector3(5.64f, 2.83f, -2f);
        butterDrager.enabled = false;
        bowlButter.localScale = Vector3.zero;
        foreach (var t in eggs) {
            t.enabled = false;
        }

        DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);
    }

    public override void Show() {
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1);
        bowl.DOLocalMoveX(-.17f, .7f).SetEase(Ease.OutCubic);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 0.5f);
        buterPlate.DOLocalMoveX(-1.57f, .7f).SetDelay(.5f).SetEase(Ease.OutCubic);
        // Staggered slide-in: bowl from 0 s, butter plate from 0.5 s, egg plate from 0.7 s ending
        // at 1.4 s; only then does EnableButter run.
        eggPlate.DOLocalMoveX(1.57f, .7f).SetDelay(.7f).SetEase(Ease.OutCubic).OnComplete(EnableButter);
    }

    public override void Complete()
    {
        if (completeParticle)
        {
            completeParticle.Play();
        }
        uiController.ShowNextButton();
        onComplete?.Invoke();
    }

    public override void Clear(Action onCleared)
    {
        base.Clear(onCleared);
        // Starts after a 0.7 s delay and lasts 0.5 s, so onCleared fires about 1.2 s after Clear
        // is called.
        step1Bowl.DOLocalMoveX(8f, .5f).SetDelay(.7f).SetEase(Ease.InCubic).OnComplete(() =>
        {
            onCleared?.Invoke();
        });
    }

    private void EnableButter() {
        // The hint follows butterPath; the same dragTip is handed to the trigger tool below so it
        // can manage the hint.
        gameController.ShowDragTip(butterPath.worldPath, 1.5f);
        butterDrager.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
        butterDrager.enabled = true;
        butterDrager.GetComponent<Collider2D>().enabled = true;
        butterDrager.transform.localScale = Vector3.one;
        // Endless yoyo pulse between the current scale and 1.1 to show the item is draggable.
        butterDrager.dragTarget.transform.DOScale(1.1f, .7f).SetLoops(-1, LoopType.Yoyo);
    }

    public void OnButterHover(SpriteCollisionTriggerTool tool) {
        // Drag and collider are both switched off first so the trigger cannot fire again while the
        // butter is being animated.
        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        // The butter snaps to the particle emitter so the falling butter lines up with the
        // particle effect.
        var pos = butterParticle.transform.position;
        butterDrager.dragTarget.DOMove(pos, .3f).OnComplete(() => {
            StartCoroutine(DumpButter());
        });
    }

    /// <summary>
    /// Empties the plate in three steps: children 0, 1 and 2 hide at 0.6, 1.2 and 1.8 s, while the
    /// bowl's butter grows from 1 s to 2 s.
    /// </summary>
    IEnumerator DumpButter() {
        bowlButter.gameObject.SetActive(true);
        butterParticle.Play();
        bowlButter.DOScale(1f, 1f).SetDelay(1f);
        yield return new WaitForSeconds(.6f);
        AudioManager.Instance.PlayMusic("Sounds/Pour corn syrup", 1);
        butterDrager.dragTarget.GetChild(0).gameObject.SetActive(false);
        yield return new WaitForSeconds(.6f);
        butterDrager.dragTarget.GetChild(1).gameObject.SetActive(false);
        butterParticle.Stop();
        AudioManager.Instance.StopMusicByPath("Sounds/Pour corn syrup");
        yield return new WaitForSeconds(.6f);
        butterDrager.dragTarget.GetChild(2).gameObject.SetActive(false);
        AudioManager.Instance.PlaySoundEffect("CommVO/Fabulous", 1);
        // Invoke looks the method up by its string name, so renaming EnableEgg stops the chain
        // with no compile error.
        Invoke("EnableEgg", .5f);
    }

    void EnableEgg() {
        m_EggTime = 0;
        gameController.ShowDragTip(eggPath.worldPath, 1.5f);
        // All eggs become draggable at once; either one may be dropped first.
        foreach (var t in eggs) {
            t.enabled = true;
            t.GetComponent<Collider2D>().enabled = true;
            t.transform.localScale = Vector3.one;
            t.dragTarget.transform.DOScale(1.05f, .7f).SetLoops(-1, LoopType.Yoyo);
            t.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
        }
    }

    public void OnEggHover(SpriteCollisionTriggerTool tool) {
        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        // Offset from the first collider hit, e.g. a collider at (0, 0) gives (-1.6, -2, -0.4);
        // the value is applied as a local position through DOLocalMove.
        var pos = tool.cols[0].transform.position;
        pos.x -= 1.6f;
        pos.y -= 2f;
        pos.z = -.4f;
        tool.drag.dragTarget.DOLocalMove(pos, .4f).OnComplete(() =>
        {
            StartCoroutine(PlayEggAnim(tool.drag.dragTarget.GetComponent<DynamicAsset>()));
        });
    }

    /// <summary>
    /// Swaps the egg sprite through three cracked frames 0.2 s apart, then after 0.8 s in all
    /// reveals the next bowl egg and hides the dragged one.
    /// </summary>
    private IEnumerator PlayEggAnim(DynamicAsset egg)
    {
        yield return new WaitForSeconds(.2f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Egg break", 1);
        egg.url = "Level1/1_2/egg2.png";
        yield return new WaitForSeconds(.2f);
        egg.url = "Level1/1_2/egg3.png";
        yield return new WaitForSeconds(.2f);
        egg.url = "Level1/1_2/egg4.png";
        yield return new WaitForSeconds(.2f);
        bowlEggs[m_EggTime].SetActive(true);
        egg.gameObject.SetActive(false);
        // When two eggs overlap, each coroutine takes the slot current at its own finish, so the
        // slots fill in completion order.
        m_EggTime++;
        // An equality test, so only the second finished egg starts the next group; later eggs
        // would not restart it.
        if (m_EggTime == 2)
        {
            AudioManager.Instance.PlaySoundEffect("CommVO/Nice", 1);
            StartCoroutine(ShowNextGroupTool());
        }
    }

    private IEnumerator ShowNextGroupTool()
    {
        yield return new WaitForSeconds(.25f);
        eggPlate.DOLocalMoveX(6f, .6f).SetEase(Ease.InCubic);
        // Waits on the butter plate, which ends last (0.2 s delay plus 0.6 s), before both plates
        // are deactivated.
        yield return buterPlate.DOLocalMoveX(6f, .6f).SetDelay(.2f).SetEase(Ease.InCubic).WaitForCompletion();
        eggPlate.gameObject.SetActive(false);
        buterPlate.gameObject.SetActive(false);
        yield return new WaitForSeconds(.1f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1);
        // Each tool is activated with its drag disabled so it cannot be grabbed while sliding in.
        milk.enabled = false;
        milk.gameObject.SetActive(true);
        milk.transform.DOLocalMoveX(-1.89f, .7f).SetEase(Ease.OutCubic);
        yield return new WaitForSeconds(.2f);
        vanilla.enabled = false;
        vanilla.gameObject.SetActive(true);
        vanilla.transform.DOLocalMoveX(0, .7f).SetEase(Ease.OutCubic);
        yield return new WaitForSeconds(.2f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1);
        sugar.enabled = false;
        sugar.gameObject.SetActive(true);
        sugar.transform.DOLocalMoveX(1.95f, .7f).SetEase(Ease.OutCubic);
        yield return new WaitForSeconds(.2f);
        // Called about 0.6 s after the first tool starts moving, while sugar is still sliding in.
        EnableMilk();
    }

    private void EnableMilk() {
        // Transparent and at zero scale, so MilkDrop can fade and grow the milk in.
        bowlMilk.color = new Color(1, 1, 1, 0);
        bowlMilk.transform.localScale = Vector3.zero;
        milk.enabled = true;
        gameController.ShowDragTip(milkPath.worldPath, 1.5f);
        milk.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
        milk.enabled = true;
        milk.GetComponent<Collider2D>().enabled = true;
        milk.transform.localScale = Vector3.one;
        milk.dragTarget.transform.DOScale(1.05f, .7f).SetLoops(-1, LoopType.Yoyo);
    }

    public void OnMilkHover(SpriteCollisionTriggerTool tool) {
        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        // Pour position is the collider plus (1, 1.5), keeping the carton's own depth; e.g. (0, 0,
        // z) becomes (1, 1.5, z). After the move the carton tilts to 60°.
        Vector3 pos = tool.cols[0].transform.position;
        pos.x++;
        pos.y += 1.5f;
        pos.z = tool.drag.dragTarget.position.z;
        tool.drag.dragTarget.DOMove(pos, .4f).OnComplete(() => {
            tool.drag.dragTarget.DOLocalRotate(new Vector3(0, 0, 60), .5f).SetDelay(.1f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                StartCoroutine(MilkDrop());
            });
        });
    }
    
    /// <summary>
    /// Grows the stream (child 0) over 0.5 s while the bowl's milk fades and scales in from 0.5 s
    /// to 2 s. After 2.5 s it shrinks the stream, stops the sound and rotates back, then
    /// BackPosition returns the carton to its drag start.
    /// </summary>
    IEnumerator MilkDrop() {
        bowlMilk.gameObject.SetActive(true);
        yield return new WaitForSeconds(.1f);
        var drop = milk.dragTarget.GetChild(0);
        drop.gameObject.SetActive(true);
        drop.localScale = Vector3.zero;
        bowlMilk.transform.DOScale(1f, 1.5f).SetDelay(.5f);
        bowlMilk.DOFade(1f, 1.5f).SetDelay(.5f);
        drop.DOScale(1f, .5f);
        AudioManager.Instance.PlayMusic("Sounds/Pouring juice", 1);
        yield return new WaitForSeconds(2.5f);
        yield return drop.DOScale(0f, .5f).WaitForCompletion();
        AudioManager.Instance.StopMusicByPath("Sounds/Pouring juice");
        yield return milk.dragTarget.DOLocalRotate(Vector3.zero, .5f).SetEase(Ease.InCubic).WaitForCompletion();
        milk.enabled = true;
        milk.BackPosition();
        // String-based Invoke again; EnableVanilla must keep this exact name.
        Invoke("EnableVanilla", .5f);
        AudioManager.Instance.PlaySoundEffect("CommVO/Yummy", 1);
    }

    private void EnableVanilla() {
        vanilla.enabled = true;
        vanilla.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
        // Same hidden start as the milk, so VanillaDrop can fade it in.
        bowlVanilla.color = new Color(1, 1, 1, 0);
        bowlVanilla.transform.localScale = Vector3.zero;
        gameController.ShowDragTip(vanillaPah.worldPath, 1.5f);
        vanilla.enabled = true;
        vanilla.GetComponent<Collider2D>().enabled = true;
        vanilla.transform.localScale = Vector3.one;
        vanilla.dragTarget.transform.DOScale(1.05f, .7f).SetLoops(-1, LoopType.Yoyo);
    }

    public void OnVanillaHover(SpriteCollisionTriggerTool tool) {
        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        // Same (1, 1.5) offset as the milk, but applied with DOLocalMove.
        Vector3 pos = tool.cols[0].transform.position;
        pos.x++;
        pos.y += 1.5f;
        pos.z = tool.drag.dragTarget.position.z;
        tool.drag.dragTarget.DOLocalMove(pos, .4f).OnComplete(() => {
            tool.drag.dragTarget.DOLocalRotate(new Vector3(0, 0, 60), .5f).SetDelay(.1f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                StartCoroutine(VanillaDrop());
            });
        });
    }
    
    /// <summary>
    /// Plays three drips from one drop object. Each grows over 0.25 s and starts a 1.5-unit fall
    /// over 0.9 s after a 0.1 s delay. The first two are cut off after 0.5 s, with only 0.4 s of
    /// the fall done. The third gets 1 s, enough for the full 0.1 s + 0.9 s fall.
    /// </summary>
    IEnumerator VanillaDrop() {
        bowlVanilla.gameObject.SetActive(true);
        yield return new WaitForSeconds(.1f);
        var drop = vanilla.dragTarget.GetChild(0);
        drop.gameObject.SetActive(true);
        drop.localScale = Vector3.zero;
        bowlVanilla.transform.DOScale(1f, 1.5f).SetDelay(.5f);
        bowlVanilla.DOFade(1f, 1.5f).SetDelay(.5f);
        drop.DOScale(1f, .25f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Water drop", 1, 0.8f);
        var y = drop.position.y;
        drop.DOMoveY(y - 1.5f, .9f).SetDelay(.1f);
        yield return new WaitForSeconds(.5f);
        // Kills both the scale and move tweens on the drop, so the restarted drip is not pulled by
        // the old fall.
        drop.DOKill();
        drop.localScale = Vector3.zero;
        // Resets to the starting height y saved above so each drip falls from the same spot.
        drop.position = new Vector3(drop.position.x, y, drop.position.z);
        drop.DOScale(1f, .25f);
        drop.DOMoveY(y - 1.5f, .9f).SetDelay(.1f);
        yield return new WaitForSeconds(.5f);
        drop.DOKill();
        drop.localScale = Vector3.zero;
        drop.position = new Vector3(drop.position.x, y, drop.position.z);
        drop.DOScale(1f, .25f);
        drop.DOMoveY(y - 1.5f, .9f).SetDelay(.1f);
        yield return new WaitForSeconds(1f);
        drop.DOKill();
        drop.localScale = Vector3.zero;
        yield return new WaitForSeconds(.4f);
        yield return vanilla.dragTarget.DOLocalRotate(Vector3.zero, .5f).SetEase(Ease.InCubic).WaitForCompletion();
        vanilla.enabled = true;
        vanilla.BackPosition();
        // Name string must match EnableSugar.
        Invoke("EnableSugar", 0.5f);
        AudioManager.Instance.PlaySoundEffect("CommVO/Delicious", 1);

    }

    private void EnableSugar() {
        sugar.enabled = true;
        sugar.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
        // Hidden start for the bowl's sugar, revealed by DropSugar.
        bowlSugar.color = new Color(1, 1, 1, 0);
        bowlSugar.transform.localScale = Vector3.zero;
        gameController.ShowDragTip(sugarPath.worldPath, 1.5f);
        sugar.enabled = true;
        sugar.GetComponent<Collider2D>().enabled = true;
        sugar.transform.localScale = Vector3.one;
        sugar.dragTarget.transform.DOScale(1.05f, .7f).SetLoops(-1, LoopType.Yoyo);
    }

    public void OnSugarHover(SpriteCollisionTriggerTool tool) {
        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        // Offset (1.3, 1.5) and a steeper 80° tilt than milk and vanilla.
        Vector3 pos = tool.cols[0].transform.position;
        pos.x += 1.3f;
        pos.y += 1.5f;
        pos.z = tool.drag.dragTarget.position.z;
        tool.drag.dragTarget.DOLocalMove(pos, .4f).OnComplete(() => {
            tool.drag.dragTarget.DOLocalRotate(new Vector3(0, 0, 80), .5f).SetDelay(.1f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                StartCoroutine(DropSugar());
            });
        });
    }

    /// <summary>
    /// Swaps the sugar sprite to its pouring frame and plays its child particle for 2.5 s while the
    /// bowl's sugar fades in. It then rotates back and restores the first frame. Finally it slides
    /// all three tools out and waits on the milk, which ends last at 1.0 s, before starting the
    /// step 1 bowl.
    /// </summary>
    IEnumerator DropSugar() {
        var da = sugar.GetComponent<DynamicAsset>();
        da.url = "Level1/1_2/sugar2.png";
        var particle = sugar.GetComponentInChildren<ParticleSystem>();
        particle.Play();
        AudioManager.Instance.PlaySoundEffect("Sounds/Pour Cereal", 1);
        bowlSugar.gameObject.SetActive(true);
        bowlSugar.DOFade(1f, 2f);
        bowlSugar.transform.DOScale(1f, 2f).SetDelay(.5f);
        yield return new WaitForSeconds(2.5f);
        particle.Stop();
        yield return new WaitForSeconds(.5f);
        yield return sugar.dragTarget.DOLocalRotate(new Vector3(0, 0, 0), .5f).WaitForCompletion();
        da.url = "Level1/1_2/sugar1.png";
        sugar.enabled = true;
        sugar.BackPosition();
        AudioManager.Instance.PlaySoundEffect("Sounds/Emmmmm~~~ I know what I want", 1);
        yield return new WaitForSeconds(.5f);
        sugar.transform.DOLocalMoveX(6f, .6f).SetEase(Ease.InCubic);
        vanilla.transform.DOLocalMoveX(6f, .6f).SetDelay(.2f).SetEase(Ease.InCubic);
        yield return milk.transform.DOLocalMoveX(6f, .6f).SetDelay(.4f).SetEase(Ease.InCubic).WaitForCompletion();
        sugar.gameObject.SetActive(false);
        vanilla.gameObject.SetActive(false);
        milk.gameObject.SetActive(false);
        StartCoroutine(EnableBow1());
    }

    private IEnumerator EnableBow1()
    {
        bowlMix.localScale = Vector3.zero;
        step1Bowl.gameObject.SetActive(true);
        // The tips must be set before the drag turns on so the trigger tool has the hint
        // available.
        step1Bowl.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
        var drager = step1Bowl.GetComponent<SpriteDrag>();
        // Drag and collider stay off during the 0.7 s slide-in so the bowl cannot be grabbed
        // mid-tween.
        drager.enabled = false;
        step1Bowl.GetComponent<Collider2D>().enabled = false;
        yield return new WaitForSeconds(.1f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1);
        yield return step1Bowl.DOLocalMoveX(-0f, .7f).SetEase(Ease.OutCubic).WaitForCompletion();
        drager.enabled = true;
        step1Bowl.GetComponent<Collider2D>().enabled = true;
        // Pulse target is relative to step1Bowl's own scale, e.g. a scale of 0.8 pulses to 0.84,
        // instead of a fixed size.
        drager.dragTarget.transform.DOScale(drager.transform.localScale * 1.05f, .7f).SetLoops(-1, LoopType.Yoyo);
        gameController.ShowDragTip(vanillaPah.worldPath, 1.5f);
    }
    public void OnStep1BowlHover(SpriteCollisionTriggerTool tool)
    {
        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        // Offset (1.3, 2) from the collider, then a 60° tilt before pouring.
        Vector3 pos = tool.cols[0].transform.position;
        pos.x += 1.3f;
        pos.y += 2f;
        pos.z = tool.drag.dragTarget.position.z;
        tool.drag.dragTarget.DOLocalMove(pos, .4f).OnComplete(() =>
        {
            tool.drag.dragTarget.DOLocalRotate(new Vector3(0, 0, 60), .5f).SetDelay(.1f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                StartCoroutine(Step1BowlDrop());
            });
        });
    }

    /// <summary>
    /// Over the same 2.5 s, bowlMix grows from zero while the child Mix3 shrinks to nothing and
    /// sinks 1 unit, so the mix appears to move between bowls. Then the bowl is rotated back,
    /// returned to its start, and Complete runs 0.5 s later.
    /// </summary>
    private IEnumerator Step1BowlDrop()
    {
        bowlMix.gameObject.SetActive(true);
        var particle = step1Bowl.GetComponentInChildren<ParticleSystem>();
        particle.Play();
        AudioManager.Instance.PlayMusic("Sounds/Pour Cereal", 1);
        yield return new WaitForSeconds(.2f);
        bowlMix.DOScale(1f, 2.5f);
        // Found by child name, so the child under step1Bowl must keep the name Mix3.
        var mix = step1Bowl.Find("Mix3");
        mix.DOLocalMoveY(mix.transform.localPosition.y - 1, 2.5f);
        yield return mix.DOScale(0f, 2.5f).WaitForCompletion();
        particle.Stop();
        AudioManager.Instance.StopMusicByPath("Sounds/Pour Cereal");
        yield return new WaitForSeconds(.2f);
        yield return step1Bowl.DOLocalRotate(Vector3.zero, .4f).WaitForCompletion();
        var sd = step1Bowl.GetComponent<SpriteDrag>();
        sd.enabled = true;
        sd.BackPosition();
        AudioManager.Instance.PlaySoundEffect("CommVO/Good job", 1);

        yield return new WaitForSeconds(.5f);
        Complete();
    }
}
