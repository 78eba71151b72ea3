// Stand-in for the ads / in-app purchase / network plugin (PluginManager, AdType, SkuType, AndroidHelper): answers "no" unless a test says otherwise.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum AdType { FullScreen, RewardVideo, rewardedVideoAd }
public enum SkuType { INAPP }

public class PluginManager
{
    static PluginManager instance;
    public static PluginManager Instance => instance ??= new PluginManager();
    public static bool netAvailable;

    public static void Reset()
    {
        instance = null;
        netAvailable = false;
    }

    public readonly List<string> purchased = new List<string>();
    public bool rewardReady;
    public bool rateAsked;
    public readonly AdsPlugin adsPlugin = new AdsPlugin();
    public readonly InternalSdk internalSDk = new InternalSdk();

    public bool IsAdRemovedByIAP;
    public Action<AdType> OnAdsShowHandler;
    public Action<AdType> OnAdsRemoveHandler;
    public Action<string> OnPurchaseSuccessEvent;
    public Action<string[]> OnRestoreQuerySuccessEvent;
    public Action OnStartIapEvent;
    public Action OnEndIapEvent;
    public Action<string, int, bool> OnAdsRewardAction;

    public bool IsPurchased(string sku) => purchased.Contains(sku);

    public void PurchaseById(string sku) => PurchaseById(sku, SkuType.INAPP);

    public void PurchaseById(string sku, SkuType type)
    {
        OnStartIapEvent?.Invoke();
        OnEndIapEvent?.Invoke();
    }

    public void RestoreAllPurchases()
    {
        OnStartIapEvent?.Invoke();
        OnRestoreQuerySuccessEvent?.Invoke(purchased.ToArray());
        OnEndIapEvent?.Invoke();
    }

    public bool ShowRewardAdOrShowCrossIfRewardNotReady() => rewardReady;

    public void AddNetworkCheckCallBack(Action<bool> callback) => callback?.Invoke(netAvailable);

    public void QuitGame() => Application.Quit();

    public void RateUs() => rateAsked = true;
}

public class AdsPlugin
{
    public bool ready;
    public readonly List<int> asked = new List<int>();

    public bool ShowAd(int placementId)
    {
        asked.Add(placementId);
        return ready;
    }
}

public class InternalSdk
{
    public readonly List<string> alerts = new List<string>();

    public void popAlertDialog(string message)
    {
        alerts.Add(message);
        Debug.Log(message);
    }
}

public static class AndroidHelper
{
    public static AndroidJavaObject getIapManagerAndroidObject() => new AndroidJavaObject("IapManager");
}
