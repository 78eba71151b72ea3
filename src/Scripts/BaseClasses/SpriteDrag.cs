/*
 * Lets the player drag a 2D object with the left mouse button, then tweens it back to its saved
 * start position, scale and rotation. Update starts a drag on a press inside this object's
 * Collider2D, but only when the pointer is off UI and no other instance is dragging. While the
 * drag lasts, Update moves dragTarget with the grab offset and ends the drag once the button is
 * up, and EndDrag then calls BackPosition. The public actions report each stage.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class SpriteDrag : MonoBehaviour
{
    private const float BACK_TIME = 0.4f;
    /// <summary>
    /// Shared by all instances so that only one object drags at a time.
    /// </summary>
    private static SpriteDrag s_Dragging;

    [SerializeField] private Transform m_DragTarget;
    [SerializeField] private Transform m_TriggerPos;
    public float dragChangeScale;

    public Action<SpriteDrag> OnPrevBeginDragAction;
    public Action<SpriteDrag> OnBeginDragAction;
    public Action<SpriteDrag> OnDragAction;
    public Action<SpriteDrag> OnEndDragAction;
    public Action<SpriteDrag> OnTweenBackAction;

    private bool m_IsDragging;
    private Vector3 m_Offset;
    private Vector3 m_StartPos;
    private Vector3 m_StartScale;
    private Vector3 m_StartRot;
    private Tween m_BackTween;

    public Transform dragTarget
    {
        get { return m_DragTarget ? m_DragTarget : transform; }
        set { m_DragTarget = value; }
    }

    public Transform triggerPos
    {
        get { return m_TriggerPos ? m_TriggerPos : dragTarget; }
        set { m_TriggerPos = value; }
    }

    void Awake()
    {
        SaveStart();
    }

    void SaveStart()
    {
        var t = dragTarget;
        m_StartPos = t.position;
        m_StartScale = t.localScale;
        m_StartRot = t.localRotation.eulerAngles;
    }

    void Update()
    {
        var cam = Camera.main;
        // Without a main camera the whole update is skipped, the release check included, so a drag
        // in progress does not end.
        if (!cam) return;
        Vector3 mouse = cam.ScreenToWorldPoint(Input.mousePosition);
        if (!m_IsDragging)
        {
            if (Input.GetMouseButtonDown(0) && !s_Dragging && !InputUtil.CheckMouseOnUI())
            {
                var col = GetComponent<Collider2D>();
                if (col && col.enabled && col.OverlapPoint(mouse)) BeginDrag(mouse);
            }
            return;
        }

        var t = dragTarget;
        var pos = new Vector3(mouse.x + m_Offset.x, mouse.y + m_Offset.y, t.position.z);
        if (pos != t.position)
        {
            t.position = pos;
            if (OnDragAction != null) OnDragAction(this);
        }
        if (m_IsDragging && !Input.GetMouseButton(0)) EndDrag();
    }

    void BeginDrag(Vector3 mouse)
    {
        m_IsDragging = true;
        s_Dragging = this;
        bool returning = m_BackTween != null;
        if (returning) m_BackTween.Kill();
        m_BackTween = null;
        if (OnPrevBeginDragAction != null) OnPrevBeginDragAction(this);

        var t = dragTarget;
        // A grab during the return tween keeps the start state saved earlier, so the object still
        // goes back to its original spot rather than to where it was caught.
        if (!returning) SaveStart();
        m_Offset = t.position - mouse;
        if (dragChangeScale > 0)
        {
            // Stops tweens on the target, such as a running return scale tween, that would
            // otherwise overwrite the enlarged scale.
            t.DOKill();
            t.localScale = m_StartScale * dragChangeScale;
        }
        if (OnBeginDragAction != null) OnBeginDragAction(this);
    }

    void EndDrag()
    {
        m_IsDragging = false;
        if (s_Dragging == this) s_Dragging = null;
        if (OnEndDragAction != null) OnEndDragAction(this);
        // A disabled component skips the return and leaves the target where it was dropped.
        if (enabled) BackPosition();
    }

    void OnDisable()
    {
        if (!m_IsDragging) return;
        m_IsDragging = false;
        if (s_Dragging == this) s_Dragging = null;
        if (OnEndDragAction != null) OnEndDragAction(this);
    }

    public void BackPosition()
    {
        var t = dragTarget;
        if (m_BackTween != null) m_BackTween.Kill();
        if (dragChangeScale > 0) t.DOScale(m_StartScale, BACK_TIME);
        if (t.localRotation.eulerAngles != m_StartRot) t.DOLocalRotate(m_StartRot, BACK_TIME);
        m_BackTween = t.DOMove(m_StartPos, BACK_TIME).OnComplete(() =>
        {
            m_BackTween = null;
            if (OnTweenBackAction != null) OnTweenBackAction(this);
        });
    }
}
