/*
 * Captures the food scene as a texture, then lets the player either serve the dish or eat it by
 * tapping bites out of it. Init finds the UI buttons and, on the first run only, waits for any
 * child DynamicAsset objects before starting the Capture coroutine. Capture renders the screenshot
 * layer with a temporary camera, crops the zone between two marker transforms, and hands the
 * texture to the eat painter and gameController before calling the stored callback. Show pops in
 * the Serve and Eat buttons. OnClickEat arms tapping, which Update turns into bites until over 90%
 * is eaten; Eat Again then replays the same texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;

public class SelectServeAndEatStep : BaseStep
{
    [Space]
    public RenderTexturePainter eatPainter;

    public Transform camereZoneLeftTop;
    public Transform camereZoneRightBottom;
    public Transform screenShotLayer;
    public Transform[] excludeLayers;
    public RectTransform uiCanvas;
    public ParticleSystem breadParticle;

    /// <summary>
    /// Gates tap handling in Update: false in Show and on completion, true only after the Eat or
    /// Eat Again flow.
    /// </summary>
    private bool m_CanEat;
    /// <summary>
    /// Set on the first bite and never cleared here, so after any bite Clear skips its voice line.
    /// </summary>
    private bool m_Eated;
    private PaintCompleteChecker m_Check;
    private Transform m_BtnServe;
    private Transform m_BtnEat;
    private Transform m_BtnEatAgain;

    private Transform m_TapToEat;
    /// <summary>
    /// World-space centre of the captured rect, computed in Capture and used by Show to place the
    /// painter over the food.
    /// </summary>
    private Vector3 _centerWorldPos;
    private Texture2D m_FoodTexture;
    /// <summary>
    /// Kept because capture finishes frames later; invoked at the end of Capture.
    /// </summary>
    private Action _onInited;

    public override void Init(Action onInited)
    {
        gameController.dragTip.gameObject.SetActive(false);
        m_BtnServe = uiCanvas.Find("BtnServe");
        m_BtnEat = uiCanvas.Find("BtnEat");
        m_BtnEatAgain = uiCanvas.Find("BtnEatAgain");

        m_TapToEat = uiCanvas.Find("BtnTapToEat");

        // Buttons start at scale zero so Show and the click handlers can tween them in and out.
        m_BtnServe.localScale = Vector3.zero;
        m_BtnEat.localScale = Vector3.zero;
        m_BtnEatAgain.localScale = Vector3.zero;
        // A texture from an earlier Init means capture already ran, so readiness is reported at
        // once.
        if (m_FoodTexture)
        {
            onInited();
            return;
        }
        _onInited = onInited;

        // Dynamic assets must finish initialising before capture, or the screenshot would miss
        // them.
        var dynamicAssets = GetComponentsInChildren<DynamicAsset>();
        if(dynamicAssets != null && dynamicAssets.Length > 0)
        {
            DynamicAsset.Init(dynamicAssets, () =>
            {
                StartCoroutine(Capture());
            });
        }
        else
        {
            StartCoroutine(Capture());
        }
    }

    IEnumerator Capture()
    {
        var captureLayer = LayerMask.NameToLayer("CaptureLayer");
        var defaultLayer = LayerMask.NameToLayer("Default");
        // The whole screenshot hierarchy, inactive children included, moves to the capture layer;
        // excluded objects are then moved back to Default, so they stay out of the image even when
        // nested inside it.
        screenShotLayer.gameObject.layer = captureLayer;
        foreach (var child in screenShotLayer.GetComponentsInChildren<Transform>(true))
        {
            child.gameObject.layer = captureLayer;
        }
        foreach(var layer in excludeLayers)
        {
            layer.gameObject.layer = defaultLayer;
        }
        yield return new WaitForEndOfFrame();
        RenderTexture rt = RenderTexture.GetTemporary(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
        rt.autoGenerateMips = false;
        Graphics.SetRenderTarget(rt);
        // Clearing to transparent white leaves alpha 0 wherever no food is drawn.
        GL.Clear(true, true, new Color(1.0f, 1.0f, 1.0f, 0.0f));
        RenderTexture.active = null;
        yield return new WaitForEndOfFrame();

        GameObject go = new GameObject("___");
        go.transform.position = Camera.main.transform.position;
        var camera = go.AddComponent<Camera>();
        // Depth-only clearing keeps the transparent clear instead of filling the background.
        camera.clearFlags = CameraClearFlags.Depth;
        camera.cullingMask = 1 << captureLayer;
        camera.orthographic = Camera.main.orthographic;
        camera.orthographicSize = Camera.main.orthographicSize;
        // Copying the main camera's position and orthographic settings makes main-camera screen
        // points address the same pixels in rt.
        camera.transform.position = Camera.main.transform.position;

        camera.targetTexture = rt;
        camera.Render();
        camera.targetTexture = null;
        DestroyImmediate(go);

        // Screen space starts bottom-left, so the rect begins at the left x and the bottom y. With
        // leftTop (100, 700) and rightBottom (500, 300), the rect is x 100, y 300, 400 by 400,
        // centred at (300, 500).
        Vector3 leftTop = Camera.main.WorldToScreenPoint(camereZoneLeftTop.position);
        Vector3 rightBottom = Camera.main.WorldToScreenPoint(camereZoneRightBottom.position);
        Rect rect = new Rect();
        rect.x = leftTop.x;
        rect.y = rightBottom.y;
        rect.width = Mathf.RoundToInt(rightBottom.x - leftTop.x);
        rect.height = Mathf.RoundToInt(leftTop.y - rightBottom.y);
        _centerWorldPos = Camera.main.ScreenToWorldPoint(rect.center);
        // ReadPixels copies from the active render target, so rt must be bound again.
        Graphics.SetRenderTarget(rt);
        m_FoodTexture = new Texture2D(Mathf.RoundToInt(rect.width), Mathf.RoundToInt(rect.height), TextureFormat.RGBA32, false);
        m_FoodTexture.ReadPixels(rect, 0, 0, false);
        m_FoodTexture.Apply();
        RenderTexture.active = null;

        RenderTexture.ReleaseTemporary(rt);
        // Brush size follows screen height relative to 1024, floored at 1: 2048 px gives 2, while
        // 768 px gives 1.
        eatPainter.brushScale = Screen.height / 1024.0f;
        if (eatPainter.brushScale < 1)
        {
            eatPainter.brushScale = 1f;
        }
        eatPainter.useSourceTexSize = true;
        eatPainter.sourceTexture = m_FoodTexture;
        eatPainter.Init();
        // World width of the capture zone over the mesh width, divided by this object's lossy x
        // scale, sizes the painter to the zone. A zone of 8 units, a mesh of 2 and a lossy scale
        // of 2 give 2.
        var sc = ((camereZoneRightBottom.position.x - camereZoneLeftTop.position.x) / eatPainter.GetComponent<MeshFilter>().sharedMesh.bounds.size.x) / transform.lossyScale.x;
        eatPainter.transform.localScale = new Vector3(sc, sc, 1);
        yield return new WaitForEndOfFrame();
        // The screenshot and scale are stored on gameController for use outside this step.
        gameController.FoodScreenShot = m_FoodTexture;
        gameController.foodScale = sc;

        _onInited();
    }

    public override void Show()
    {
        m_CanEat = false;
        // ScreenToWorldPoint returns the camera's depth, so z is zeroed to keep the painter on the
        // z = 0 plane.
        _centerWorldPos.z = 0f;
        eatPainter.transform.position = _centerWorldPos;
        m_BtnServe.gameObject.SetActive(true);
        m_BtnEat.gameObject.SetActive(true);
        m_BtnServe.DOScale(1f, 0.7f).SetDelay(0.1f).SetEase(Ease.OutBack);
        m_BtnEat.DOScale(1f, 0.7f).SetDelay(0.1f).SetEase(Ease.OutBack);
        AudioManager.Instance.PlaySoundEffect("Sounds/Window pop up", delay: 0.1f);
        AudioManager.Instance.PlaySoundEffect("VO/Do you want to eat the food or serve it to customers", delay: 0.1f);
        uiController.ShowNextButton(0.1f);
        // Back returns to the choice. It restores the Eat and Serve buttons, hides Eat Again and
        // clears the bitten canvas, while whiteBlock blocks input until the Serve tween ends.
        uiController.OnBackClick = () =>
        {
            uiController.whiteBlock.gameObject.SetActive(true);
            uiController.HideBackButton(0f);
            uiController.HideNextButton(0f);
            m_BtnEat.DOScale(1f, 0.6f).SetEase(Ease.OutBack);
            m_BtnServe.DOScale(1f, 0.6f).SetEase(Ease.OutBack).OnComplete(() => {
                uiController.whiteBlock.gameObject.SetActive(false);
            });
            m_BtnEatAgain.DOScale(0f, 0.6f).SetEase(Ease.InBack);
            eatPainter.ResetCanvas();
        };
    }

    public override void Complete()
    {
    }

    public override void Clear(Action onCleared)
    {
        uiController.HideBackButton(0f);
        uiController.HideNextButton(0f);
        // Stops any running whiteBlock tween and leaves it fully transparent.
        uiController.whiteBlock.DOKill(false);
        uiController.whiteBlock.color = new Color(1, 1, 1, 0);
        uiController.OnBackClick = null;
        if (!m_Eated)
        {
            AudioManager.Instance.PlaySoundEffect("VO/Voila cant wait to try",delay: 0f);
        }
        onCleared();
    }

    private void Update()
    {
        // Only a left press that is not over UI counts as a bite.
        if (m_CanEat && Input.GetMouseButtonDown(0) && !InputUtil.CheckMouseOnUI())
        {
            breadParticle.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            breadParticle.Play();
            m_TapToEat.gameObject.SetActive(false);
            m_Eated = true;
            m_TapToEat.gameObject.SetActive(false);
            eatPainter.ClickDraw(Input.mousePosition, null, null, eatPainter.brushScale);
            // Progress is read before the checker draws, so a change means this tap removed new
            // area and earns a bite sound, with roughly a one-in-five chance of the alternate one.
            var progress = m_Check.Progress;
            m_Check.ClickDraw(Input.mousePosition);

            if(m_Check.Progress != progress)
            {
                if(UnityEngine.Random.value > 0.8f)
                    AudioManager.Instance.PlayMusic("Sounds/Monster eat");
                else
                    AudioManager.Instance.PlayMusic("Sounds/BITE");
            }
            // Above 90% the food counts as eaten: tapping stops, and Eat Again, Next and Back
            // appear.
            if (m_Check.Progress > 0.9f)
            {
                m_CanEat = false;
                eatPainter.ShowScribbleComplete();
                m_BtnEatAgain.gameObject.SetActive(true);
                uiController.whiteBlock.gameObject.SetActive(true);
                AudioManager.Instance.PlaySoundEffect("Sounds/Burp", delay: 0);
                m_BtnEatAgain.DOScale(1f, 0.6f).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    uiController.whiteBlock.gameObject.SetActive(false);
                });
                AudioManager.Instance.PlaySoundEffect("Sounds/Window pop up", delay: 0);
                uiController.ShowNextButton(0f);
                uiController.ShowBackButton(0f);
            }
        }
    }

    public void OnClickEat()
    {
        AudioManager.Instance.PlaySoundEffect("Sounds/Claps", delay: 0);
        uiController.HideNextButton(0f);
        uiController.whiteBlock.gameObject.SetActive(true);
        // Both buttons shrink after a 0.5 s delay; only the Serve tween's completion continues the
        // flow.
        m_BtnEat.DOScale(0f, 0.5f).SetDelay(0.5f).SetEase(Ease.InBack);
        m_BtnServe.DOScale(0f, 0.5f).SetDelay(0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            m_TapToEat.gameObject.SetActive(true);
            // On the first Eat, the checker is fetched and seeded from the captured texture, pen
            // texture and brush scale; later Eats only reset it.
            if(m_Check == null)
            {
                m_Check = eatPainter.GetComponent<PaintCompleteChecker>();
                m_Check.canResetData = true;
                m_Check.Reset();
                m_Check.SetDataByTexture(m_FoodTexture, eatPainter.penTex, eatPainter.brushScale);
            }
            else
            {
                m_Check.Reset();
            }
            m_CanEat = true;
            uiController.whiteBlock.gameObject.SetActive(false);
            m_TapToEat.gameObject.SetActive(true);
            uiController.HideBackButton(0f);
        });
    }

    public void OnClickServe()
    {
        uiController.HideNextButton(0f);
        uiController.whiteBlock.gameObject.SetActive(true);
        // Same shrink timing as Eat, but its completion hands control to the serve step.
        AudioManager.Instance.PlaySoundEffect("Sounds/Yo Ho", delay: 0);
        m_BtnEat.DOScale(0f, 0.5f).SetDelay(0.5f).SetEase(Ease.InBack);
        m_BtnServe.DOScale(0f, 0.5f).SetDelay(0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameController.ToServeStep();
        });
    }

    public void OnClickEatAgain()
    {
        uiController.HideNextButton(0f);
        eatPainter.ResetCanvas();
        m_BtnEatAgain.transform.DOScale(0f, 0.6f).SetEase(Ease.InBack);
        // m_Check already exists here, because Eat Again only appears after a completed eat that
        // began in OnClickEat.
        m_Check.Reset();
        m_CanEat = true;
        uiController.HideBackButton(0f);
    }

    private void OnDestroy()
    {
        // The texture was created with new, so it is destroyed explicitly along with the step.
        if (m_FoodTexture)
        {
            DestroyImmediate(m_FoodTexture);
        }
    }
}
