/*
 * Runs the home screen intro and wires its buttons. Start pushes the logo and three buttons off
 * their resting spots, shrinks the play button to nothing and makes the food image transparent.
 * ShowAnim then tweens each element back by the same amounts, one after another with short pauses.
 * Only after the play button finishes scaling in are raycasts enabled and tap listeners attached,
 * so nothing responds during the intro. Update watches the Escape key to offer an exit prompt.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HomeUIController : MonoBehaviour
{
    public Image btnPricacy;
    public Image btnRateus;
    public Image btnPlay;
    public Image btnStore;
    public Image logo;
    public Image food;

    void Start()
    {
        // White with zero alpha, so ShowAnim's DOFade to 1 reveals the image from invisible.
        food.color = new Color(1f, 1f, 1f, 0f);
        // These offsets are undone exactly in ShowAnim, e.g. the logo rises 500 here and drops 500
        // there; changing one value without the other leaves the element displaced.
        btnPricacy.rectTransform.anchoredPosition += Vector2.up * 100f;
        btnRateus.rectTransform.anchoredPosition += Vector2.up * 100f;
        logo.rectTransform.anchoredPosition += Vector2.up * 500f;
        btnStore.rectTransform.anchoredPosition += Vector2.left * 200f;
        btnPlay.rectTransform.localScale = Vector3.zero;
    }

    public IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(0.1f);
        yield return food.DOFade(1f, 0.5f).WaitForCompletion();
        AudioManager.Instance.PlayMusic("VO/My Sweet Donut Shop", 1f, false, false);
        // The target is computed from the current, raised position, so this returns the logo to
        // where it sat before Start.
        yield return logo.rectTransform.DOAnchorPosY(logo.rectTransform.anchoredPosition.y - 500f, 0.75f).SetEase(Ease.OutBack).WaitForCompletion();
        // Loops of -1 repeat forever, bobbing the logo 10 units up and back.
        logo.rectTransform.DOAnchorPosY(logo.rectTransform.anchoredPosition.y + 10f, 1.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        btnPricacy.rectTransform.DOAnchorPosY(btnPricacy.rectTransform.anchoredPosition.y - 100f, 0.25f).SetEase(Ease.OutBack);
        yield return new WaitForSeconds(0.1f);
        btnRateus.rectTransform.DOAnchorPosY(btnRateus.rectTransform.anchoredPosition.y - 100f, 0.25f).SetEase(Ease.OutBack);
        yield return new WaitForSeconds(0.1f);
        // WaitForCompletion is not yielded here, so the coroutine moves on after the 0.2 s pause
        // while this 0.3 s slide is still running.
        btnStore.rectTransform.DOAnchorPosX(btnStore.rectTransform.anchoredPosition.x + 200f, 0.3f).SetEase(Ease.OutBack).WaitForCompletion();
        yield return new WaitForSeconds(0.2f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Window pop up", 1f, 0f);
        yield return btnPlay.rectTransform.DOScale(1f, 0.75f).SetEase(Ease.OutBack).WaitForCompletion();
        // Endless pulse between scale 1 and 1.1 to draw attention to play.
        btnPlay.rectTransform.DOScale(1.1f, 1.25f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        btnPricacy.raycastTarget = true;
        btnRateus.raycastTarget = true;
        btnPlay.raycastTarget = true;
        btnStore.raycastTarget = true;
        logo.raycastTarget = true;
        AddTouchListener();
    }

    void AddTouchListener()
    {
        btnPlay.GetComponent<UITouchScale>().onTouchClick.AddListener(() =>
        {
            // Stops the endless pulse tween on the play button before the scene is left.
            btnPlay.transform.DOKill();
            // Turns off raycasting on the tagged canvas so no further taps register while the next
            // scene loads.
            GameObject.FindGameObjectWithTag("Canvas").GetComponent<GraphicRaycaster>().enabled = false;
            SceneLoading.Create("SOLTEVAN1072_CharacterPage", 0.6f);
        });
        btnRateus.GetComponent<UITouchScale>().onTouchClick.AddListener(() =>
        {
            RateUsPopUp.Show();
        });
        btnPricacy.GetComponent<UITouchScale>().onTouchClick.AddListener(() =>
        {
            Application.OpenURL("https://www.studio.example/privacy-policy/");
        });
        btnStore.GetComponent<UITouchScale>().onTouchClick.AddListener(() =>
        {
            StorePopUp.Show();
        });
    }

    void OnDisable()
    {
        print("OnDisable");
    }

    void Update()
    {
        // The prompt opens only when no scene is loading and no tip popup is already showing, so
        // repeated Escape presses don't stack popups.
        if (SceneLoading.current == null && Input.GetKeyDown(KeyCode.Escape) && GameTipPopUp.Instance == null)
        {
            GameTipPopUp.ShowGameTip(GameTipPopUp.EXIT, true, (result) =>
            {
                // The game quits only when the popup reports a true result.
                if (result)
                {
                    PluginManager.Instance.QuitGame();
                }
            });
        }
    }
}
