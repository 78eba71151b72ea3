/*
 * Lets the pointer drag a UI element, or m_DragTarget if one is set, and remembers its original
 * slot so it can be sent back. On the first drag it records the slot's parent, sibling index,
 * local position and scale. When a drag begins, the target is lifted under its nearest parent
 * Canvas. OnDrag moves the target with the pointer, keeping the offset taken at the start.
 * OnEndDrag only raises onDragEnd and leaves the target where it is. Callers choose whether to
 * call BackPosition, which moves the target back to its slot with a tween.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;

public class UGUIDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public enum DragBackEffect { TweenMove, TweenScale }

    [Serializable]
    public class DragEvent : UnityEvent<UGUIDrag> { }

    private const float BACK_TIME = 0.3f;

    [SerializeField] private Transform m_DragTarget;
    public DragEvent onDragEnd = new DragEvent();
    internal Action<UGUIDrag> onDragMove;

    private bool m_HasSlot;
    private Transform m_SlotParent;
    private int m_SlotIndex;
    private Vector3 m_SlotPos;
    private Vector3 m_SlotScale;
    private Transform m_PrevParent;
    private Vector3 m_Offset;
    private bool m_IsDragging;

    public Transform dragTarget { get { return m_DragTarget ? m_DragTarget : transform; } }

    public Transform prevParent { get { return m_PrevParent; } }

    static Vector3 ToWorld(Vector2 screenPos)
    {
        return Camera.main.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, 0));
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!enabled) return;
        var t = dragTarget;
        t.DOKill();
        // The slot is recorded only once. Later drags, even from somewhere else, still go back to
        // this first slot.
        if (!m_HasSlot)
        {
            m_HasSlot = true;
            m_SlotParent = t.parent;
            m_SlotIndex = t.GetSiblingIndex();
            m_SlotPos = t.localPosition;
            m_SlotScale = t.localScale;
        }
        // A null m_PrevParent means the target is in its slot. A drag that starts while the target
        // is still lifted does not change its parent again.
        if (m_PrevParent == null)
        {
            m_PrevParent = m_SlotParent;
            var canvas = t.GetComponentInParent<Canvas>();
            // SetParent keeps the world position and makes the target the canvas's last child,
            // which UGUI draws above its siblings.
            if (canvas) t.SetParent(canvas.transform);
        }
        // The offset keeps the point that was grabbed under the pointer, so the target does not
        // jump to centre on it.
        m_Offset = t.position - ToWorld(eventData.position);
        m_IsDragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!enabled || !m_IsDragging) return;
        var t = dragTarget;
        var world = ToWorld(eventData.position);
        // Only x and y follow the pointer, and the target keeps its z.
        t.position = new Vector3(world.x + m_Offset.x, world.y + m_Offset.y, t.position.z);
        if (onDragMove != null) onDragMove(this);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!enabled || !m_IsDragging) return;
        m_IsDragging = false;
        onDragEnd.Invoke(this);
    }

    void OnDisable()
    {
        // If the object is disabled mid-drag, later OnDrag and OnEndDrag calls are ignored, and
        // onDragEnd never fires for that drag.
        m_IsDragging = false;
    }

    public void BackPosition()
    {
        BackPosition(DragBackEffect.TweenMove);
    }

    public void BackPosition(DragBackEffect effect)
    {
        // Does nothing unless the target is currently lifted.
        if (m_PrevParent == null) return;
        var t = dragTarget;
        t.DOKill();
        t.SetParent(m_PrevParent);
        // Puts the target back at its old position among its siblings, and clears the lifted
        // state.
        t.SetSiblingIndex(m_SlotIndex);
        m_PrevParent = null;
        if (effect == DragBackEffect.TweenScale)
        {
            t.localPosition = m_SlotPos;
            // TweenScale makes the target grow from zero in its slot. TweenMove slides it from
            // where it was dropped, since SetParent kept its world position. Both take BACK_TIME,
            // 0.3 seconds.
            t.localScale = Vector3.zero;
            t.DOScale(m_SlotScale, BACK_TIME);
        }
        else
        {
            t.DOLocalMove(m_SlotPos, BACK_TIME);
        }
    }
}
