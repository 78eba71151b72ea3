/*
 * Runs a modal oven pop-up where the player turns the time dial and then the temperature dial by
 * dragging downward. Start fades in the mask, loads the container's dynamic assets and scales the
 * container in, then Init hooks dragging to the time dial and shows a looping hand and pulsing
 * arrow hint. Finishing the time dial moves the drag handler, hint and raycast to the temperature
 * dial; finishing that schedules Close, which animates out, destroys the pop-up and calls
 * onComplete.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OvenPopUpController : MonoBehaviour
{
    public Image mask;
    public RectTransform container;
    public RectTransform hand;
    public Image arrow;
    public Image time;
    public Image temp;
    /// <summary>
    /// Called after the closing fade, once Destroy has been requested for this object.
    /// </summary>
    public Action onComplete;
    /// <summary>
    /// Set on the first time-dial drag so the laughing effect plays only once per pop-up.
    /// </summary>
    bool m_PlayLaughSounds;
    /// <summary>
    /// Degrees per unit of vertical pointer delta per second; e.g. delta.y of -30 at 2 in a 0.016 s
    /// frame gives about -0.96 degrees.
    /// </summary>
    public float dragRotationSpeed = 2f;
    private IEnumerator Start()
    {
        hand.gameObject.SetActive(false);
        container.localScale = Vector3.zero;
        mask.color = Color.clear;
        arrow.gameObject.SetActive(false);
        // Keeps the temperature dial from catching pointer input until the time dial is finished.
        temp.raycastTarget = false;
        yield return mask.DOFade(0.6f, 0.3f).WaitForCompletion();
        AudioManager.Instance.PlaySoundEffect("Sounds/Window pop up",1 ,0 );
        DynamicAsset.Init(container.GetComponentsInChildren<DynamicAsset>(true), () =>
        {
            container.DOScale(1, 0.75f).SetEase(Ease.OutBack).OnComplete(Init);
        });
    }
    private void Init()
    {
        EventTriggerListener.Get(time.gameObject).OnDragging += OnDraggingTime;
        hand.gameObject.SetActive(true);
        hand.anchoredPosition = time.rectTransform.anchoredPosition + new Vector2(70, 100);
        hand.DOAnchorPosY(hand.anchoredPosition.y - 200, 1).SetLoops(-1, LoopType.Restart);
        arrow.gameObject.SetActive(true);
        arrow.rectTransform.anchoredPosition = time.rectTransform.anchoredPosition + new Vector2(70, 0);
        arrow.DOFade(0.1f, 0.6f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }
    private void OnDraggingTime(GameObject go, PointerEventData eventData)
    {
        if (!m_PlayLaughSounds)
        {
            AudioManager.Instance.PlaySoundEffect("Sounds/Kids Laughing 2",1 ,0 );
            m_PlayLaughSounds = true;
        }
        AudioManager.Instance.PlayMusic("Sounds/Clock wind-up");
        // Only downward drags turn the dial; Euler angles wrap to 0–360, so -0.96 degrees from 0
        // reads as about 359, and the dial is done once it drops below 180.
        float z = eventData.delta.y;
        if (z < 0)
        {
            float degree = z * dragRotationSpeed * Time.deltaTime;
            Quaternion localRotationByDelta = Quaternion.Euler(0, 0, degree) * go.transform.localRotation;
            float zv = localRotationByDelta.eulerAngles.z;
            if (zv < 180)
            {
                zv = 180;
                AudioManager.Instance.StopMusicByPath("Sounds/Clock wind-up");
                AudioManager.Instance.PlaySoundEffect("Sounds/Ding",1 ,0 );
                GameManager.PlayRandomSound(new string[] { "Sounds/Ah ha", "VO/Wow you are very talented", "Sounds/Kids Laughing 2", "CommVO/Sweet" }, 0);
                EventTriggerListener.Get(time.gameObject).OnDragging -= OnDraggingTime;
                EventTriggerListener.Get(temp.gameObject).OnDragging += OnDraggingTemp;
                // Stops the looping hint tween so it no longer drives the hand from its old start
                // position.
                hand.DOKill();
                hand.anchoredPosition = temp.rectTransform.anchoredPosition + new Vector2(70, 100);
                hand.DOAnchorPosY(hand.anchoredPosition.y - 200, 1).SetLoops(-1, LoopType.Restart);
                temp.raycastTarget = true;
				arrow.rectTransform.anchoredPosition = temp.rectTransform.anchoredPosition + new Vector2(70, 0);
			}
			go.transform.DOLocalRotate(new Vector3(0, 0, zv), 0.1f);
        }
    }
    private void OnDraggingTemp(GameObject go, PointerEventData eventData)
    {
        AudioManager.Instance.PlayMusic("Sounds/Clock wind-up");
        float z = eventData.delta.y;
        if (z < 0)
        {
            float degree = z * dragRotationSpeed * Time.deltaTime;
            Quaternion localRotationByDelta = Quaternion.Euler(0, 0, degree) * go.transform.localRotation;
            float zv = localRotationByDelta.eulerAngles.z ;
            if (zv < 180)
            {
                zv = 180;
                AudioManager.Instance.StopMusicByPath("Sounds/Clock wind-up");
                AudioManager.Instance.PlaySoundEffect("Sounds/Ding",1 ,0 );
                AudioManager.Instance.PlaySoundEffect("CommVO/Sweet",1 ,0 );
                GameManager.PlayRandomSound(new string[] { "Sounds/Ah ha", "VO/Wow you are very talented", "Sounds/Kids Laughing 2", "CommVO/Sweet" }, 0);
                EventTriggerListener.Get(temp.gameObject).OnDragging -= OnDraggingTemp;
				hand.gameObject.SetActive(false);
				arrow.gameObject.SetActive(false);
				// Delayed so the final rotation tween and sounds start before the pop-up closes.
				Invoke("Close", 0.25f);
            }
            go.transform.DOLocalRotate(new Vector3(0, 0, zv), 0.1f);
        }
    }
    private void Close()
    {
        AudioManager.Instance.PlaySoundEffect("Sounds/Window pop up",1 ,0 );
        container.DOScale(0, 0.5f).SetEase(Ease.InBack);
        // The fade waits for the 0.5 s scale-out; Destroy takes effect at frame end, so onComplete
        // still runs.
        mask.DOFade(0, 0.3f).SetDelay(0.5f).OnComplete(() =>
        {
            Destroy(gameObject);
            if (onComplete != null)
                onComplete();
        });
    }
}
