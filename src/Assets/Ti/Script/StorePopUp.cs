/*
 * Store panel. Start clears the mask, parks the container 1000 units up, zeroes the six buttons
 * and turns off their raycasts. After the mask fades in, it waits for DynamicAsset to initialise
 * the container's children. The Inited callback then runs ShowAnim, which slides the panel in and
 * pops the buttons one after another. Purchase clicks check the network and ask PluginManager to
 * buy. Results arrive through PluginManager events subscribed in OnEnable. They are routed by sku
 * to the Buy*Success handlers, which dispatch unlock messages and gray out owned items via
 * UpdateButtons. Show instantiates the prefab under the Canvas-tagged object.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;

/*
 * 商店界面
 * */
public class StorePopUp : MonoBehaviour
{


  public Image mask;
  public RectTransform container;
  public Image close;
  public Image noads;
  public Image allfood;
  public Image fullpack;
  public Image decorapack;
  public Image restore;

  IEnumerator Start()
  {
    mask.color = Color.clear;
    container.SetAnchoredPosY(1000f);
    close.raycastTarget = false;
    noads.raycastTarget = false;
    allfood.raycastTarget = false;
    fullpack.raycastTarget = false;
    decorapack.raycastTarget = false;
    restore.raycastTarget = false;

    // Colors are set before the buttons appear so owned items are already gray during the intro.
    UpdateButtons();
    close.rectTransform.localScale = Vector3.zero;
    noads.rectTransform.localScale = Vector3.zero;
    allfood.rectTransform.localScale = Vector3.zero;
    fullpack.rectTransform.localScale = Vector3.zero;
    decorapack.rectTransform.localScale = Vector3.zero;
    restore.rectTransform.localScale = Vector3.zero;

    yield return mask.DOFade(0.5f, 0.3f).WaitForCompletion();
    // The true argument includes inactive children, so disabled DynamicAssets also finish before
    // Inited starts the show animation.
    DynamicAsset.Init(container.GetComponentsInChildren<DynamicAsset>(true),Inited);

  }
  void Inited()
  {
    StartCoroutine(ShowAnim());
  }

  IEnumerator ShowAnim()
  {
    yield return new WaitForSeconds(0.1f);
    AudioManager.Instance.PlaySoundEffect("Sounds/Window pop up");
    yield return container.DOAnchorPosY(0, 0.6f, false).SetEase(Ease.OutCubic).WaitForCompletion();
    // The full pack pops to scale 1, then breathes between 1 and 0.96 on a 1.5 s yoyo with no end.
    fullpack.rectTransform.DOScale(1f, 0.75f)
      .SetEase(Ease.OutCubic)
      .OnComplete(()=> {
        fullpack.rectTransform.DOScale(0.96f, 1.5f)
          .SetEase(Ease.InOutQuad)
          .SetLoops(-1, LoopType.Yoyo);
      });

    yield return new WaitForSeconds(0.2f);
    decorapack.rectTransform.DOScale(1f, 0.75f).SetEase(Ease.OutCubic);
    yield return new WaitForSeconds(0.2f);
    allfood.rectTransform.DOScale(1f, 0.75f).SetEase(Ease.OutCubic);
    noads.rectTransform.DOScale(1f, 0.75f).SetEase(Ease.OutCubic);
    yield return new WaitForSeconds(0.1f);
    restore.rectTransform.DOScale(1f, 0.75f).SetEase(Ease.OutCubic);
    yield return new WaitForSeconds(0.4f);
    yield return close.rectTransform.DOScale(1f, 0.5f).SetEase(Ease.OutCubic).WaitForCompletion();
    // Every raycast is turned on first, then UpdateButtons turns the owned ones off again.
    // Reversing these two steps would leave purchased items tappable.
    close.raycastTarget = true;
    noads.raycastTarget = true;
    allfood.raycastTarget = true;
    fullpack.raycastTarget = true;
    decorapack.raycastTarget = true;
    restore.raycastTarget = true;
    UpdateButtons();

    // The close listener is attached only after the intro, so the panel cannot start closing while
    // it is still sliding in.
    close.GetComponent<UITouchScale>().onTouchClick.AddListener(() => {
      StartCoroutine(CloseAnim());
    });
  }

