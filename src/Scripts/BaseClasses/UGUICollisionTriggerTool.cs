/*
 * Fires onTrigger once when the dragTarget of the UGUIDrag on the same object passes over any 2D
 * collider in the scene, and stores that collider. Unlike the sprite version, it is not armed
 * again when a drag begins, only by Reset. SetDragEnable turns the drag itself on or off.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class UGUICollisionTriggerTool : MonoBehaviour
{
    [Serializable]
    public class TriggerEvent : UnityEvent<UGUICollisionTriggerTool> { }

    public TriggerEvent onTrigger = new TriggerEvent();

    private UGUIDrag m_Drager;
    private Collider2D m_CurrentCollider;
    private bool m_Triggered;

    public UGUIDrag drager
    {
        get
        {
            if (!m_Drager) m_Drager = GetComponent<UGUIDrag>();
            return m_Drager;
        }
    }

    public Collider2D currentCollider { get { return m_CurrentCollider; } }

    void Awake() { Hook(); }

    void Start() { Hook(); }

    void Hook()
    {
        if (!drager) return;
        drager.onDragMove -= OnDragMove;
        // Removing the handler before adding it keeps a single subscription across Awake and
        // Start.
        drager.onDragMove += OnDragMove;
    }

    void OnDragMove(UGUIDrag d)
    {
        if (d != drager || !enabled || m_Triggered) return;
        // Physics2D.OverlapPoint tests every 2D collider in the scene, not a fixed list, and
        // returns one of them or null.
        var col = Physics2D.OverlapPoint(d.dragTarget.position);
        if (!col) return;
        m_CurrentCollider = col;
        m_Triggered = true;
        onTrigger.Invoke(this);
    }

    public void Reset()
    {
        m_Triggered = false;
    }

    public void SetDragEnable(bool value)
    {
        if (drager) drager.enabled = value;
    }
}
