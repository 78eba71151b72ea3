/*
 * Runs the launch splash and picks store purchase ids. Start writes the iOS ids into GameManager,
 * then overwrites them on Android with either the gp_ or amazon_ set depending on a static
 * platformCode read through AndroidHelper. It hides the cat and its caption, then waits for the
 * network check callback before starting Next. Next scales the cat in, reveals the caption, sets
 * the resource search path, loads a shared sprite asset from StreamingAssets, and only in that
 * load's callback starts loading the home scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LaunchManager : MonoBehaviour
{
    public Transform cat;
    public Transform catWord;

    [Header("ios iap id")]
    public string ios_full_version;
    public string ios_all_foods;
    public string ios_all_decora;
    public string ios_no_ads;

    [Header("google play iap id")]
    public string gp_full_version;
    public string gp_all_foods;
    public string gp_all_decora;
    public string gp_no_ads;

    [Header("amazon iap id")]
    public string amazon_full_version;
    public string amazon_all_foods;
    public string amazon_all_decora;
    public string amazon_no_ads;

    void Start()
    {
        // iOS ids are the default for every platform other than Android; Trim strips stray
        // whitespace from inspector values.
        GameManager.sku_full_version = ios_full_version.Trim();
        GameManager.sku_all_foods = ios_all_foods.Trim();
        GameManager.sku_all_decora = ios_all_decora.Trim();
        GameManager.sku_no_ads = ios_no_ads.Trim();

        if (Application.platform == RuntimePlatform.Android)
        {
            var platformCode = AndroidHelper.getIapManagerAndroidObject().GetStatic<int>("platformCode");
            // Only a platformCode of exactly 32 selects the gp_ ids; any other Android value
            // selects the amazon_ ids.
            if(platformCode == 32)
            {
                GameManager.sku_full_version = gp_full_version.Trim();
                GameManager.sku_all_foods = gp_all_foods.Trim();
                GameManager.sku_all_decora = gp_all_decora.Trim();
                GameManager.sku_no_ads = gp_no_ads.Trim();
            }else{
                GameManager.sku_full_version = amazon_full_version.Trim();
                GameManager.sku_all_foods = amazon_all_foods.Trim();
                GameManager.sku_all_decora = amazon_all_decora.Trim();
                GameManager.sku_no_ads = amazon_no_ads.Trim();
            }
        }

        // Both start invisible so Next can grow them in; the caption only collapses vertically.
        catWord.SetLocalScaleY(0f);
        cat.localScale = Vector3.zero;

        // Next begins only after the network check reports back; the results value is not
        // inspected.
        PluginManager.Instance.AddNetworkCheckCallBack((results) =>
        {
            StartCoroutine(Next());
        });
    }

    IEnumerator Next()
    {
         yield return new WaitForSeconds(0.12f);
        // Grows the cat from zero to scale 50 over 0.6 s.
        yield return cat.DOScale(50, 0.6f).SetEase(Ease.OutBack).WaitForCompletion();
        // After a 0.5 s delay, the caption unfolds vertically to full height.
        yield return catWord.DOScaleY(1, 0.6f).SetEase(Ease.OutBack).SetDelay(0.5f).WaitForCompletion();


        // The search path is set before LoadAsset, which comes after it.
        ResManager.Instance.searchPath = "SOLTEVAN1072/";
        ResManager.Instance.LoadAsset(new ResManager.Asset
        (
            "UI/CommUI.xml",
            ResManager.AssetType.Sprites,
            ResManager.AssetPath.StreamingAssets,
            true
        ), (obj) =>
        {
            // The home scene is requested only once the sprite asset has loaded, with a 3 s
            // loading screen that hides its icon.
            SceneLoading.Create("SOLTEVAN1072_HomePage", 3f).showIcon = false;
        },null);
    }
}
