/*
 * Watches a SpriteDrag on the same object and fires onTrigger at most once per drag. It fires when
 * the drag's triggerPos point enters an enabled collider from cols, and records which collider was
 * hit. When it fires it also stops the tips tweens and hides the tips. Starting a new drag, or
 * calling Reset, arms it again.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

public class SpriteCollisionTriggerTool : MonoBehaviour
{
    [Serializable]
    public class TriggerEvent : UnityEvent<SpriteCollisionTriggerTool> { }

    public Transform tips;
    public Collider2D[] cols;
    public TriggerEvent onTrigger = new TriggerEvent();

    private SpriteDrag m_Drag;
    private Collider2D m_HoverCollider;
    private bool m_Triggered;

    public SpriteDrag drag
    {
        get
        {
            if (!m_Drag) m_Drag = GetComponent<SpriteDrag>();
            return m_Drag;
        }
    }

    public Collider2D hoverCollider2D { get { return m_HoverCollider; } }

    void Awake() { Hook(); }

    /// <summary>
    /// Hook runs in both Awake and Start, and it removes each handler before adding it, so a
    /// handler is never subscribed twice.
    /// </summary>
    void Start() { Hook(); }

    void Hook()
    {
        if (!drag) return;
        drag.OnBeginDragAction -= OnBeginDrag;
        drag.OnBeginDragAction += OnBeginDrag;
        drag.OnDragAction -= OnDragMove;
        drag.OnDragAction += OnDragMove;
    }

    void OnBeginDrag(SpriteDrag d)
    {
        // Only a drag beginning on this object's own SpriteDrag arms the trigger again.
        if (d == drag) m_Triggered = false;
    }

    void OnDragMove(SpriteDrag d)
    {
        if (d != drag || !enabled || m_Triggered || cols == null) return;
        Vector2 point = d.triggerPos.position;
        // Colliders are tested in array order, and the first one containing the point wins.
        foreach (var col in cols)
        {
            if (!col || !col.enabled || !col.OverlapPoint(point)) continue;
            m_HoverCollider = col;
            m_Triggered = true;
            if (tips)
            {
                tips.DOKill();
                tips.gameObject.SetActive(false);
            }
            onTrigger.Invoke(this);
            return;
        }
    }

    public void Reset()
    {
        m_Triggered = false;
    }
}
