/*
 * Runs a baking step as a fixed chain of drag-and-pour stages. The bowl slides in, yeast is poured
 * twice, salt is shaken once, then butter and two eggs are added, then milk, vanilla and sugar,
 * and finally Complete runs. Each stage's Enable method turns on one SpriteDrag and shows a drag
 * tip toward the bowl. The matching public hover handler receives a SpriteCollisionTriggerTool,
 * disables the drag, tweens the tool over the bowl and starts a coroutine that animates the pour
 * and reveals the bowl sprite. That coroutine or a tween callback then schedules the next Enable
 * method, so each stage is reached only from the end of the previous one. The counters
 * m_yeastTime, m_saltTime and m_EggTime hold progress across repeated pours.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class Level3Step1 : BaseStep
{
	[Space]
	public ParticleSystem completeParticle;
	public Transform bowl;

	[Header("Yeast")]
	public SpriteDrag yeastSpriteDrager;
	public SpriteRenderer bowlYeast;
	/// <summary>
	/// Number of finished yeast pours. It stays 0 until the first DumpYeast ends, and it drives
	/// both the handler-subscription guard and the fade target.
	/// </summary>
	int m_yeastTime;

	[Header("Salt")]
	public SpriteDrag saltSpriteDrager;
    public SpriteRenderer bowlSalt;
    /// <summary>
    /// Number of finished salt shakes; only the first one advances the step.
    /// </summary>
    int m_saltTime;

    [Header("Butter")]
    public Transform buterPlate;
    public ParticleSystem butterParticle;
    public Transform bowlButter;
    public SpriteDrag butterDrager;

    [Header("egg")]
    public Transform eggPlate;
    public SpriteDrag[] eggs;
    public GameObject[] bowlEggs;
    /// <summary>
    /// Number of eggs already cracked. It is also the index of the next bowlEggs entry to show, and
    /// EnableEgg resets it to 0.
    /// </summary>
    int m_EggTime;

    [Header("Milk")]
    public SpriteDrag milk;
    public SpriteRenderer bowlMilk;

    [Header("Vanilla")]
    public SpriteDrag vanilla;
    public SpriteRenderer bowlVanilla;

    [Header("Sugar")]
    public SpriteDrag sugar;
    public SpriteRenderer bowlSugar;

	/// <summary>
	/// The callback runs before the bowl is placed at x = 7, the position Show later tweens it
	/// from. The yeast sprite starts fully transparent so that DumpYeast can fade it in.
	/// </summary>
	public override void Init(System.Action onInited)
	{
		if (onInited != null)
		{
			onInited();
		}
		bowl.SetPosX(7);
		bowlYeast.color = new Color(1,1,1,0);
	}

	public override void Show()
	{
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1f, 0.1f);
		// Both drags are disabled while they slide in. The salt slide is delayed 0.2s, so it
		// finishes last, at about 0.9s after the bowl, and its completion starts the first yeast
		// drag.
		bowl.DOLocalMoveX(0, 0.7f).SetEase(Ease.OutCubic).SetDelay(0.1f).OnComplete(() =>
		{
			yeastSpriteDrager.enabled = false;
			saltSpriteDrager.enabled = false;
            AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1f, 0f);
			yeastSpriteDrager.transform.DOLocalMoveX(-1.18f, 0.7f).SetEase(Ease.OutCubic);
			saltSpriteDrager.transform.DOLocalMoveX(1.46f, 0.7f).SetEase(Ease.OutCubic).SetDelay(0.2f).OnComplete(()=> 
			{
				EnableYeastDrag();
			});
		});
	}

	public override void Complete()
	{
		// The particle is optional and is skipped when unassigned. onComplete is likewise
		// null-checked before it is called.
		if(completeParticle)
		{
			completeParticle.Play();
		}
		uiController.ShowNextButton(2f);
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// onCleared is invoked without a null check after the base call, so callers must pass a
	/// non-null action.
	/// </summary>
	public override void Clear(System.Action onCleared)
	{
		base.Clear(onCleared);
		onCleared();
	}

	/// <summary>
	/// This runs twice, once from Show and once after the first pour. The tip and the pulsing scale
	/// are restarted on each call.
	/// </summary>
	private void EnableYeastDrag()
	{
		gameController.ShowDragTip(new Vector3[] { yeastSpriteDrager.transform.position, bowl.position }, 1.5f, LoopType.Restart);
		yeastSpriteDrager.enabled = true;
		yeastSpriteDrager.GetComponent<Collider2D>().enabled = true;
		yeastSpriteDrager.dragTarget.transform.DOScale(1.1f, 0.7f).SetLoops(-1,LoopType.Yoyo);

		// The drag handlers are added only on the first call, while no pour has finished, so the
		// second call does not subscribe them twice.
		if (m_yeastTime > 0)
			return;

		yeastSpriteDrager.OnPrevBeginDragAction += (drag) =>
		{
			// Stops the pulse tween and resets the scale so a grab starts at the normal size. It
			// also re-shows child 0, the contents that DumpYeast shrinks.
			drag.dragTarget.DOKill();
			drag.dragTarget.localScale = Vector3.one;
			drag.dragTarget.GetChild(0).gameObject.SetActive(true);
		};

		yeastSpriteDrager.OnTweenBackAction += (drag) =>
		{
			// Restores child 0 to full scale after a return tween. This undoes the shrink to 0
			// from the previous pour, so the second pour starts full.
			drag.dragTarget.localScale = Vector3.one;
			yeastSpriteDrager.dragTarget.GetChild(0).localScale = Vector3.one;
		};
	}

	public void OnYeastHoverCollider(SpriteCollisionTriggerTool tool)
	{
		// The drag and the trigger collider are both turned off so the tool cannot be grabbed or
		// re-triggered during the pour animation.
		tool.drag.enabled = false;
		tool.GetComponent<Collider2D>().enabled = false;
		// The tool is placed 0.4 right of and 0.5 above the first hit collider and keeps its own
		// z. It then tilts 45° over 0.3s before the pour starts.
		Vector3 pos = tool.cols[0].transform.position;
		pos.y += 0.5f;
		pos.x += 0.4f;
		pos.z = tool.drag.dragTarget.position.z;
		Sequence seq = DOTween.Sequence();
		seq.Append(tool.drag.dragTarget.DOMove(pos, 0.5f));
		seq.Append(tool.drag.dragTarget.DOLocalRotate(new Vector3(0,0,45), 0.3f));
		seq.AppendCallback(() =>
		{
			StartCoroutine(DumpYeast());
		});

		seq.Play();
	}

	IEnumerator DumpYeast()
	{
		ParticleSystem particle = yeastSpriteDrager.dragTarget.GetComponentInChildren<ParticleSystem>();
		particle.Play();
		AudioManager.Instance.PlaySoundEffect("Sounds/Pour Cereal", 1f, 0);
		yeastSpriteDrager.dragTarget.GetChild(0).DOScale(0, 3);
		bowlYeast.gameObject.SetActive(true);
		bowlYeast.gameObject.SetActive(true);
		// Alpha target is 1 / (2 - pours). On the first pour, 1 / (2 - 0) = 0.5; on the second, 1
		// / (2 - 1) = 1. The bowl therefore reaches full opacity only after both pours.
		bowlYeast.DOFade(1f / (2f - m_yeastTime), 3);
		// The particles run for 1.5s, and the tool waits another 1s before it is released and sent
		// back.
		yield return new WaitForSeconds(1.5f);
		particle.Stop();
		yield return new WaitForSeconds(1f);
		yeastSpriteDrager.enabled = true;
		yeastSpriteDrager.BackPosition();
		m_yeastTime++;
		// After the second pour (count 2) the step moves on to salt; after the first, yeast is
		// offered again. Invoke looks methods up by string, so renaming EnableYeastDrag or
		// EnableSaltDrag silently breaks this chain.
		if(m_yeastTime > 1)
		{
			AudioManager.Instance.PlaySoundEffect("Sounds/It smells sooooo good", 1f, 0);
			Invoke("EnableSaltDrag", .5f);
		}
		else
		{
			Invoke("EnableYeastDrag", .75f);
		}
	}

	private void EnableSaltDrag()
	{
		// Unlike the yeast drag, the salt drag gets no pulsing scale tween.
		gameController.ShowDragTip(new Vector3[] { saltSpriteDrager.transform.position, bowl.position }, 1.5f, LoopType.Restart);
		saltSpriteDrager.enabled = true;
		saltSpriteDrager.GetComponent<Collider2D>().enabled = true;
	}

	public void OnSaltHoverCollider(SpriteCollisionTriggerTool tool)
	{
		// This uses saltSpriteDrager directly rather than tool.drag. The target is 0.5 right of
		// and 1.5 above the collider, at a fixed z of -1, and the particles start before the move.
		saltSpriteDrager.enabled = false;
		saltSpriteDrager.GetComponent<Collider2D>().enabled = false;
		Vector3 pos = tool.cols[0].transform.position;
		pos.x += 0.5f;
		pos.y += 1.5f;
		pos.z = -1;
		ParticleSystem partile = saltSpriteDrager.dragTarget.GetComponentInChildren<ParticleSystem>();
		partile.Play();
		Sequence seq = DOTween.Sequence();
		seq.Append(saltSpriteDrager.dragTarget.DOMove(pos, 0.5f));
        seq.AppendInterval(0.3f);
        seq.AppendCallback(() =>
        {
            AudioManager.Instance.PlayMusic("Sounds/Salt shaker", 1f, true, false);
        });
        // The shake alternates ±0.2 around pos.y in 0.1s steps. There are 15 steps before the
        // particles and sound stop and 3 after, so 1.8s of shaking follows the 0.5s move and the
        // 0.3s pause.
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        seq.AppendCallback(() =>
        {
            partile.Stop();
            AudioManager.Instance.StopMusicByPath("Sounds/Salt shaker");
        });
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y + 0.2f, 0.1f));
        seq.Append(saltSpriteDrager.dragTarget.DOLocalMoveY(pos.y - 0.2f, 0.1f));
        seq.AppendCallback(() =>
        {
            m_saltTime++;
            // Only the first shake leaves the step. The used salt and yeast tools slide to x = 7
            // at staggered delays and are deactivated, and butter and eggs appear 2s later.
            if (m_saltTime == 1)
            {
                saltSpriteDrager.enabled = true;
                saltSpriteDrager.BackPosition();
                saltSpriteDrager.transform.DOLocalMoveX(7, 0.5f).SetEase(Ease.InCubic).SetDelay(0.7f).OnComplete(() =>
                {
                    saltSpriteDrager.gameObject.SetActive(false);
                });
                yeastSpriteDrager.transform.DOLocalMoveX(7, 0.5f).SetEase(Ease.InCubic).SetDelay(1f).OnComplete(() =>
                {
                    yeastSpriteDrager.gameObject.SetActive(false);
                });
                AudioManager.Instance.PlaySoundEffect("VO/Wow you are very talented", 1f, 0);
                Invoke("ShowButterAndEggs", 2f);
            }
        });

        seq.Play();

        // The bowl salt grows in parallel with the sequence, from 0.5s to 2s after the drop
        // begins.
        bowlSalt.gameObject.SetActive(true); 
        bowlSalt.transform.DOScale(1,1.5f).SetDelay(0.5f);
	}

    private void ShowButterAndEggs()
    {
        buterPlate.gameObject.SetActive(true);
        eggPlate.gameObject.SetActive(true);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1f, 0.1f);
        buterPlate.DOLocalMoveX(-1.5f, 0.7f).SetDelay(0.1f).SetEase(Ease.OutCubic);
        // The egg plate starts 0.2s later than the butter plate, so its completion marks both
        // plates as settled before the butter drag is enabled.
        eggPlate.DOLocalMoveX(1.5f, 0.7f).SetDelay(0.3f).SetEase(Ease.OutCubic).OnComplete(EnableButter);
    }

    private void EnableButter()
    {
        // The bowl butter starts at zero scale so DumpButter can grow it.
        bowlButter.localScale = Vector3.zero;
        gameController.ShowDragTip(new Vector3[] { buterPlate.position, bowl.position }, 1.5f, LoopType.Restart);
        // The trigger tool gets the game controller's drag tip object.
        butterDrager.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
		butterDrager.enabled = true;
		butterDrager.GetComponent<Collider2D>().enabled = true;
        butterDrager.transform.localScale = Vector3.one;
        butterDrager.dragTarget.transform.DOScale(1.1f, 0.7f).SetLoops(-1, LoopType.Yoyo);
    }

    public void OnButterHover(SpriteCollisionTriggerTool tool)
    {
        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        // The butter is moved to the butter particle's position, not to the collider it hit.
        Vector3 pos = butterParticle.transform.position;
        butterDrager.dragTarget.DOMove(pos, 0.3f).OnComplete(() =>
        {
            StartCoroutine(DumpButter());
        });
    }

    IEnumerator DumpButter()
    {
        // The bowl butter grows from 1s to 2s. Meanwhile the first three children of the drag
        // target are hidden at 0.6s, 1.2s and 1.8s, so the target needs at least three children.
        bowlButter.gameObject.SetActive(true);
        butterParticle.Play();
        bowlButter.DOScale(1, 1f).SetDelay(1f);
        yield return new WaitForSeconds(0.6f);
        AudioManager.Instance.PlayMusic("Sounds/Pour corn syrup", 1f, true, false);
        butterDrager.dragTarget.GetChild(0).gameObject.SetActive(false);
        yield return new WaitForSeconds(0.6f);
        butterDrager.dragTarget.GetChild(1).gameObject.SetActive(false);
        butterParticle.Stop();
        AudioManager.Instance.StopMusicByPath("Sounds/Pour corn syrup");
        yield return new WaitForSeconds(0.6f);
        butterDrager.dragTarget.GetChild(2).gameObject.SetActive(false);
        AudioManager.Instance.PlaySoundEffect("CommVO/Fabulous", 1f, 0);
        Invoke("EnableEgg", .5f);
    }

    void EnableEgg()
    {
        // The counter is reset here so that the two-egg check in PlayEggAnim counts from this
        // stage.
        m_EggTime = 0;
        gameController.ShowDragTip(new Vector3[] { eggPlate.position, bowl.position }, 1.5f, LoopType.Restart);
        // All eggs are enabled together, so they can be dragged in any order, and one tip points
        // from the plate to the bowl.
        foreach (var item in eggs)
        {
            item.enabled = true;
            item.GetComponent<Collider2D>().enabled = true;
            item.transform.localScale = Vector3.one;
            item.dragTarget.DOScale(1.05f, 0.7f).SetLoops(-1, LoopType.Yoyo);
            item.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
        }
    }

    public void OnEggHover(SpriteCollisionTriggerTool tool)
    {
        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        // The offset is applied to the collider's world position and assigned through DOLocalMove,
        // with z fixed at -0.4.
        Vector3 pos = tool.cols[0].transform.position;
        pos.x -= 1.6f;
        pos.y -= 2;
        pos.z = -0.4f;
        tool.drag.dragTarget.DOLocalMove(pos, 0.4f).OnComplete(() =>
        {
            StartCoroutine(PlayEggAnim(tool.drag.dragTarget.GetComponent<DynamicAsset>()));
        });
    }

    IEnumerator PlayEggAnim(DynamicAsset egg)
    {
        yield return new WaitForSeconds(.2f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Egg break", 1f, 0);
        // The egg image advances through three frames, one every 0.2s, before the cracked egg is
        // hidden.
        egg.url = "Level1/1_2/egg2.png";
        yield return new WaitForSeconds(.2f);
        egg.url = "Level1/1_2/egg3.png";
        yield return new WaitForSeconds(.2f);
        egg.url = "Level1/1_2/egg4.png";
        yield return new WaitForSeconds(.2f);
        // Bowl eggs are revealed in drop order, not tied to which egg was dragged, so bowlEggs
        // needs an entry for each egg dropped.
        bowlEggs[m_EggTime].SetActive(true);
        egg.gameObject.SetActive(false);
        m_EggTime++;
        // After the second egg, both plates slide out to x = 5.7. The butter plate leaves 0.2s
        // later, and its completion brings in the last group of tools.
        if (m_EggTime == 2)
        {
            AudioManager.Instance.PlaySoundEffect("CommVO/Nice", 1f, 0);
            eggPlate.DOLocalMoveX(5.7f, 0.6f).SetEase(Ease.InCubic);
            buterPlate.DOLocalMoveX(5.7f, 0.6f).SetDelay(0.2f).SetEase(Ease.InCubic).OnComplete(() =>
            {
                StartCoroutine(ShowLastGroupTool());
            });
        }
    }

    IEnumerator ShowLastGroupTool()
    {
        // The tools slide in at 0.1s, 0.3s and 0.5s. EnableMilk runs at 0.7s, 0.6s into milk's
        // 0.7s slide.
        yield return new WaitForSeconds(0.1f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1f, 0);
        milk.enabled = false;
        milk.gameObject.SetActive(true);
        milk.transform.DOLocalMoveX(-1.89f, 0.7f).SetEase(Ease.OutCubic);
        yield return new WaitForSeconds(0.2f);
        vanilla.enabled = false;
        vanilla.gameObject.SetActive(true);
        vanilla.transform.DOLocalMoveX(0f, 0.7f).SetEase(Ease.OutCubic);
        yield return new WaitForSeconds(0.2f);
        sugar.enabled = false;
        sugar.gameObject.SetActive(true);
        sugar.transform.DOLocalMoveX(1.95f, 0.7f).SetEase(Ease.OutCubic);
        yield return new WaitForSeconds(0.2f);
        EnableMilk();
    }

    void EnableMilk()
    {
        // The bowl milk starts transparent and at zero scale so that MilkDrop can fade and grow it
        // together.
        bowlMilk.color = new Color(1, 1, 1, 0);
        bowlMilk.transform.localScale = Vector3.zero;
        milk.enabled = true;
        gameController.ShowDragTip(new Vector3[] { milk.transform.position, bowl.position }, 1.5f, LoopType.Restart);
        milk.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
		milk.enabled = true;
		milk.GetComponent<Collider2D>().enabled = true;
		milk.transform.localScale = Vector3.one;
        milk.dragTarget.transform.DOScale(1.05f, 0.7f).SetLoops(-1, LoopType.Yoyo);
    }

    public void OnMilkHover(SpriteCollisionTriggerTool tool)
    {
        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        // The tool is placed 1 unit right of and 1 unit above the collider, then tilted 60° once
        // the move ends.
        Vector3 pos = tool.cols[0].transform.position;
        pos.x++;
        pos.y++;
        pos.z = tool.drag.dragTarget.position.z;
        tool.drag.dragTarget.DOMove(pos, 0.4f).OnComplete(() =>
        {

            tool.drag.dragTarget.DOLocalRotate( new Vector3(0,0,60),0.5f).SetEase(Ease.OutCubic).SetDelay(0.1f).OnComplete(()=> {
                StartCoroutine(MilkDrop());
            });
        });
    }

    IEnumerator MilkDrop()
    {
        bowlMilk.gameObject.SetActive(true);
        yield return new WaitForSeconds(.1f);
        Transform drop = milk.dragTarget.GetChild(0);
        drop.gameObject.SetActive(true);
        drop.localScale = Vector3.zero;
        // Over 1.5s after a 0.5s delay, the bowl milk fades in and grows while the pour stream
        // grows in 0.5s.
        bowlMilk.transform.DOScale(1, 1.5f).SetDelay(0.5f);
        bowlMilk.DOFade(1, 1.5f).SetDelay(0.5f);
        drop.DOScale(1, 0.5f);
        AudioManager.Instance.PlayMusic("Sounds/Pouring juice", 1f, true, false);

        // The stream stays for 2.5s. The shrink and the return rotation are both awaited before
        // the tool is released, so BackPosition runs on an upright tool.
        yield return new WaitForSeconds(2.5f);
        yield return drop.DOScale(0, 0.5f).WaitForCompletion();
        AudioManager.Instance.StopMusicByPath("Sounds/Pouring juice");
        yield return milk.dragTarget.DOLocalRotate(Vector3.zero, 0.5f).SetEase(Ease.InCubic).WaitForCompletion();
        milk.enabled = true;
        milk.BackPosition();
        Invoke("EnableVanilla", .5f);
        AudioManager.Instance.PlaySoundEffect("CommVO/Yummy", 1f, 0);
    }

    void EnableVanilla()
    {
        vanilla.enabled = true;
		vanilla.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
		// The bowl vanilla starts at alpha 0 and zero scale so that VanillaDrop can fade it in and
		// grow it.
		bowlVanilla.color = new Color(1, 1, 1, 0);
        bowlVanilla.transform.localScale = Vector3.zero;
        gameController.ShowDragTip(new Vector3[] { vanilla.transform.position, bowl.position }, 1.5f, LoopType.Restart);
		vanilla.enabled = true;
		vanilla.GetComponent<Collider2D>().enabled = true;
		vanilla.transform.localScale = Vector3.one;
        vanilla.dragTarget.transform.DOScale(1.05f, 0.7f).SetLoops(-1, LoopType.Yoyo);
    }

    public void OnVanillaHover(SpriteCollisionTriggerTool tool)
    {
        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        Vector3 pos = tool.cols[0].transform.position;
        pos.x++;
        pos.y += 0.5f;
        pos.z = tool.drag.dragTarget.position.z;
        tool.drag.dragTarget.DOLocalMove(pos,0.4f).OnComplete(()=>
        {
            tool.drag.dragTarget.DOLocalRotate( new Vector3(0, 0, 60),0.5f).SetEase(Ease.OutCubic).SetDelay(0.1f).OnComplete(() =>
            {
                StartCoroutine(VanillaDrop());
            });
        });
    }

    IEnumerator VanillaDrop()
    {
        bowlVanilla.gameObject.SetActive(true);
        yield return new WaitForSeconds(.1f);
        Transform drop = vanilla.dragTarget.GetChild(0);
        drop.gameObject.SetActive(true);
        drop.localScale = Vector3.zero;
        bowlVanilla.transform.DOScale(1,1.5f).SetDelay(0.5f);
        bowlVanilla.DOFade(1, 1.5f).SetDelay(0.5f);
        drop.DOScale(1, 0.25f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Water drop", 1f, 0.8f);
        // posy is captured once so that each of the three drops restarts from the same height.
        float posy = drop.position.y;
        drop.DOMoveY(posy - 1.5f, 0.9f).SetDelay(0.1f);
        // Each drop falls 1.5 over 0.9s after a 0.1s delay, but DOKill at 0.5s stops it after 0.4s
        // of the fall. The drop is then reset to zero scale at posy for the next one.
        yield return new WaitForSeconds(0.5f);
        drop.DOKill();
        drop.localScale = Vector3.zero;
        drop.position = new Vector3(drop.position.x, posy, drop.position.z);
        drop.DOScale(1, 0.25f);
        drop.DOMoveY(posy - 1.5f, 0.9f).SetDelay(0.1f);
        yield return new WaitForSeconds(0.5f);
        drop.DOKill();
        drop.localScale = Vector3.zero;
        drop.position = new Vector3(drop.position.x, posy, drop.position.z);
        drop.DOScale(1, 0.25f);
        drop.DOMoveY(posy - 1.5f,0.9f).SetDelay(0.1f);
        // The third drop gets 1s, enough for its full fall, before it is hidden.
        yield return new WaitForSeconds(1f);
        drop.DOKill();
        drop.localScale = Vector3.zero;
        yield return new WaitForSeconds(.4f);
        yield return vanilla.dragTarget.DOLocalRotate(Vector3.zero, 0.5f).SetEase(Ease.InCubic).WaitForCompletion();
        vanilla.enabled = true;
        vanilla.BackPosition();
        Invoke("EnableSugar", .5f);
        AudioManager.Instance.PlaySoundEffect("CommVO/Delicious", 1f, 0);
    }

    void EnableSugar()
    {
        sugar.enabled = true;
		sugar.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
		// The bowl sugar starts at alpha 0 and zero scale so that DropSugar can fade it in and
		// grow it.
		bowlSugar.color = new Color(1, 1, 1, 0);
        bowlSugar.transform.localScale = Vector3.zero;
        gameController.ShowDragTip(new Vector3[] { sugar.transform.position, bowl.position }, 1.5f, LoopType.Restart);
		sugar.enabled = true;
		sugar.GetComponent<Collider2D>().enabled = true;
		sugar.transform.localScale = Vector3.one;
        sugar.dragTarget.transform.DOScale(1.05f, 0.7f).SetLoops(-1, LoopType.Yoyo);
    }

    public void OnSugarHover(SpriteCollisionTriggerTool tool)
    {
        tool.drag.enabled = false;
        tool.GetComponent<Collider2D>().enabled = false;
        Vector3 pos = tool.cols[0].transform.position;
        pos.x++;
        pos.y++;
        pos.z = tool.drag.dragTarget.position.z;
        tool.drag.dragTarget.DOLocalMove(pos, 0.4f).OnComplete(() =>
        {

            // Sugar tilts 80°, further than the 60° used for milk and vanilla.
            tool.drag.dragTarget.DOLocalRotate(new Vector3(0, 0, 80), 0.5f).SetEase(Ease.OutCubic).SetDelay(0.1f).OnComplete(() =>
            {
                StartCoroutine(DropSugar());
            });
        });
    }

    IEnumerator DropSugar()
    {
        // The DynamicAsset and the particles are read from the sugar object itself, not from its
        // dragTarget. The image is swapped for the pour and restored after the tool is upright
        // again.
        DynamicAsset da = sugar.GetComponent<DynamicAsset>();
        da.url = "Level1/1_2/sugar2.png";
        ParticleSystem particle = sugar.GetComponentInChildren<ParticleSystem>();
        particle.Play();
        AudioManager.Instance.PlaySoundEffect("Sounds/Pour Cereal", 1f, 0);
        bowlSugar.gameObject.SetActive(true);
        bowlSugar.DOFade(1, 2);
        // The bowl sugar fades in over 2s and grows from 0.5s to 2.5s, matching the 2.5s before
        // the particles stop.
        bowlSugar.transform.DOScale(1, 2).SetDelay(0.5f);

        yield return new WaitForSeconds(2.5f);
        particle.Stop();
        yield return new WaitForSeconds(0.5f);
        yield return sugar.dragTarget.DOLocalRotate(new Vector3(0,0,0), 0.5f).WaitForCompletion();
        da.url = "Level1/1_2/sugar1.png";
        sugar.enabled = true;
        sugar.BackPosition();
        AudioManager.Instance.PlaySoundEffect("Sounds/Oh yeah", 1f, 0);
        yield return new WaitForSeconds(0.5f);
        // The three tools leave with delays of 0, 0.2s and 0.4s. Waiting on milk's tween, which
        // ends last, guarantees all three have left before they are deactivated and Complete runs.
        sugar.transform.DOLocalMoveX(6, 0.6f).SetEase(Ease.InCubic);
        vanilla.transform.DOLocalMoveX(6, 0.6f).SetEase(Ease.InCubic).SetDelay(0.2f);
        yield return milk.transform.DOLocalMoveX(6, 0.6f).SetEase(Ease.InCubic).SetDelay(0.4f).WaitForCompletion();
        sugar.gameObject.SetActive(false);
        vanilla.gameObject.SetActive(false);
        milk.gameObject.SetActive(false);
        AudioManager.Instance.PlaySoundEffect("CommVO/Good job", 1f, 0);
        Complete();
    }
}
