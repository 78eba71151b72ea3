/*
 * Shows a modal tip window. ShowGameTip instantiates the prefab under the canvas-tagged object and
 * sets the image frame, button visibility and callback. Start then fades the mask in, waits for
 * dynamic assets to load, and scales the container in. Buttons get listeners only after the
 * scale-in finishes, and each button runs CloseAnim, which animates out, destroys the window and
 * reports whether Yes was pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using DG.Tweening;


public class GameTipPopUp : MonoBehaviour {
	public static GameTipPopUp Instance;

	public Image mask;
	public RectTransform container;
    public UITouchScale btnClose;
    public UITouchScale btnYes;
    public UITouchScale btnNo;
    public DynamicAsset info;
    public const string BACK_HOME = "back_home";
    public const string EXIT = "exit";
    public const string START_OVER = "start_over";

    /// <summary>
    /// Receives true only when Yes closed the window; Close and No leave _flag false.
    /// </summary>
    public Action<bool> callBack;
    bool _flag;
    IEnumerator Start () {
        Instance = this;
        mask.color = new Color (0,0,0,0);
		container.localScale = Vector3.zero;
		
		yield return mask.DOFade (0.5f, 0.35f).WaitForCompletion ();
        DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(true), Inited);
    }

    void Inited()
    {
        info.GetComponent<Image>().SetNativeSize();
        AudioManager.Instance.PlaySoundEffect("Sounds/Window pop up", 1f, 0.1f);
		// Listeners attach only after the pop-in tween, so taps during the animation do nothing.
		container.DOScale (1, 0.7f).SetDelay (0.1f).SetEase (Ease.OutBack).OnComplete (() => {
			btnClose.onTouchClick.AddListener(()=>{
                StartCoroutine(CloseAnim());
			});
			btnYes.onTouchClick.AddListener(()=>{
                _flag = true;
                StartCoroutine (CloseAnim ());
            });
            btnNo.onTouchClick.AddListener(()=>{
                StartCoroutine(CloseAnim());
            });
        });
    }

	IEnumerator CloseAnim(){
		yield return container.DOScale (0, 0.6f).SetEase (Ease.InBack).WaitForCompletion ();
		yield return mask.DOFade (0, 0.3f).WaitForCompletion ();
		// Destroy takes effect at the end of the frame, so the callback below still runs.
		Destroy (this.gameObject);
        if(callBack != null)
        {
			callBack(_flag);
        }
	}

    public static void ShowGameTip(string info, bool showYesNo = false, Action<bool> callBack = null)
    {
        GameTipPopUp win = Instantiate<GameTipPopUp>(Resources.Load<GameTipPopUp>("CCATS1072/GameTipPopUp"));
		win.transform.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform);
		win.transform.localScale = Vector3.one;
        win.info.frameName = info;
        if (!showYesNo)
        {
            win.btnYes.gameObject.SetActive(false);
            win.btnNo.gameObject.SetActive(false);
        }
        win.callBack = callBack;
    }
}
