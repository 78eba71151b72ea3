/*
 * Reports whether the pointer is over UI, and false when no event system exists.
 */
using UnityEngine.EventSystems;

public static class InputUtil
{
    public static bool CheckMouseOnUI()
    {
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }
}