  /// <summary>
  /// Owning the full version grays all four purchase buttons. Restore is left alone. Otherwise each
  /// pack is checked on its own.
  /// </summary>
  private void UpdateButtons()
  {
    if (GameManager.GetUnlockFullVersion()) {
      fullpack.color = Color.gray;
      decorapack.color = Color.gray;
      allfood.color = Color.gray;
      noads.color = Color.gray;
      fullpack.raycastTarget = false;
      decorapack.raycastTarget = false;
      allfood.raycastTarget = false;
      noads.raycastTarget = false;
    } else {
      if (GameManager.GetUnlockAllFoods()) {
        allfood.color = Color.gray;
        allfood.raycastTarget = false;
      }
      if (GameManager.GetUnlockAllDecora()) {
        decorapack.color = Color.gray;
        decorapack.raycastTarget = false;
      }
      if (GameManager.GetUnlockAds()) {
       noads.color = Color.gray;
       noads.raycastTarget = false;
      }
    }
  }

  /// <summary>
  /// These subscriptions are paired with the removals in OnDisable, so a disabled or destroyed
  /// panel stops receiving purchase events.
  /// </summary>
  void OnEnable()
  {
    PluginManager.Instance.OnPurchaseSuccessEvent += OnPurchaseSuccess;
    PluginManager.Instance.OnRestoreQuerySuccessEvent += OnRestoreQuerySuccess;
    PluginManager.Instance.OnStartIapEvent += OnProductRequestBegin;
    PluginManager.Instance.OnEndIapEvent += OnProductRequestEnd;
  }

  void OnDisable()
  {
    PluginManager.Instance.OnPurchaseSuccessEvent -= OnPurchaseSuccess;
    PluginManager.Instance.OnRestoreQuerySuccessEvent -= OnRestoreQuerySuccess;
    PluginManager.Instance.OnStartIapEvent -= OnProductRequestBegin;
    PluginManager.Instance.OnEndIapEvent -= OnProductRequestEnd;
  }

  /// <summary>
  /// The block layer covers the UI from the start of a store request until OnProductRequestEnd
  /// removes it.
  /// </summary>
  void OnProductRequestBegin()
  {
    BlockLayer.Show("BlockLayer");
  }

  void OnProductRequestEnd()
  {
    BlockLayer.Remove();
  }

  void OnPurchaseSuccess(string iapId)
  {
    // Ids matching none of the four skus are ignored.
    if (iapId.Equals(GameManager.sku_full_version))
      BuyFullVersionSuccess();
    else if (iapId.Equals(GameManager.sku_all_foods))
      BuyAllFoodsSuccess();
    else if (iapId.Equals(GameManager.sku_all_decora))
      BuyAllDecoraSuccess();
    else if (iapId.Equals(GameManager.sku_no_ads))
      BuyAdSuccess();
  }

  /// <summary>
  /// Each restored id is replayed as a purchase. The loop stops at the full version, since its
  /// handler already unlocks foods and decorations and removes ads. For example, with [all foods,
  /// full version, no ads], it handles foods, then the full version, then stops.
  /// </summary>
  void OnRestoreQuerySuccess(string[] iapIds)
  {
    if (iapIds != null && iapIds.Length > 0)
    {
      for (int i = 0; i < iapIds.Length; i++)
      {
        string iapId = iapIds[i];
        OnPurchaseSuccess(iapId);
        if (iapId.Equals(GameManager.sku_full_version))
          break;
      }
    }
  }

  public void OnClickRestore()
  {
    // Restore is refused with an alert if everything is already owned or the network is down.
    if (GameManager.GetUnlockFullVersion())
    {
      PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all the items.");
      return;
    }
    if(!PluginManager.netAvailable)
    {
      PluginManager.Instance.internalSDk.popAlertDialog("Network is NOT available.");
      return;
    }
    PluginManager.Instance.RestoreAllPurchases();
  }

