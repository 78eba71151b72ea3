/*
 * Moves the content container, a child named Content or else the first child, so the clamped page
 * index sits at x zero; it kills any running tween first and can animate over 0.3 seconds.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class PageView : MonoBehaviour
{
    public void GotoPage(int index, bool animated)
    {
        var content = transform.Find("Content");
        if (!content && transform.childCount > 0) content = transform.GetChild(0);
        if (!content || content.childCount == 0) return;
        float x = -content.GetChild(Math.Max(0, Math.Min(index, content.childCount - 1))).localPosition.x;
        content.DOKill();
        if (animated) content.DOLocalMoveX(x, 0.3f);
        else content.SetLocalPosX(x);
    }
}
