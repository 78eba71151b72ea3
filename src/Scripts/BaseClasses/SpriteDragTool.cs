/*
 * Relays every drag move of the SpriteDrag on the same object to onDragMove. On the first move
 * while the tips object is active, it stops that object's tweens and hides it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

public class SpriteDragTool : MonoBehaviour
{
    [Serializable]
    public class DragMoveEvent : UnityEvent<SpriteDragTool> { }

    public Transform tips;
    public DragMoveEvent onDragMove = new DragMoveEvent();

    private SpriteDrag m_Drag;

    void Awake() { Hook(); }

    void Start() { Hook(); }

    void Hook()
    {
        if (!m_Drag) m_Drag = GetComponent<SpriteDrag>();
        if (!m_Drag) return;
        m_Drag.OnDragAction -= OnDragMove;
        // Removing the handler before adding it keeps a single subscription, even though Hook runs
        // in both Awake and Start.
        m_Drag.OnDragAction += OnDragMove;
    }

    void OnDragMove(SpriteDrag d)
    {
        if (d != m_Drag || !enabled) return;
        if (tips && tips.gameObject.activeSelf)
        {
            tips.DOKill();
            tips.gameObject.SetActive(false);
        }
        onDragMove.Invoke(this);
    }
}
