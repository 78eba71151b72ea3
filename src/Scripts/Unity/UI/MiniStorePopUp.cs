/*
 * Shows a store pop-up over a faded mask, or, when showContent is off, runs a rewarded-ad unlock
 * with no visible content. Start hides and disables every button, fades the mask in, then Inited
 * hands off to ShowAnim, which animates the buttons in and only then enables touches. Purchases,
 * restores and rewarded ads all end in CloseAnim. CloseAnim clears _onWindowClosed first, so
 * callers must start it and only then assign the follow-up action. PluginManager events are
 * subscribed in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using DG.Tweening;
using UnityEngine.EventSystems;

public class MiniStorePopUp : MonoBehaviour {
	/// <summary>
	/// Set in Start, so it refers to the most recently started pop-up and is null before any has
	/// started.
	/// </summary>
	public static MiniStorePopUp Instance;

	public Image mask;
	public RectTransform container;
    /// <summary>
    /// When false, no buttons are shown and ShowAnim goes straight to the rewarded-ad flow.
    /// </summary>
    public bool showContent;
    public Image close;
    public Image fullpack;
    public Image decorapack;
    public Image mainStore;
    public Image free;
    public Image foodPack;
    /// <summary>
    /// Runs after the window closes following a granted free unlock; set through
    /// SetVideoUnlockCallback.
    /// </summary>
    private Action _onFreeCallBack;
	/// <summary>
	/// Run by CloseAnim after the fade-out finishes; CloseAnim resets it on entry, so it must be
	/// assigned after StartCoroutine(CloseAnim()).
	/// </summary>
	private Action _onWindowClosed;
	/// <summary>
	/// Unity runs an IEnumerator Start as a coroutine, so the mask fade below is awaited before any
	/// content loads.
	/// </summary>
	IEnumerator Start () {
		Instance = this;
        mask.color = Color.clear;
        // Touches stay off until ShowAnim finishes, so nothing can be bought while the buttons are
        // still scaling in.
        close.raycastTarget = false;
        fullpack.raycastTarget = false;
        decorapack.raycastTarget = false;
        mainStore.raycastTarget = false;
        free.raycastTarget = false;
        foodPack.raycastTarget = false;
        UpdateButtons();
		close.rectTransform.localScale = Vector3.zero;
		fullpack.rectTransform.localScale = Vector3.zero;
		decorapack.rectTransform.localScale = Vector3.zero;
		mainStore.rectTransform.localScale = Vector3.zero;
		free.rectTransform.localScale = Vector3.zero;
		foodPack.rectTransform.localScale = Vector3.zero;
        // Starts the container at anchored y 1000 so the tween to 0 in ShowAnim slides it into
        // place.
        container.SetAnchoredPosY(1000);
		
		yield return mask.DOFade (0.5f, 0.3f).WaitForCompletion ();
        if (showContent)
        {
            // Content assets are initialised first; Inited runs as the callback once
            // DynamicAsset.Init has finished.
            DynamicAsset.Init(container.GetComponentsInChildren<DynamicAsset>(true), Inited);
        }
        else{
            Inited();
        }
    }
    void Inited()
    {
        StartCoroutine(ShowAnim());
    }
    IEnumerator ShowAnim()
    {
        // With content, the buttons appear in 0.2 s steps: full pack, main store, the active
        // packs, free, then close.
        if (showContent)
        {
            AudioManager.Instance.PlaySoundEffect("Sounds/Window pop up");
            yield return new WaitForSeconds(0.1f);
            yield return container.DOAnchorPosY(0, 0.75f).SetEase(Ease.OutBack).WaitForCompletion();
            fullpack.rectTransform.DOScale(1, 0.75f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                // After its pop-in, the full pack pulses between scale 1 and 0.96, 1.5 s each way,
                // with no end.
                fullpack.rectTransform.DOScale(0.96f, 1.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
            });
            yield return new WaitForSeconds(0.2f);
            mainStore.rectTransform.DOScale(1, 0.75f).SetEase(Ease.OutBack);
            yield return new WaitForSeconds(0.2f);
            if (decorapack.gameObject.activeSelf)
                decorapack.rectTransform.DOScale(1, 0.75f).SetEase(Ease.OutBack);
            if (foodPack.gameObject.activeSelf)
                foodPack.rectTransform.DOScale(1, 0.75f).SetEase(Ease.OutBack);
            yield return new WaitForSeconds(0.2f);
            free.rectTransform.DOScale(1, 0.75f).SetEase(Ease.OutBack);

            // Only after the close button has finished scaling are its listener attached and all
            // buttons enabled.
            yield return close.rectTransform.DOScale(1, 0.5f).SetDelay(0.2f).SetEase(Ease.OutBack).WaitForCompletion();
            close.GetComponent<UITouchScale>().onTouchClick.AddListener(() => StartCoroutine(CloseAnim()));
            close.raycastTarget = true;
            fullpack.raycastTarget = true;
            decorapack.raycastTarget = true;
            mainStore.raycastTarget = true;
            free.raycastTarget = true;
            foodPack.raycastTarget = true;
            // Runs after the blanket enable so packs the player already owns go grey and
            // untouchable again.
            UpdateButtons();

        }
        else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            OnVideoRewards(string.Empty, 1, false);
        }
        else if (PluginManager.Instance.adsPlugin.ShowAd(2722))
        {
            // Unsubscribing before subscribing keeps the handler registered once, even if this
            // path runs again.
            PluginManager.Instance.OnAdsRemoveHandler -= OnAdsRemoveHandler;
            PluginManager.Instance.OnAdsRemoveHandler += OnAdsRemoveHandler;
        }
        else
        {
			// When no ad can be shown, the player is alerted and the pop-up closes without a
			// reward.
			PluginManager.Instance.internalSDk.popAlertDialog("Unlocking requires an internet connection yet it seems like you are not connected to the internet. Please check your settings or try again later.");
            StartCoroutine(CloseAnim());
        }
    }

    /// <summary>
    /// Only a rewarded-video event grants the unlock, and the handler unsubscribes first so it
    /// fires once.
    /// </summary>
    private void OnAdsRemoveHandler(AdType type)
    {
        if(type == AdType.rewardedVideoAd)
        {
            PluginManager.Instance.OnAdsRemoveHandler -= OnAdsRemoveHandler;
            OnVideoRewards(string.Empty, 1, false);
        }
    }

    public void SetVideoUnlockCallback(Action callback){
		_onFreeCallBack = callback;
	}

	/// <summary>
	/// Full version greys out and disables every paid pack and the free button; otherwise each
	/// owned pack is disabled on its own.
	/// </summary>
	void UpdateButtons(){
		if(GameManager.GetUnlockFullVersion()){
			fullpack.color = Color.gray;
			decorapack.color = Color.gray;
			foodPack.color = Color.gray;
			free.color = Color.gray;
			fullpack.raycastTarget = false;
			decorapack.raycastTarget = false;
			foodPack.raycastTarget = false;
			free.raycastTarget = false;
		}else{
			if(GameManager.GetUnlockAllFoods()){
				foodPack.color = Color.gray;
				foodPack.raycastTarget = false;
			}
			if(GameManager.GetUnlockAllDecora()){
				decorapack.color = Color.gray;
				decorapack.raycastTarget = false;
			}
		}
	}

	void OnEnable(){
		PluginManager.Instance.OnPurchaseSuccessEvent += OnPurchaseSuccess;
		PluginManager.Instance.OnRestoreQuerySuccessEvent += OnRestoreQuerySuccess;
        PluginManager.Instance.OnStartIapEvent += OnProductRequestBegin;
        PluginManager.Instance.OnEndIapEvent += OnProductRequestEnd;
	}
	
	void OnDisable(){
		PluginManager.Instance.OnPurchaseSuccessEvent -= OnPurchaseSuccess;
		PluginManager.Instance.OnRestoreQuerySuccessEvent -= OnRestoreQuerySuccess;
        PluginManager.Instance.OnStartIapEvent -= OnProductRequestBegin;
        PluginManager.Instance.OnEndIapEvent -= OnProductRequestEnd;
        PluginManager.Instance.OnAdsRemoveHandler -= OnAdsRemoveHandler;
    }

    private void OnProductRequestBegin()
    {
        BlockLayer.Show("BlockLayer");
    }

    private void OnProductRequestEnd()
    {
        BlockLayer.Remove();
    }

    /// <summary>
    /// SKUs that match none of the three are ignored.
    /// </summary>
    void OnPurchaseSuccess(string iapId){
		if (iapId.Equals (GameManager.sku_full_version)) {
			BuyFullVersionSuccess();
		} else if (iapId.Equals (GameManager.sku_all_foods)) {
			BuyAllFoodsSuccess();
		} else if (iapId.Equals (GameManager.sku_all_decora)) {
			BuyAllDecoraSuccess ();
		}
	}

	/// <summary>
	/// Restores are replayed as purchases; the loop stops at the full version because it already
	/// unlocks foods and decora. Example: [foods, full, decora] handles foods and full, then stops.
	/// </summary>
	void OnRestoreQuerySuccess(string[] iapIds){
		if (iapIds != null && iapIds.Length > 0) {
			for(int i=0;i<iapIds.Length ;i++){
				string iapId = iapIds[i];
				OnPurchaseSuccess(iapId);
				if (iapId.Equals (GameManager.sku_full_version)) {
					break;
				}
			}
		}
	}

	//全部购买
	public void OnClickFullVersionBtn(){
        // The editor skips the store and the network check.
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            BuyFullVersionSuccess();
        }
        else
        {
            if (!PluginManager.netAvailable)
            {
                PluginManager.Instance.internalSDk.popAlertDialog("Network is NOT available.");
                return;
            }
            // BlockLayer appears and disappears through the start and end IAP events subscribed in
            // OnEnable.
            PluginManager.Instance.PurchaseById(GameManager.sku_full_version);
        }
    }

    //食物大礼包
    public void OnClickFoodPack()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            BuyFullVersionSuccess();
        }
        else
        {
            if (!PluginManager.netAvailable)
            {
                PluginManager.Instance.internalSDk.popAlertDialog("Network is NOT available.");
                return;
            }
            PluginManager.Instance.PurchaseById(GameManager.sku_all_foods);
        }
    }

    //装饰品大礼包
    public void OnClickAllDecora()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            BuyAllDecoraSuccess();
        }
        else
        {
            if (!PluginManager.netAvailable)
            {
                PluginManager.Instance.internalSDk.popAlertDialog("Network is NOT available.");
                return;
            }
            PluginManager.Instance.PurchaseById(GameManager.sku_all_decora);
        }
    }

    /// <summary>
    /// Dispatches both unlock events and marks ads removed, then refreshes the buttons and closes.
    /// </summary>
    void BuyFullVersionSuccess(){
		Messenger.DispatchEvent("unlock_foods");
		Messenger.DispatchEvent("unlock_decora");
		PluginManager.Instance.IsAdRemovedByIAP = true;
		UpdateButtons();
		StartCoroutine (CloseAnim ());
	}

	void BuyAllDecoraSuccess(){
		UpdateButtons();
		Messenger.DispatchEvent("unlock_decora");
		StartCoroutine (CloseAnim ());
	}

	void BuyAllFoodsSuccess(){
		UpdateButtons();
		Messenger.DispatchEvent("unlock_foods");
		StartCoroutine (CloseAnim ());
	}

	//免费获取
	public void OnClickGetFree(){
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            OnVideoRewards(string.Empty, 1, false);
        }
        else if (PluginManager.Instance.ShowRewardAdOrShowCrossIfRewardNotReady())
        {
            PluginManager.Instance.OnAdsRewardAction = OnVideoRewards;
        }
    }

    /// <summary>
    /// A skipped ad grants nothing. Otherwise the close starts first, and the free callback is set
    /// up afterwards, so the reset at the start of CloseAnim does not erase it.
    /// </summary>
    void OnVideoRewards(string arg1, int arg2, bool skip)
    {
        if (!skip)
        {
            StartCoroutine(CloseAnim());
            _onWindowClosed = () =>
            {
                if (_onFreeCallBack != null)
                {
                    _onFreeCallBack();
                }
            };
        }
    }

	//主商店
    public void OnClickMainStore()
    {
        StartCoroutine(CloseAnim());
        // Assigned after StartCoroutine, because CloseAnim clears _onWindowClosed before its first
        // yield.
        _onWindowClosed = () => StorePopUp.Show();
    }

    public void OnClickClose()
    {
        StartCoroutine(CloseAnim());
    }
    IEnumerator CloseAnim(){
        // Touches go off at once so a second tap cannot start another close or purchase during the
        // animation.
        close.raycastTarget = false;
        fullpack.raycastTarget = false;
        decorapack.raycastTarget = false;
        mainStore.raycastTarget = false;
        free.raycastTarget = false;
        foodPack.raycastTarget = false;
		_onWindowClosed = null;
		// Clears the ad reward and ad-removal hooks so no later ad event reaches this window.
		PluginManager.Instance.OnAdsRewardAction = null;
		PluginManager.Instance.OnAdsRemoveHandler -= OnAdsRemoveHandler;
		if (showContent){
			yield return new WaitForSeconds (0.5f);
			yield return container.DOScale (0, 0.6f).SetEase (Ease.InBack).WaitForCompletion ();
		}
		yield return mask.DOFade (0, 0.3f).WaitForCompletion ();
		// The follow-up runs only after the fade, right before the object is destroyed.
		if(_onWindowClosed != null){
			_onWindowClosed();
		}
        Destroy (this.gameObject);
    }

    public static MiniStorePopUp Show()
    {
        // Loads the prefab from Resources and parents it to the object tagged Canvas.
        MiniStorePopUp win = Instantiate<MiniStorePopUp>(Resources.Load<MiniStorePopUp>("CCATS1072/MiniStore"));
		win.transform.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform);
		// SetParent keeps the world position by default, so scale and local position are reset to
		// sit the pop-up at the canvas centre.
		win.transform.localScale = Vector3.one;
		win.transform.localPosition = Vector3.zero;
        return win;
    }
}