  //到店里点击购买按钮
  public void OnClickFullVersionBtn()
  {
    //for Test
    if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
    {
      // In the editor, the store is skipped and success is applied at once.
      BuyFullVersionSuccess();
    }
    else
    {

      if (!PluginManager.netAvailable)
      {
        PluginManager.Instance.internalSDk.popAlertDialog("Network is NOT available.");
        return;
      }
      PluginManager.Instance.PurchaseById(GameManager.sku_full_version, SkuType.INAPP);
    }
  }
  //到食物栏点击包
  public void OnClickFoodPack()
  {
    //for Test
    if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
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
      PluginManager.Instance.PurchaseById(GameManager.sku_all_foods, SkuType.INAPP);
    }
  }
  //到店里点击购买
  public void OnClickAllDecora()
  {
    //for Test
    if (Application.platform == RuntimePlatform.OSXEditor||Application.platform == RuntimePlatform.WindowsEditor)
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
      PluginManager.Instance.PurchaseById(GameManager.sku_all_decora, SkuType.INAPP);
    }
  }

  //到店里点击购买
  public void OnClickAds()
  {
    if (!PluginManager.netAvailable)
    {
      PluginManager.Instance.internalSDk.popAlertDialog("Network is NOT available.");
      return;
    }
    PluginManager.Instance.PurchaseById(GameManager.sku_no_ads, SkuType.INAPP);
  }


  /// <summary>
  /// The panel closes itself only when the current scene name contains "Level". Elsewhere it stays
  /// open with the grayed buttons.
  /// </summary>
  void BuyFullVersionSuccess()
  {
    Messenger.DispatchEvent("unlock_foods");
    Messenger.DispatchEvent("unlock_decora");
    PluginManager.Instance.IsAdRemovedByIAP = true;
    UpdateButtons();
    if(SceneLoading.currSceneName.IndexOf("Level")>-1)
    {
      StartCoroutine(CloseAnim());
    }
  }
  void BuyAllDecoraSuccess()
  {
    UpdateButtons();
    Messenger.DispatchEvent("unlock_decora");
    if (SceneLoading.currSceneName.IndexOf("Level") > -1)
    {
      StartCoroutine(CloseAnim());
    }
  }
  void BuyAllFoodsSuccess()
  {
    UpdateButtons();
    Messenger.DispatchEvent("unlock_foods");
    if (SceneLoading.currSceneName.IndexOf("Level") > -1)
    {
      StartCoroutine(CloseAnim());
    }
  }
  void BuyAdSuccess()
  {
    PluginManager.Instance.IsAdRemovedByIAP = true;
    UpdateButtons();
  }

  /// <summary>
  /// Input is turned off first. After 0.5 s the container slides 1000 units up from wherever it is,
  /// the mask fades, and the panel is destroyed, which also triggers OnDisable's unsubscriptions.
  /// </summary>
  IEnumerator CloseAnim()
  {
    close.raycastTarget = false;
    noads.raycastTarget = false;
    allfood.raycastTarget = false;
    fullpack.raycastTarget = false;
    decorapack.raycastTarget = false;
    restore.raycastTarget = false;
    yield return new WaitForSeconds(0.5f);
    yield return container.DOAnchorPosY(container.anchoredPosition.y + 1000, 0.6f, false).SetEase(Ease.InCubic).WaitForCompletion();
    yield return mask.DOFade(0, 0.3f).WaitForCompletion();
    Destroy(gameObject);
  }

  /// <summary>
  /// The new panel is reparented under the Canvas-tagged object. Scale and local position are then
  /// reset to one and zero.
  /// </summary>
  public static StorePopUp Show()
  {
    var go = GameObject.Instantiate(Resources.Load<StorePopUp>("CCATS1072/StorePopUp"));
    go.transform.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform);
    go.transform.localScale = Vector3.one;
    go.transform.localPosition = Vector3.zero;
    return go;
  }
}
