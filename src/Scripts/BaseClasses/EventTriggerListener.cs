/*
 * Forwards UI drag events on a GameObject to the OnDragging callback. Get reuses a listener
 * already on the object and adds one only if there is none.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class EventTriggerListener : MonoBehaviour, IDragHandler
{
    public Action<GameObject, PointerEventData> OnDragging;

    public static EventTriggerListener Get(GameObject go)
    {
        var listener = go.GetComponent<EventTriggerListener>();
        return listener ? listener : go.AddComponent<EventTriggerListener>();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (OnDragging != null) OnDragging(gameObject, eventData);
    }
}
