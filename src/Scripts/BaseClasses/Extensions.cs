/*
 * Helpers that set one axis of a Transform's world or local position, its local scale, or a
 * RectTransform's anchored position. Each reads the vector, changes one field and writes the whole
 * vector back. GetIndexByString forwards to GameManager.
 */
using UnityEngine;

public static class Extensions
{
    /// <summary>
    /// The round trip is needed because position returns a struct copy, and C# does not allow
    /// assigning to a field of that copy.
    /// </summary>
    public static void SetPosX(this Transform t, float x) { var p = t.position; p.x = x; t.position = p; }
    public static void SetPosY(this Transform t, float y) { var p = t.position; p.y = y; t.position = p; }
    public static void SetPosZ(this Transform t, float z) { var p = t.position; p.z = z; t.position = p; }
    public static void SetLocalPosX(this Transform t, float x) { var p = t.localPosition; p.x = x; t.localPosition = p; }
    public static void SetLocalPosY(this Transform t, float y) { var p = t.localPosition; p.y = y; t.localPosition = p; }
    public static void SetLocalPosZ(this Transform t, float z) { var p = t.localPosition; p.z = z; t.localPosition = p; }
    public static void SetLocalScaleX(this Transform t, float x) { var s = t.localScale; s.x = x; t.localScale = s; }
    public static void SetLocalScaleY(this Transform t, float y) { var s = t.localScale; s.y = y; t.localScale = s; }
    public static void SetAnchoredPosX(this RectTransform t, float x) { var p = t.anchoredPosition; p.x = x; t.anchoredPosition = p; }
    public static void SetAnchoredPosY(this RectTransform t, float y) { var p = t.anchoredPosition; p.y = y; t.anchoredPosition = p; }
    public static string GetIndexByString(this string s) { return GameManager.GetIndexByString(s); }
}
