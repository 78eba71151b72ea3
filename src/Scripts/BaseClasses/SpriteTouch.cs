/*
 * Invokes onTouch when a left mouse press lands inside this object's enabled Collider2D, unless
 * InputUtil reports the pointer is over UI.
 */
using UnityEngine;
using UnityEngine.Events;

public class SpriteTouch : MonoBehaviour
{
    public UnityEvent onTouch = new UnityEvent();

    void Update()
    {
        var cam = Camera.main;
        if (!cam || !Input.GetMouseButtonDown(0) || InputUtil.CheckMouseOnUI()) return;
        var col = GetComponent<Collider2D>();
        if (col && col.enabled && col.OverlapPoint(cam.ScreenToWorldPoint(Input.mousePosition))) onTouch.Invoke();
    }
}
