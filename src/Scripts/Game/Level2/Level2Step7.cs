/*
 * Runs a pour-and-mix step. The bowl and a cup list slide in, and each cup dropped on the bowl
 * tips over, pours a colored stream and grows its matching color layer in the bowl. After five
 * pours the list slides away and a mix tool appears. Each hover of the mix tool raises a progress
 * value that fades and wobbles the loose bowl sprites and cross-fades six mix frames. At full
 * progress the tool leaves and Complete runs, and the cup list's GraphicRaycaster stays off during
 * each pour so only one cup is handled at a time.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Level2Step7 : BaseStep
{
  [Space]
  public RectTransform cupList;
  public Transform bowl;
  public ParticleSystem completeParticle;
  public Transform water;
  public Color[] bowlColors;

  /// <summary>
  /// Counts finished pours; reaching exactly 5 hides the cup list and starts the mix tool.
  /// </summary>
  int m_DropColorTime;

  public SpriteDrag mixTool;
  /// <summary>
  /// Counts hover calls made after progress reached 0.99; only the first one runs the finish, so
  /// later hovers do nothing more.
  /// </summary>
  float m_mixTime;
  /// <summary>
  /// Raised by 0.0015 on each OnMixToolHover call, so about 660 calls reach the 0.99 finish
  /// threshold.
  /// </summary>
  float m_MixPro = 0;
  public SpriteRenderer[] mixs;
  public SpriteRenderer[] bowlAllSprites;
  /// <summary>
  /// Wobble target local X for each bowl sprite; it starts as the mirror of the sprite's position
  /// and flips sign whenever the sprite gets within 0.01 of it.
  /// </summary>
  float[] m_bowlSpritesPosX;

  public override void Init(System.Action onInited)
  {
    DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited, null);

    // Parks the bowl at local X 6.82 and the cup list at anchored X -10 with clicks blocked, ready
    // for ShowAnim to slide them in.
    bowl.SetLocalPosX(6.82f);
    mixTool.gameObject.SetActive(false);

    cupList.SetAnchoredPosX(-5 * 2);
    cupList.GetComponent<GraphicRaycaster>().enabled = false;
  }

  public override void Show()
  {
    StartCoroutine(ShowAnim());
  }

  /// <summary>
  /// Slides in the bowl, then the cup list, waiting for each tween, and re-enables the list's
  /// raycaster only afterwards so cups can't be grabbed mid-slide.
  /// </summary>
  IEnumerator ShowAnim()
  {
    yield return new WaitForSeconds(0.1f);
    AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1);
    yield return bowl.DOLocalMoveX(0, 0.7f).SetEase(Ease.OutCubic).WaitForCompletion();

    AudioManager.Instance.PlaySoundEffect("Sounds/Slide the sight", 1);
    yield return cupList.DOAnchorPosX(0, 0.7f).SetEase(Ease.OutCubic).WaitForCompletion();
    cupList.GetComponent<GraphicRaycaster>().enabled = true;

    AudioManager.Instance.PlaySoundEffect("VO/Now! Let's add those");

    // Drag hint runs from 3 units above the bowl down onto it.
    gameController.ShowDragTip(new Vector3[]{
            bowl.position + Vector3.up * 3f,
            bowl.position,
        }, 1.5f);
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

    if (onCleared != null)
    {
      onCleared();
    }
  }

  /// <summary>
  /// Called when a dragged cup reaches the bowl; turning off the trigger, the cup's drag and the
  /// list's raycaster keeps a second pour from starting until DropFromCup turns the raycaster back
  /// on.
  /// </summary>
  public void OnCupHoverBowl(UGUICollisionTriggerTool tool)
  {
    tool.enabled = false;
    tool.drager.enabled = false;
    cupList.GetComponent<GraphicRaycaster>().enabled = false;

    StartCoroutine(DropFromCup(tool.transform));
  }

  IEnumerator DropFromCup(Transform cup)
  {
    yield return cup.DOMove(bowl.position + Vector3.up * 2f, 0.5f).SetEase(Ease.OutSine).WaitForCompletion();
    yield return new WaitForSeconds(0.1f);
    yield return cup.DOLocalRotate(new Vector3(0, 0, 145), 0.6f).SetEase(Ease.OutSine).WaitForCompletion();
    yield return new WaitForSeconds(0.1f);

    // The bowl layer is found by the cup's name, so each cup needs a same-named child under
    // bowl/Colors. Its Z is the count of active sprite renderers under Colors times -0.001, so
    // later layers sit nearer the camera; with 2 layers shown it goes to -0.002.
    Transform bowlColor = bowl.Find("Colors/" + cup.name);
    bowlColor.SetLocalPosZ(bowl.Find("Colors").GetComponentsInChildren<SpriteRenderer>().Length * -0.001f);

    Transform cupColor = cup.Find("CupColor");
    cupColor.DOScale(0, 3f);
    cupColor.DOLocalMove(cupColor.localPosition + new Vector3(-80f, 150, 0), 3f);

    AudioManager.Instance.PlayMusic("Sounds/Pouring sauce");
    water.gameObject.SetActive(true);
    // The stream starts at the cup's "pos" child, nudged 0.05 to the left.
    water.SetPosX(cup.Find("pos").position.x - 0.05f);
    water.SetPosY(cup.Find("pos").position.y);
    // Stream color is bowlColors indexed by GameManager.GetIndexByString(cup.name) parsed as an
    // int.
    water.GetComponentInChildren<SpriteRenderer>().color = bowlColors[int.Parse(GameManager.GetIndexByString(cup.name))];
    water.localScale = Vector3.zero;
    water.DOScale(new Vector3(1, 0.8f, 1), 0.2f);

    bowlColor.localScale = Vector3.zero;
    bowlColor.gameObject.SetActive(true);
    // The bowl layer grows over 2.5 s, then the stream shrinks away and the pouring sound stops.
    yield return bowlColor.DOScale(1, 2.5f).WaitForCompletion();

    yield return water.DOScale(Vector3.zero, 0.2f).WaitForCompletion();
    AudioManager.Instance.StopMusicByPath("Sounds/Pouring sauce");
    water.gameObject.SetActive(false);

    Destroy(cupColor.gameObject);

    yield return cup.DOLocalRotate(new Vector3(0, 0, 0), 0.4f).SetEase(Ease.OutSine).WaitForCompletion();

    GameManager.PlayRandomSound(new string[]{
      "CommVO/Good", "CommVO/Great", "CommVO/Nice", "CommVO/Fabulous",
      "Sounds/Kids Laughing 2", "Sounds/Oh yeah", "Sounds/Yo Ho", "Sounds/Uh-huh",
      "Sounds/Ah ha", "CommVO/Yummy" ,"Sounds/Kids Laughing 3"});

    // Drag is re-enabled before BackPosition sends the cup back; the list's raycaster waits
    // another 0.5 s.
    cup.GetComponent<UGUIDrag>().enabled = true;
    cup.GetComponent<UGUIDrag>().BackPosition();

    yield return new WaitForSeconds(0.5f);
    cupList.GetComponent<GraphicRaycaster>().enabled = true;

    m_DropColorTime++;

    // Only the fifth pour matches, so the exit runs once; the mix tool starts after the list has
    // slid to local X 10 and been hidden.
    if (m_DropColorTime == 5)
    {
      yield return cupList.DOLocalMoveX(10, 1f).SetEase(Ease.InCubic).WaitForCompletion();
      cupList.gameObject.SetActive(false);
      StartCoroutine(EnableMixTool());
    }
  }

  IEnumerator EnableMixTool()
  {
    AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");

    mixTool.gameObject.SetActive(true);
    // Lifts the tool 1 unit so the next moves slide it to world X 0 and then drop it back to its
    // starting height.
    mixTool.transform.SetPosY(mixTool.transform.position.y + 1);

    yield return mixTool.transform.DOMoveX(0, 0.7f).SetDelay(0.1f).SetEase(Ease.OutCubic).WaitForCompletion();
    yield return mixTool.transform.DOMoveY(mixTool.transform.position.y - 1, 0.5f).SetDelay(0.1f).SetEase(Ease.OutCubic).WaitForCompletion();

    mixTool.enabled = true;
    mixTool.GetComponent<Collider2D>().enabled = true;
    // Endless yoyo pulse down to 90% scale, inviting a drag.
    mixTool.transform.DOScale(mixTool.transform.localScale * 0.9f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);

    // While dragged, the tool swaps its art and loops a mixing sound; release restores both.
    mixTool.OnBeginDragAction += (obj) =>
    {
      mixTool.GetComponent<DynamicAsset>().url = "Level2/7/blender1.png";
      AudioManager.Instance.PlayMusic("Sounds/Liquid mixing");
    };

    mixTool.OnEndDragAction += (obj) =>
    {
      mixTool.GetComponent<DynamicAsset>().url = "Level2/7/blender.png";
      AudioManager.Instance.StopMusicByPath("Sounds/Liquid mixing");
    };

    gameController.mixTip.gameObject.SetActive(true);

    uiController.proBar.Show();

    // Each sprite's first wobble target is its local X negated; a sprite at 0.3 first heads toward
    // -0.3.
    m_bowlSpritesPosX = new float[bowlAllSprites.Length];
    for (int i = 0; i < bowlAllSprites.Length; i++)
    {
      m_bowlSpritesPosX[i] = -bowlAllSprites[i].transform.localPosition.x;
    }
  }

  /// <summary>
  /// Called repeatedly while the mix tool hovers; the bar shows the value from before this call's
  /// increment.
  /// </summary>
  public void OnMixToolHover()
  {
    uiController.proBar.SetProgress(m_MixPro);

    m_MixPro += 0.0015f;

    // At 0.99 or more the finish plays a voice line, hides mix frame 4 and the bar and resets the
    // tool art. It then lifts the drag target 1.5, slides it to local X 7 and calls Complete once
    // the sequence ends.
    if (m_MixPro >= 0.99f)
    {
      m_mixTime += 1;
      if (m_mixTime == 1)
      {
        AudioManager.Instance.StopMusicByPath("Sounds/Liquid mixing");
        AudioManager.Instance.PlaySoundEffect("VO/Wow you are very talented");

        mixTool.enabled = false;
        mixs[4].gameObject.SetActive(false);
        uiController.proBar.Hide();
        mixTool.GetComponent<DynamicAsset>().url = "Level2/7/blender.png";

        Sequence mySequence = DOTween.Sequence();
        mySequence.Append(mixTool.dragTarget.DOLocalMoveY(mixTool.dragTarget.localPosition.y + 1.5f, 0.75f).SetEase(Ease.OutCubic));
        mySequence.Append(mixTool.dragTarget.DOLocalMoveX(7f, 0.75f).SetEase(Ease.InBack));
        mySequence.AppendCallback(Complete);
        mySequence.Play();
      }
    }
    else
    {
      // Every bowl sprite takes the first sprite's color with alpha 1 - progress; at 0.4 progress
      // alpha is 0.6.
      Color c = bowlAllSprites[0].color;
      c.a = 1 - m_MixPro;
      int index = 0;
      foreach (var sr in bowlAllSprites)
      {
        sr.color = c;
        float x = m_bowlSpritesPosX[index];
        // Eases each sprite toward its target by a frame-time fraction; once within 0.01 the
        // target flips sign, so sprites swing back and forth.
        sr.transform.SetLocalPosX(Mathf.Lerp(sr.transform.localPosition.x, x, Time.deltaTime * 3));
        if (Mathf.Abs(x - (sr.transform.localPosition.x)) < 0.01f)
        {
          m_bowlSpritesPosX[index] = -x;
        }
        index++;
      }

      // Splits progress into six bands of 1/6. In each band the next frame fades in while the
      // previous one fades out and the one before that is hidden. At 0.6 (band 3), alpha = (0.6 -
      // 0.5) / 0.1667 ≈ 0.6, so mixs[3] is at 0.6, mixs[2] at 0.4 and mixs[1] is off.
      float interval = 0.166666667f;
      if (m_MixPro > interval * 5)
      {
        mixs[5].gameObject.SetActive(true);
        float alpha = (m_MixPro - interval * 5) / interval;
        mixs[5].color = new Color(1, 1, 1, alpha);
        mixs[3].gameObject.SetActive(false);
        mixs[4].color = new Color(1, 1, 1, 1 - alpha);
      }
      else if (m_MixPro > interval * 4)
      {
        mixs[4].gameObject.SetActive(true);
        float alpha = (m_MixPro - interval * 4) / interval;
        mixs[4].color = new Color(1, 1, 1, alpha);
        mixs[2].gameObject.SetActive(false);
        mixs[3].color = new Color(1, 1, 1, 1 - alpha);
      }
      else if (m_MixPro > interval * 3)
      {
        mixs[3].gameObject.SetActive(true);
        float alpha = (m_MixPro - interval * 3) / interval;
        mixs[3].color = new Color(1, 1, 1, alpha);
        mixs[1].gameObject.SetActive(false);
        mixs[2].color = new Color(1, 1, 1, 1 - alpha);
      }
      else if (m_MixPro > interval * 2)
      {
        mixs[2].gameObject.SetActive(true);
        float alpha = (m_MixPro - interval * 2) / interval;
        mixs[2].color = new Color(1, 1, 1, alpha);
        mixs[0].gameObject.SetActive(false);
        mixs[1].color = new Color(1, 1, 1, 1 - alpha);
      }
      else if (m_MixPro > interval)
      {
        mixs[1].gameObject.SetActive(true);
        float alpha = (m_MixPro - interval) / interval;
        mixs[1].color = new Color(1, 1, 1, alpha);
        mixs[0].color = new Color(1, 1, 1, 1 - alpha);
      }
      else if (m_MixPro > 0.001)
      {
        mixs[0].gameObject.SetActive(true);
        float alpha = (m_MixPro) / interval;
        mixs[0].color = new Color(1, 1, 1, alpha);
      }
    }
  }
}
