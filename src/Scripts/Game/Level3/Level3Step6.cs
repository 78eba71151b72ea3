/*
 * Runs the baking step. Init finds the chosen mould child under this object, sets a mixture image
 * and a shadow mask on each of its five parts from the selected colors, and reports ready through
 * the DynamicAsset group. Show opens the oven door, moves and shrinks the mould into the oven, and
 * then shows the oven pop-up. When that pop-up completes, LoadBaked loads the baked textures and
 * runs StartOven. StartOven blends each part from raw to baked frame by frame, then opens the
 * door, brings the mould out and calls Complete. The mould name and colors come from the Level3 or
 * Level4 page manager, depending on the type of gameController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class Level3Step6 : BaseStep
{
    [Space]
    public ParticleSystem completeParticle;
    public OvenPopUpController ovenPopUp;
    /// <summary>
    /// Set in Init and used by every later stage, so Init must run before Show.
    /// </summary>
    private Transform m_modul;
    public Transform oven;

    public override void Init(Action onInited)
    {
        if (gameController is Level3GameController)
        {
            // The child's name is "Mould" plus the selected name, so a selected name of "2" finds
            // "Mould2".
            m_modul = transform.Find("Mould" + Level3PageManager.Instance.gameController.selectedModulName);
        }
        else if (gameController is Level4GameController)
        {
            m_modul = transform.Find("Mould" + Level4PageManager.Instance.gameController.selectedModulName);
        }

        // The parts are children named "1" to "5", and selectedColors is read at indexes 0 to 4,
        // so it needs at least five entries.
        for (int i = 0; i < 5; i++)
        {
            string imgIndex = string.Empty;
            if (gameController is Level3GameController)
            {
                imgIndex = Level3PageManager.Instance.gameController.selectedColors[i];
            }
            else if (gameController is Level4GameController)
            {
                imgIndex = Level4PageManager.Instance.gameController.selectedColors[i];
            }

            // An empty color entry falls back to "0", so it loads mixture0.png.
            if (imgIndex == string.Empty)
                imgIndex = "0";

            Transform part = m_modul.Find((i + 1).ToString());
            part.GetComponent<DynamicAsset>().url = "Level3/5/mixture" + imgIndex + ".png";

            // The mask path uses the lowercase mould name and the part number, so the first part
            // of "Mould2" gives "Level3/5/mould2_shadow1.png". The callback uses the part found in
            // its own iteration.
            var assetName = "Level3/5/" + m_modul.name.ToLower() + "_shadow" + (i + 1) + ".png";
            ResManager.Instance.LoadAsset(
                new ResManager.Asset(assetName, ResManager.AssetType.Texture2D, ResManager.AssetPath.StreamingAssets),
                (obj) =>
                {
                    part.GetComponent<BreadController>().SetMask(obj.texture);
                });
        }

        // onInited is passed on here rather than called directly. The mask loads above are
        // separate calls and are not part of this group.
        DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);

        // Baking starts from the pop-up's completion, not from Show.
        ovenPopUp.onComplete = () =>
        {
            LoadBaked();
        };
    }

    public override void Show()
    {
        StartCoroutine(ShowAnim());
    }

    public override void Complete()
    {
        if (completeParticle != null)
        {
            completeParticle.Play();
        }

        uiController.ShowNextButton();
        onComplete?.Invoke();
    }

    public override void Clear(Action onCleared)
    {
        base.Clear(onCleared);
        onCleared?.Invoke();
    }

    IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(0.5f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Open and close door");
        oven.Find("Door").GetComponent<DynamicAsset>().url = "Level3/6/oven_door1.png";
        yield return new WaitForSeconds(0.5f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1f, 0.1f);
        // The mould jumps to local (0,1,-3) with a height of 4 over 1.5 s. Its z is then set to
        // -1, and it drops to world y -0.47 while scaling to 0.63. Both tweens take 0.5 s, and
        // only the scale tween is awaited.
        yield return m_modul.DOLocalJump(new Vector3(0, 1, -3), 4, 1, 1.5f).SetDelay(0.2f).WaitForCompletion();
        m_modul.SetPosZ(-1);
        m_modul.DOMoveY(-0.47f, 0.5f);
        yield return m_modul.DOScale(0.63f, 0.5f).WaitForCompletion();
        // Swapping back to door image 0 closes the door after the mould is in.
        oven.Find("Door").GetComponent<DynamicAsset>().url = "Level3/6/oven_door0.png";
        ovenPopUp.gameObject.SetActive(true);
        AudioManager.Instance.PlaySoundEffect("VO/Then bake your food about 30 minutes");
    }

    void LoadBaked()
    {
        var assets = new List<ResManager.Asset>();
        for (int i = 0; i < 5; i++)
        {
            string imgIndex = string.Empty;
            if (gameController is Level3GameController)
            {
                imgIndex = Level3PageManager.Instance.gameController.selectedColors[i];
            }
            else if (gameController is Level4GameController)
            {
                imgIndex = Level4PageManager.Instance.gameController.selectedColors[i];
            }

            if (imgIndex == string.Empty)
                imgIndex = "0";

            var assetName = "Level3/6/oven_mixture" + imgIndex + ".png";
            assets.Add(new ResManager.Asset(assetName, ResManager.AssetType.Texture2D,
                ResManager.AssetPath.StreamingAssets));
        }

        // In the callback each texture is read back by the same name and path built above, so the
        // two paths must match.
        ResManager.Instance.LoadGroup(assets.ToArray(),
            (obj) =>
            {
                for (int i = 0; i < 5; i++)
                {
                    string imgIndex = string.Empty;
                    if (gameController is Level3GameController)
                    {
                        imgIndex = Level3PageManager.Instance.gameController.selectedColors[i];
                    }
                    else if (gameController is Level4GameController)
                    {
                        imgIndex = Level4PageManager.Instance.gameController.selectedColors[i];
                    }

                    if (imgIndex == string.Empty)
                        imgIndex = "0";

                    var part = m_modul.Find((i + 1).ToString());
                    var assetName = "Level3/6/oven_mixture" + imgIndex + ".png";
                    part.GetComponent<BreadController>().SetBlendTex(ResManager.Instance
                        .GetAsset(assetName, ResManager.AssetPath.StreamingAssets).texture);
                }

                // Baking starts only after the whole group has loaded.
                StartCoroutine(StartOven());
            });
    }

    IEnumerator StartOven()
    {
        var time = oven.Find("TriggleTime");
        var temp = oven.Find("TriggleTemperature");
        // Both dials turn to -180 at the same time, but only the temperature dial is awaited.
        time.DOLocalRotate(new Vector3(0, 0, -180f), 0.5f).SetDelay(0.1f);
        yield return temp.DOLocalRotate(new Vector3(0, 0, -180f), 0.5f).SetDelay(0.1f).WaitForCompletion();
        AudioManager.Instance.PlayMusic("Sounds/Freezer running", 1, true);

        SpriteRenderer light = oven.Find("light").GetComponent<SpriteRenderer>();
        light.color = new Color(1, 1, 1, 0);
        light.gameObject.SetActive(true);
        // The light pulses without end until DOKill stops it after the loop.
        light.DOFade(1, 0.5f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        m_modul.GetComponentInChildren<ParticleSystem>().Play();

        // blendVal rises by 0.002 each frame, so the loop runs about 500 frames, roughly 8 s at 60
        // fps.
        float blendVal = 0;
        while (blendVal < 1)
        {
            if (blendVal > 1)
            {
                blendVal = 1;
            }

            // The time dial turns back from -180 toward 0 as baking goes on; at blendVal 0.5 it is
            // at -90.
            time.localEulerAngles = new Vector3(0, 0, -180 + blendVal * 180);

            for (int i = 0; i < 5; i++)
            {
                var part = m_modul.Find((i + 1).ToString());
                part.GetComponent<BreadController>().SetBlendValue(blendVal);
            }

            yield return new WaitForEndOfFrame();

            blendVal += 0.002f;
        }

        light.DOKill();
        
        AudioManager.Instance.PlaySoundEffect("Sounds/Ding");
        AudioManager.Instance.StopMusicByPath("Sounds/Freezer running");
        yield return light.DOFade(0, 0.5f).WaitForCompletion();
        oven.Find("Door").GetComponent<DynamicAsset>().url = "Level3/6/oven_door1.png";
        AudioManager.Instance.PlaySoundEffect("Sounds/Open and close door");
        yield return new WaitForSeconds(0.1f);
        AudioManager.Instance.PlaySoundEffect("CommVO/Great");

        // Stops any tweens still running on the mould before it moves up to world (0,2,-3), back
        // down to (0,0,-3), and then returns to full scale.
        m_modul.DOKill();
        yield return m_modul.DOMove(new Vector3(0, 2, -3), 0.5f).SetEase(Ease.OutSine).WaitForCompletion();
        yield return m_modul.DOMove(new Vector3(0, 0, -3), 0.5f).SetDelay(0.1f).SetEase(Ease.OutSine)
            .WaitForCompletion();
        yield return m_modul.DOScale(Vector3.one, 1).SetDelay(0.1f).SetEase(Ease.OutCubic).WaitForCompletion();
        yield return new WaitForSeconds(0.2f);
        // Complete plays the particle if one is assigned, shows the next button and fires
        // onComplete.
        Complete();
    }
}
