/*
 * Runs a rate-us popup. It fades in a dim mask, waits for child DynamicAssets to initialise, then
 * scales the container in. The first press of the secondary button swaps the info image and the
 * button frame. A second press, or the confirm button, plays the close animation and destroys the
 * popup.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;


public class RateUsPopUp : MonoBehaviour {

  public Image mask;
  public RectTransform container;
  public DynamicAsset info;
  public DynamicAsset btnWhy;

  /// <summary>
  /// Set by the first OnClickWhy, after which that button closes the popup instead of swapping
  /// content.
  /// </summary>
  private bool _flag = false;

  IEnumerator Start () {
    mask.color = new Color(0, 0, 0, 0);
    container.localScale = Vector3.zero;
    yield return mask.DOFade(0.5f, 0.3f).WaitForCompletion();
    DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(true), OnInited);
  }

  void OnInited() {
    AudioManager.Instance.PlaySoundEffect("Sounds/Window pop up", 1f, 0.1f);
    container.DOScale(1f, 0.7f).SetDelay(0.1f).SetEase(Ease.OutCubic);
  }

  public void OnClickWhy() {
    if (_flag) {
      StartCoroutine(CloseAnim());
    } else {
      btnWhy.frameName = "not-now";
      _flag = true;
      info.url = "UI/Rateus1.png";
      // Once the new image has loaded, UI/Rateus2.png is released and the Image is resized to the
      // new sprite.
      info.onInited.AddListener(() => {
        ResManager.Instance.DisposeAsset("UI/Rateus2.png", ResManager.AssetPath.StreamingAssets);
        info.GetComponent<Image>().SetNativeSize();
      });
    }
  }

  public void OnClickSure() {
    PluginManager.Instance.RateUs();

    StartCoroutine(CloseAnim());
  }

  IEnumerator CloseAnim() {
    // Raycasts are switched off so no further clicks reach the popup while it closes.
    foreach (var g in container.GetComponentsInChildren<Graphic>(true))
    {
      g.raycastTarget = false;
    }
    yield return container.DOScale(0, 0.55f).SetDelay(0.4f).SetEase(Ease.InCubic).WaitForCompletion();
    yield return mask.DOFade(0, 0.3f).WaitForCompletion();
    Destroy(gameObject);
  }

  public static void Show()
  {
    // The prefab is parented to the object tagged Canvas, with zero local position and unit scale.
    var go = GameObject.Instantiate(Resources.Load<Transform>("CCATS1072/RateusPopUp"));
    go.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform);
    go.localPosition = Vector3.zero;
    go.localScale = Vector3.one;
  }


}
