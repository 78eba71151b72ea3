/*
 * Serves the player's finished food to a queue of characters, one at a time. Init parks the
 * characters off-screen and turns the food screenshot into a sprite. It then loads the face images
 * and applies each face's saved placement, and only after that reports readiness through
 * DynamicAsset.Init. Show schedules NextChild, which pops the food in and walks the current
 * character on. Dropping the food on the character runs OnFoodHoverChildren, then TakeAPhoto, then
 * TweenText, which walks the character out and advances m_Index. All of these share m_Index, and
 * Clear cancels pending invokes, coroutines and tweens.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using CodingHUI;
using Topping;

using DG.Tweening;

public class ServeStep : BaseStep {
    [Space]
    public DynamicAsset[] preLoadAssets;

    public Animator[] children;
    public SpriteRenderer[] faces;
    /// <summary>
    /// Index of the character being served; it selects from children, clipNames and sounds, and
    /// wraps to 0 after reaching 4.
    /// </summary>
    private int m_Index;

    public Transform food;
    /// <summary>
    /// Food's resting local position, captured in Init and restored after every drop.
    /// </summary>
    private Vector3 m_foodPos;
    /// <summary>
    /// Sprite built from the screenshot; the previous one is destroyed before a new one replaces
    /// it.
    /// </summary>
    private Sprite m_FoodSprite;

    [Space,Header("share Pop")]
    public Transform sharePop;
    public RawImage sharePopRawFood;
    public RectTransform sharePopContainer;
    public Image sharePopMask, sharePopLight;
    public DynamicAsset sharePopBg;
    public Text sharePopText;
    /// <summary>
    /// Starts between 1000 and 1999 and is not reset per character, so each photo adds 200 on top
    /// of the last: 1500 shows 1700 on the next pop-up.
    /// </summary>
    private int m_sharePopScore;

    public override void Init(System.Action onInited) {
        StopAllCoroutines();

        // 每次随机生成1000-2000分数
        m_sharePopScore = Random.Range(1000, 2000);

        food.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;

        m_foodPos = food.localPosition;
        // Food stays hidden until NextChild scales it in.
        food.localScale = Vector3.zero;

        // Without a screenshot the sprite already on the food is kept.
        if(gameController.FoodScreenShot) {
            // Stops the looping pulse from a previous run before the sprite is swapped.
            food.DOKill();
            if(m_FoodSprite) Destroy(m_FoodSprite);
            food.GetComponent<SpriteRenderer>().sprite = m_FoodSprite = Sprite.Create(
                gameController.FoodScreenShot,
                new Rect(0, 0, gameController.FoodScreenShot.width, gameController.FoodScreenShot.height),
                Vector2.one * .5f);
        }

        // Characters wait hidden at x = 6, walk in to 0 and leave toward -6.
        foreach(var child in children) {
            child.gameObject.SetActive(false);
            child.transform.DOKill();
            child.transform.SetLocalPosX(6f);
        }

        // onInited is passed on only inside this callback, so the caller waits for the faces and
        // then preLoadAssets.
        ResManager.Instance.LoadGroup(new[] {
            new ResManager.Asset("Face_0.png",ResManager.AssetType.Sprite,ResManager.AssetPath.PersistentData),
            new ResManager.Asset("Face_1.png",ResManager.AssetType.Sprite,ResManager.AssetPath.PersistentData),
            new ResManager.Asset("Face_2.png",ResManager.AssetType.Sprite,ResManager.AssetPath.PersistentData),
            new ResManager.Asset("Face_3.png",ResManager.AssetType.Sprite,ResManager.AssetPath.PersistentData)
        }, obj => {
            // localPositions has four entries, so faces may hold at most four renderers.
            Rect rect = new Rect(-1f, -1.07f, 2f, 2.46f);
            Vector3[] localPositions = new[] {
                new Vector3(0.05f,-0.11f,-0.017f),
                new Vector3(0.55f,-0.05f,-0.015f),
                new Vector3(0.17f,-0.11f,-0.017f),
                new Vector3(0.08f,-0.2f,-0.017f)
            };

            var blackPrefab = Resources.Load<Transform>("CCATS1072/Black");

            for(int i = 0; i < faces.Length; i++) {
                var face = faces[i];
                var mask = face.transform.parent.GetComponent<SpriteMask2>();
                mask.maskSize = rect;
                mask.transform.localPosition = localPositions[i];
                // Init can run repeatedly; the name check keeps one black overlay per face and
                // registers it with the mask only once.
                if(!face.transform.Find("black")) {
                    var black = Instantiate<Transform>(blackPrefab);
                    black.name = "black";
                    black.parent = face.transform;
                    black.localScale = Vector3.one * 10;
                    black.localPosition = Vector3.zero;
                    // Slight Z offset so the overlay and face don't fight over depth.
                    black.SetLocalPosZ(.0001f);
                    mask.maskRenderer.Add(black.GetComponent<Renderer>());
                }


                var name = "Face_" + i + ".png";

                var spt = ResManager.Instance.GetAsset(name, ResManager.AssetPath.PersistentData);

                // A missing face image hides that face instead of leaving an old sprite.
                if(spt != null)
                    face.sprite = spt.sprite;
                else {
                    face.sprite = null;
                    face.gameObject.SetActive(false);
                }

                // Saved per-face adjustments; defaults give no rotation, scale 1 and no offset.
                float rotation = PlayerPrefs.GetFloat("Face_Rotate_" + i, 0f);
                float scale = PlayerPrefs.GetFloat("Face_Scale_" + i, 1f);
                float pos_x = PlayerPrefs.GetFloat("Face_PosX_" + i, 0f);
                float pos_y = PlayerPrefs.GetFloat("Face_PosY_" + i, 0f);

                face.transform.localPosition = new Vector3(pos_x, pos_y, 0);
                face.transform.localScale = new Vector3(scale, scale, 1);
                // eulerAngles sets world rotation, not rotation relative to the parent.
                face.transform.eulerAngles = new Vector3(0f,0f,rotation);
            }

            DynamicAsset.Init(preLoadAssets, onInited);
        });
    }

    public override void Show() {
        // Invoked by name, so renaming NextChild would silently break this call and the later
        // ones.
        Invoke("NextChild", 0.4f);
    }

    public override void Complete() { }

    public override void Clear(System.Action onCleared) {
        // Drops pending NextChild and TakeAPhoto calls so nothing fires after the step is cleared.
        CancelInvoke();
        StopAllCoroutines();
        foreach(var child in children) {
            child.gameObject.SetActive(false);
            child.transform.DOKill();
            child.transform.SetLocalPosX(6f);
        }

        uiController.HideBackButton();
        uiController.HideNextButton();
        uiController.whiteBlock.DOKill();
        uiController.whiteBlock.color = new Color(1f, 1f, 1f, 0f);

        gameController.dragTip.gameObject.SetActive(false);

        onCleared();
    }

    /// <summary>
    /// Drag stays off until the character is in place, so food can't be served early.
    /// </summary>
    void NextChild() {
        food.localScale = Vector3.zero;
        food.GetComponent<SpriteDrag>().enabled = false;
        food.GetComponent<SpriteCollisionTriggerTool>().Reset();

        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");

        food.DOScale(gameController.foodScale, .7f)
            .SetEase(Ease.OutBack)
            .OnComplete(() => {
                // 人物进场
                children[m_Index].gameObject.SetActive(true);
                children[m_Index].Play("run");
                // Three-second walk from x = 6 to the serving spot at 0.
                children[m_Index].transform.DOLocalMoveX(0f, 3f)
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() => {
                        // 角色行走到位
                        children[m_Index].Play("na");

                        // Greeting clip per character index; the array has four entries, matching
                        // the wrap at 4.
                        string[] clipNames = new string[] { "Hi2" , "Hi" , "Hello" , "Hi" };
                        AudioManager.Instance.PlaySoundEffect("CommVO/Servepage/" + clipNames[m_Index]);

                        // Endless yoyo pulse between full and 90% food scale while waiting for the
                        // drag.
                        food.DOScale(gameController.foodScale * .9f, 1f)
                            .SetLoops(-1, LoopType.Yoyo)
                            .SetEase(Ease.InOutSine);

                        food.GetComponent<SpriteDrag>().enabled = true;

                        // The hint points from the food to 3.2 units above it (0.8 × 4).
                        gameController.ShowDragTip(
                            new[] { food.position , food.position + .8f*Vector3.up*4 },
                            1.5f, LoopType.Restart);
                    });
            });
    }
    #region Drag Foods
    /// <summary>
    /// Runs when the dragged food touches the character: a copy flies into the hand while the
    /// original resets at once.
    /// </summary>
    public void OnFoodHoverChildren(SpriteCollisionTriggerTool tool) {
        var hand = children[m_Index].transform.Find("slots/hand_l3");

        var food2 = Instantiate<Transform>(food).gameObject;
        // TweenText finds the copy by this name under the hand to destroy it.
        food2.name = "__";

        var sr = food2.GetComponent<SpriteRenderer>();
        sr.sortingOrder = 5;

        food2.transform.localScale = food.localScale;
        // The copy loses its collider so it can't set off the trigger again.
        Destroy(food2.GetComponent<Collider2D>());
        food2.transform.parent = food.parent;

        food2.transform.localPosition = food.localPosition;
        food2.transform.localScale = new Vector3(gameController.foodScale, gameController.foodScale, 1f);

        // Over one second the copy moves to DropPos and shrinks to 30% scale.
        food2.transform.DOLocalMove(
            transform.Find("DropPos").localPosition, 1f)
            .SetEase(Ease.InOutSine);
        food2.transform.DOScale(gameController.foodScale * .3f, 1f)
            .SetEase(Ease.InOutSine)
            .OnComplete(() => {

                children[m_Index].Play( "PhotoAnim" );

                // After a one-second delay the copy moves to the hand and is reparented there; Z
                // -0.5 draws it in front.
                food2.transform.DOMove(hand.position, .5f)
                .SetDelay(1f)
                .SetEase(Ease.InOutSine)
                .OnComplete(() => {
                    food2.transform.parent = hand;
                    food2.transform.position = hand.position;
                    food2.transform.SetLocalPosZ(-.5f);
                    sr.sortingOrder = 0;
                });

                // The photo starts half a second after the copy reaches DropPos.
                Invoke("TakeAPhoto", .5f);
            });
        // The original food is disabled, hidden and sent back to m_foodPos, ready for the next
        // character.
        tool.drag.enabled = false;
        tool.drag.dragTarget.DOKill();
        food.localScale = Vector3.zero;
        food.localPosition = m_foodPos;
        tool.Reset();
    }

    /// <summary>
    /// If the pop-up background isn't loaded yet, this registers itself for the load event and
    /// returns; it runs again once the sprite is ready.
    /// </summary>
    void TakeAPhoto() {
        sharePop.gameObject.SetActive(true);
        sharePopText.text = m_sharePopScore.ToString();
        sharePopMask.color = new Color(0, 0, 0, 0);
        sharePopContainer.localScale = Vector3.zero;

        if(sharePopBg.asset == null) {
            sharePopBg.onInited.AddListener(TakeAPhoto);
            sharePopBg.LoadSprite();
            return;
        }
        sharePopRawFood.texture = gameController.FoodScreenShot;

        AudioManager.Instance.PlaySoundEffect("UI/camera");

        // Camera flash: fade in 0.2 s, hold 0.2 s, fade out 0.2 s. Then the mask darkens to half
        // alpha and the card scales in after 0.3 s.
        var seq = DOTween.Sequence();
        seq.Append(sharePopLight.DOFade(1f, .2f));
        seq.AppendInterval(.2f);
        seq.Append(sharePopLight.DOFade(0f, .2f));
        seq.Play();
        seq.OnComplete(() => {
            sharePopMask.DOFade(.5f, .3f);

            AudioManager.Instance.PlaySoundEffect("Sounds/Window pop up");

            sharePopContainer.DOScale(1f, .7f)
                .SetEase(Ease.OutBack)
                .SetDelay(.3f)
                .OnComplete(() => {
                    StartCoroutine(TweenText());
                });
        });
    }

    /// <summary>
    /// After 0.5 s the score climbs by 10 twenty times, 0.1 s apart, so the count lasts two
    /// seconds.
    /// </summary>
    IEnumerator TweenText() {
        yield return new WaitForSeconds(.5f);

        AudioManager.Instance.PlayMusic("Sounds/Like button");

        for(int i = 0; i < 20; i++) {
            m_sharePopScore += 10;
            sharePopText.text = m_sharePopScore.ToString();
            yield return new WaitForSeconds(.1f);
        }

        AudioManager.Instance.StopMusicByPath("Sounds/Like button");

        yield return new WaitForSeconds(.5f);

        AudioManager.Instance.PlaySoundEffect("Sounds/Window pop up");

        // WaitForCompletion makes the coroutine wait for each closing tween in turn.
        yield return sharePopContainer.DOScale(0, .6f).SetEase(Ease.InBack).WaitForCompletion();

        yield return sharePopMask.DOFade(0f, .25f).WaitForCompletion();

        sharePop.gameObject.SetActive(false);

        var sounds = new string[] { "CommVO/Servepage/Thankyou" , "CommVO/Servepage/Creative" , "CommVO/Servepage/Notbad" , "CommVO/Servepage/Thankyou" };

        // Thank-you line chosen by the same index as the greeting.
        AudioManager.Instance.PlaySoundEffect(sounds[m_Index], 1 , .1f);

        children[m_Index].Play("food");

        children[m_Index].transform.DOLocalMoveX(-6f, 3f)
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() => {
                        // m_Index is read here before the increment below, so this removes the
                        // food held by the character who is leaving.
                        Destroy(children[m_Index].transform.Find("slots/hand_l3/__").gameObject);
                        children[m_Index].Play("stand by");
                        children[m_Index].transform.SetLocalPosX(6f);
                        children[m_Index].gameObject.SetActive( false );

                        ++m_Index;
                        // After the fourth character the index wraps and both Back and Next show.
                        // Otherwise the next character comes two seconds later, with Next
                        // available meanwhile.
                        if( m_Index == 4 ) { 
                            m_Index = 0; 
                            uiController.ShowBackButton();
                            uiController.ShowNextButton();
                        } else {
                        Invoke("NextChild", 2f);
                            uiController.ShowNextButton();
                        }
                    });

        yield break;
    }

    #endregion
}
