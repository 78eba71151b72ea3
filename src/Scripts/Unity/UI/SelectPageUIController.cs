/*
 * Drives the level select page. Awake pushes the page view 3840 units left and the two buttons up,
 * hidden and not clickable, and ShowUIAnim slides them back and scrolls to the last chosen item.
 * OnClickItem records the choice in static fields, which outlive scene loads, plays feedback and
 * loads that level.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class SelectPageUIController : MonoBehaviour {
	private static int m_SelectedSceneIdx;
	private static string m_SelectedSceneName = "Item_4";

	public Image btnHome;
	public Image btnMoregame;
	public RectTransform pageView;
	public Particle2DUGUI selectParticle;

	void Awake () {
		pageView.anchoredPosition -= new Vector2 (3840f, 0f);
		pageView.GetComponent<Image> ().raycastTarget = false;
		btnHome.rectTransform.anchoredPosition += Vector2.up * 120f;
		btnMoregame.rectTransform.anchoredPosition += Vector2.up * 250f;
		pageView.gameObject.SetActive (false);
	}

	public IEnumerator ShowUIAnim () {
		yield return new WaitForSeconds (0.1f);
		pageView.gameObject.SetActive (true);
		AudioManager.Instance.PlaySoundEffect ("Sounds/Tools slide in and out");
		// These offsets mirror those in Awake, so each button returns to its original position.
		yield return btnHome.rectTransform.DOAnchorPosY (btnHome.rectTransform.anchoredPosition.y - 120f, 0.3f).SetEase (Ease.OutBack).WaitForCompletion ();
		btnMoregame.rectTransform.DOAnchorPosY (btnMoregame.rectTransform.anchoredPosition.y - 250f, 0.3f).SetEase (Ease.OutBack);
		btnHome.raycastTarget = true;
		btnMoregame.raycastTarget = true;
		btnHome.GetComponent<UITouchScale> ().onTouchClick.AddListener (() => {
			SceneLoading.Create ("CCATS1072_HomePage", 0.6f);
		});
		AudioManager.Instance.PlaySoundEffect ("Sounds/Slide the sight");
		// The item is found by name under Content; the default "Item_4" is used until an item is
		// clicked.
		int index = pageView.Find ("Content/" + m_SelectedSceneName).GetSiblingIndex ();
		pageView.GetComponent<PageView> ().GotoPage (index, false);
		// Slide time shrinks with the index: for example, index 0 takes 2.5 s and index 3 takes
		// 0.625 s.
		yield return pageView.DOAnchorPosX (0f, 2.5f / (index + 1f)).SetEase (Ease.OutCubic).WaitForCompletion ();
		yield return new WaitForSeconds (0.15f);
		pageView.GetComponent<Image> ().raycastTarget = true;
		foreach (Transform item in pageView.GetChild (0)) {
			item.GetComponent<Image> ().raycastTarget = true;
		}
	}

	public void OnClickItem (GameObject go) {
		// The parsed number is 1-based, so a result of "2" gives index 1, which picks the second
		// voice and loads the scene ending in Level2.
		m_SelectedSceneIdx = int.Parse (GameManager.GetIndexByString (go.name)) - 1;
		m_SelectedSceneName = go.name;
		go.transform.GetChild (0).DOScale (110f, 0.2f);
		go.GetComponentInChildren<Animator> ().Play ("newAnimation");
		selectParticle.Play ();
		AudioManager.Instance.PlaySoundEffect ("Sounds/Magic effect");
		string[] voices = new string[] {
			"VO/Donut ice cream sandwich",
			"VO/Galaxy donuts",
			"VO/Glitter donuts",
			"VO/Rainbow donuts",
			"VO/Giant donut cake"
		};
		AudioManager.Instance.PlaySoundEffect (voices [m_SelectedSceneIdx]);
		SceneLoading.Create ("CCATS1072_Level" + (m_SelectedSceneIdx + 1), 1.5f);
	}
}
